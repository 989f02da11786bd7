/*
 * Bridges a Tools->Options page and a BlazeViewModel. The model's property and collection events
 * come in through the Model_* handlers, which copy values into this page and its WinForms control.
 * OnApply pushes the user's edits from the control back to the model. The page and its
 * BlazeOptionsPageControl hold references to each other: the control is built in the constructor
 * and calls back here for team joins and leaves. Nickname, contest and team changes share one
 * counter, and storage saves start only once it reaches three. Model must be assigned before any
 * handler or team call runs.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Forms;

using DRAVEVIO.MainApp.ViewModel;
using blazeDBInterface;
using Microsoft.VisualStudio.Shell;
using Col = collector;
using Blaze.State;
using MessageBox = System.Windows.Forms.MessageBox;

namespace DRAVEVIO.MainApp.Options
{
    /// <summary>
    /// Options page to be displayed in Tools->Options dialog under Blaze section
    /// </summary>
    [Guid("46915D2A-2025-4B26-A003-00C5C6913C69")]
    public class BlazeOptionsPage : DialogPage, IOptions
    {
        /// <summary>
        /// Reference to WinForms view for menu options page
        /// </summary>
        private readonly BlazeOptionsPageControl view;

        /// <summary>
        /// Counts accepted nickname, contest and team changes together. For example, contest set
        /// (1), then team set (2), then nickname set (3) calls SaveSettingsToStorage on the third
        /// change and on every change after it.
        /// </summary>
        private int readyToSaveAt3 = 0;
        /// <summary>
        /// Both backing fields start null, so the setters below always accept the first non-empty
        /// value.
        /// </summary>
        private String selectedContest = null;
        private String selectedTeam = null;

        /// <summary>
        /// Default constructor that initializes model by initializing the user control associated with this page
        /// and asscoaiting this page with its child user control
        /// </summary>
        public BlazeOptionsPage()
        {
            // The control gets this page as its presenter, so it can call JoinTeam, LeaveTeam,
            // AbandonTeam and the SelectedTeam setter.
            view = new BlazeOptionsPageControl(this);
        }

        #region Model

        /// <summary>
        /// Hidden keeps Uuid out of the properties DialogPage persists; it is filled from the model
        /// through Model_PropertyChanged instead.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] //never shows in UI
        public String Uuid { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)] //shows in UI
        public String Nickname { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public String SelectedContest {
            get { return selectedContest; }
            set
            {
                // Null, empty and unchanged values are ignored, so they neither raise the counter
                // nor touch the view.
                if (!String.IsNullOrEmpty(value) && !value.Equals(selectedContest))
                {
                    selectedContest = value;
                    readyToSaveAt3++;
                    if (this.readyToSaveAt3 >= 3)
                    {
                        SaveSettingsToStorage();

                    }
                    // This only records the name on the control; the combo box selection moves
                    // when ResetDisplayedContest runs.
                    view.DisplayedContest = selectedContest;

                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public String SelectedTeam {
            get { return selectedTeam; } 
            set
            {
                // Same rule as SelectedContest: null, empty and repeated values change nothing.
                if (!String.IsNullOrEmpty(value) && !value.Equals(selectedTeam))
                {
                    selectedTeam = value;
                    readyToSaveAt3++;
                    if (this.readyToSaveAt3 >= 3)
                    {
                        SaveSettingsToStorage();

                    }
                    // The control uses this name later in ResetDisplayedTeam to pick the matching
                    // joined team.
                    view.DisplayedTeam = selectedTeam;

                }

            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsTfsEnabled { get; set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BlazeViewModel Model { get; set; }
        #endregion

        #region DialogPage Members

        /// <summary>
        /// Get accessible window
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected override IWin32Window Window
        {
            // The options dialog hosts this WinForms control as the page's content.
            get { return view; }
        }
        #endregion

        public void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Nickname"))
            {
                // Copies the model nickname unless the page already has one and the model holds
                // UserIdentityViewModel.DefaultNickname. This keeps a stored nickname from being
                // replaced by the default.
                if (this.Nickname == null || !Model.Nickname.Equals(UserIdentityViewModel.DefaultNickname))
                {
                    this.Nickname = Model.Nickname;
                    view.Nickname = this.Nickname;
                    readyToSaveAt3++;
                    if (this.readyToSaveAt3 >= 3)
                    {
                        SaveSettingsToStorage();

                    }
                }
            }
            else if (e.PropertyName.Equals("Uuid"))
            {
                // Uuid bypasses the save counter; it is only mirrored into the read-only identity
                // box.
                Uuid = Model.Uuid;
                view.Uuid = Uuid;
            }
            else if (e.PropertyName.Equals("SelectedContest"))
            {
                // The Contest name of the model's ContestList is compared with the page's string,
                // and the setter runs only when they differ.
                if (!Model.SelectedContest.Contest.Equals(SelectedContest))
                    SelectedContest = Model.SelectedContest.Contest;
            }
            else if (e.PropertyName.Equals("SelectedTeam"))
            {
                if (!Model.SelectedTeam.Equals(SelectedTeam))
                    SelectedTeam = Model.SelectedTeam;
            }
        }

        public void Model_ContestsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // Only additions are forwarded; removals, moves, replacements and resets leave
                    // the control's contest list as it is.
                    foreach (blazeDBInterface.ContestList contest in e.NewItems)
                        view.AddContest(contest);
                    break;
            }
        } 

        public void Model_TeamMembershipsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // TeamMemberships should be rebuilt when the t model raise an event!!!
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (blazeDBInterface.TeamMembership tm in e.NewItems)
                        view.AddTeamMembership(tm);
                    break;
                // Any action other than Add clears the control's list and refills it from
                // Model.TeamListWithMembershipFlag. The clear and each add fire the control's
                // ListChanged, so the available/joined split is recomputed each time.
                default:
                    view.ClearTeamMemberships();
                    foreach (blazeDBInterface.TeamMembership tm in Model.TeamListWithMembershipFlag)
                        view.AddTeamMembership(tm);
                    break;
            }
        }

        public void Model_Initialized(object sender, EventArgs e)
        {
            // The reset calls align the combo boxes with DisplayedContest and DisplayedTeam, which
            // the setters above have already copied to the control.
            view.IsModelInitialized = true;
            view.ResetDisplayedContest();
            view.ResetDisplayedTeam();
        }

        public bool JoinTeam(string teamName)
        {
            // Returns the model's success flag; the control changes membership in its lists only
            // when this is true.
            return this.Model.JoinTeam(teamName);
        }

        public bool LeaveTeam(string teamName)
        {
            return this.Model.LeaveTeam(teamName);
        }

        public bool AbandonTeam(string teamName)
        {
           return this.Model.AbandonTeam(teamName);
        }

        //writes from UI to HDD
        protected override void OnApply(PageApplyEventArgs e)
        {
            // A whitespace-only or unchanged nickname is not applied. A new one goes to the model
            // and is then pushed to the database.
            if (!string.IsNullOrWhiteSpace(view.Nickname) && !view.Nickname.Equals(Nickname))
            {
                Nickname = view.Nickname;
                Model.Nickname = Nickname;
                Model.PushNicknameToDb();
            }

            // UserSelectedContest stays null unless the user committed a combo box choice since
            // the control last loaded. Only the model is set here; this page's SelectedContest
            // changes when Model_PropertyChanged reports it.
            if (null != view.UserSelectedContest)
            {
                if (!view.UserSelectedContest.Contest.Equals(SelectedContest))
                    Model.SelectedContest = view.UserSelectedContest;
            }

            if (null != view.UserSelectedTeam)
            {
                // The team choice is a name string, compared with the page's SelectedTeam by
                // value.
                if (!view.UserSelectedTeam.Equals(SelectedTeam))
                    Model.SelectedTeam = view.UserSelectedTeam;
            }
            
            // The base call lets DialogPage finish its own apply handling after the model is
            // updated.
            base.OnApply(e);
        }

        //updates frame HDD->UI
        protected override void OnClosed(EventArgs e)
        {
            // Discards an unapplied nickname edit by putting the stored nickname back into the
            // text box.
            if (!view.Nickname.Equals(Nickname))
                view.Nickname = Nickname;
            base.OnClosed(e);
        }
    }
}

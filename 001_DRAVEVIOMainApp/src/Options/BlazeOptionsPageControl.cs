/*
 * Shows identity, leaderboard choices and team membership in WinForms controls, acting as the view
 * for BlazeOptionsPage. Contests and team memberships arrive from the presenter into two
 * BindingLists, and each change to them rebinds the combo boxes and list boxes. Teams are split by
 * IsMember into available and joined lists; the joined list also fills the displayed-team combo
 * box. Combo box choices the user commits wait in UserSelectedContest and UserSelectedTeam until
 * the presenter's OnApply reads them, and are dropped when the control loads. The Join and Leave
 * buttons call the presenter and refresh the split only when the call succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;

using blazeDBInterface;
using System.Runtime.ExceptionServices; 

namespace DRAVEVIO.MainApp.Options
{
    public class BlazeOptionsPageControl : FontAwesomeUserControlImpl
	{
        /// <summary>
        /// Each addition fires contests_ListChanged, which rebinds the contest combo box to the
        /// whole list.
        /// </summary>
        private BindingList<ContestList> contests = new BindingList<ContestList>();
        /// <summary>
        /// Holds every membership, joined or not; the two lists below are rebuilt from it.
        /// </summary>
        private BindingList<TeamMembership> teams = new BindingList<TeamMembership>();
        /// <summary>
        /// Both derived lists are replaced, not edited, by UpdateTeamMembershipControls. The order
        /// of joinedTeams is the item order of DisplayedTeamComboBox, which ResetDisplayedTeam
        /// relies on.
        /// </summary>
        private List<TeamMembership> availableTeams = new List<TeamMembership>();
        private List<TeamMembership> joinedTeams = new List<TeamMembership>();

        #region Constructor

        public BlazeOptionsPageControl(BlazeOptionsPage presenter)
		{
			this.Presenter = presenter;
	        
            // The controls must exist before ApplyFontAwesome moves the buttons and before any
            // list handler rebinds them.
            InitializeComponent();

            // FontAwesome is optional for Blaze.
            if (TryLoadFontAwesome())
            {
                ApplyFontAwesome();
            }

            // The handlers are subscribed after InitializeComponent because they bind data to
            // controls it creates.
            this.contests.ListChanged += contests_ListChanged;
            this.teams.ListChanged += teams_ListChanged;
		}

        #endregion Constructor

        #region Properties
        public bool IsModelInitialized
        { get; set;}

        public BlazeOptionsPage Presenter
		{ get; protected set; }
		#endregion Properties

        protected override void OnLoad(EventArgs e)
        {
            // An uncommitted user choice has moved the combo box off the displayed item, so it is
            // realigned before the choice is dropped.
            if (null != this.UserSelectedContest)
            {
                this.ResetDisplayedContest();
            }
            if (null != this.UserSelectedTeam)
            {
                this.ResetDisplayedTeam();
            }

            // Clear "unapplied" changes.
            this.UserSelectedContest = null;
            this.UserSelectedTeam = null;

            // An index of -1 clears the list selection, so Join and Leave do nothing until the
            // user picks a team again.
            this.AvailableTeamsListBox.SelectedIndex = -1;
            this.JoinedTeamsListBox.SelectedIndex = -1;

            base.OnLoad(e);
        }

        #region Properties
        public String Uuid
        {
            get { return this.IdentityTextBox.Text; }
            set { this.IdentityTextBox.Text = value; }
        }

        public string Nickname
        {
            get { return this.NicknameTextBox.Text; }
            set { this.NicknameTextBox.Text = value; }
        }

        public string DisplayedContest { get; set; }  // This is displayed contest, not selected.

        public ContestList UserSelectedContest { get; set; }  // This is what the user selected.

        public void AddContest(ContestList c)
        {
            contests.Add(c);
        }

        private void contests_ListChanged(object sender, ListChangedEventArgs e)
        {
            this.UpdateContestControls();
        }

        private void DisplayedContestComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // SelectionChangeCommitted fires for user picks, not when code sets SelectedIndex, so
            // only the user's choice is recorded here.
            this.UserSelectedContest = (ContestList)this.DisplayedContestComboBox.SelectedItem;
        }

        // Called by Presenter.  Called once.
        public void ResetDisplayedContest()
        {
            // For example, with contests A, B, C and DisplayedContest "C" the loop gives 2. No
            // match, no name or an empty list leaves -1, which clears the combo box.
            int i = -1;
            if (this.contests.Count == 1)  // No selection required since a single temp contest exists.
            {
                i = 0;
            }
            else if (this.contests.Count > 0 && !string.IsNullOrEmpty(this.DisplayedContest))
            {
                for (int j = 0; j < this.contests.Count; j++)
                {
                    if (this.DisplayedContest.Equals(this.contests[j].Contest))
                    {
                        i = j;
                        break;
                    }
                }
            }

            this.DisplayedContestComboBox.SelectedIndex = i;
        }

        private void UpdateContestControls()
        {
            // A new BindingSource on each change makes the combo box show the current list in
            // full.
            this.DisplayedContestComboBox.DataSource = new BindingSource { DataSource = this.contests };
            this.DisplayedContestComboBox.DisplayMember = "Contest";
            this.DisplayedContestComboBox.Update();
        }

        public string DisplayedTeam { get; set; }  // This is displayed team, not selected.

        public string UserSelectedTeam { get; set; }  // This is what the user selected.

        public void AddTeamMembership(TeamMembership tm)
        {
            this.teams.Add(tm);
        }

        public void ClearTeamMemberships()
        {
            this.teams.Clear();
        }
        #endregion

        #region Event Handlers
        private void JoinTeamButton_Click(object sender, EventArgs e)
        {
            if (this.AvailableTeamsListBox.SelectedIndex < 0)
                return;

            TeamMembership tm = (TeamMembership)this.AvailableTeamsListBox.SelectedItem;
            // IsMember is flipped only after the presenter reports success;
            // UpdateTeamMembershipControls then moves the item into the joined list.
            if (this.Presenter.JoinTeam(tm.TeamName))
            {
                tm.IsMember = true;
                this.UpdateTeamMembershipControls();
                // When this is the only joined team, it becomes the displayed team.
                this.ResetDisplayedTeam();
            }
            else
            {
                // On failure the lists stay unchanged and a message box explains the requirement.
                var sb = new System.Text.StringBuilder(200);
                sb.Append("Could not join "); sb.Append(tm.TeamName); sb.Append(".");
                sb.Append(System.Environment.NewLine);
                sb.Append(System.Environment.NewLine);
                sb.Append("To join a team, you must be:");
                sb.Append(System.Environment.NewLine);
                sb.Append("\t• Connected to the network");
                MessageBox.Show(sb.ToString());
            }
        }

        private void DisplayedTeamComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Only the team name is kept, which is what OnApply compares with the page's
            // SelectedTeam.
            this.UserSelectedTeam = ((TeamMembership)this.DisplayedTeamComboBox.SelectedItem).TeamName;
        }

        private void LeaveTeamButton_Click(object sender, EventArgs e)
        {
            // With nothing selected the index is -1 and is refused.
            if (this.JoinedTeamsListBox.SelectedIndex < 0)
                return;

            TeamMembership tm = (TeamMembership)this.JoinedTeamsListBox.SelectedItem;

            // If user left all teams, they are added back to the default team.
            if (this.Presenter.LeaveTeam(tm.TeamName))
            {
                // IsMember is cleared and the lists re-split before item 0 is read, so the combo
                // box no longer contains the team that was left.
                tm.IsMember = false;
                this.UpdateTeamMembershipControls();

                // If this was the displayed team, default to the first joined team, if any is left.
                if (tm.TeamName.Equals(this.DisplayedTeam) && this.DisplayedTeamComboBox.Items.Count > 0)
                    this.Presenter.SelectedTeam = ((TeamMembership)this.DisplayedTeamComboBox.Items[0]).TeamName;

                // Runs after LeaveTeam has succeeded, for the same team name.
                this.Presenter.AbandonTeam(tm.TeamName);
                this.ResetDisplayedTeam();
            }
            else
            {
                var sb = new System.Text.StringBuilder(200);
                sb.Append("Could not leave ");                   sb.Append(tm.TeamName);                             sb.Append(".");
                sb.Append(System.Environment.NewLine);
                sb.Append(System.Environment.NewLine);
                sb.Append("To leave a team, you must be:");
                sb.Append(System.Environment.NewLine);
                sb.Append("\t• Connected to the network");
                MessageBox.Show(sb.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Called by Presenter.Model_Initialized.
        /// Also called by OnLoad and after joining or leaving a team.
        /// </summary>
        public void ResetDisplayedTeam()
        {
            // For example, joined teams X and Y with DisplayedTeam "Y" give 1. A single joined
            // team gives 0 whatever its name, and no joined teams give -1. FindIndex also returns
            // -1 when no name matches.
            int i = -1;
            if (this.joinedTeams.Count == 1)  // No selection required since a single team is joined.
            {
                i = 0;
            }
            else if (this.joinedTeams.Count > 1 && !string.IsNullOrEmpty(this.DisplayedTeam))
            {
                i = this.joinedTeams.FindIndex(tm => this.DisplayedTeam.Equals(tm.TeamName));
            }

            // The index comes from joinedTeams, so it is valid for the combo box, which is bound
            // to that same list.
            this.DisplayedTeamComboBox.SelectedIndex = i;
        }

        private void teams_ListChanged(object sender, ListChangedEventArgs e)
        {
            this.UpdateTeamMembershipControls();
        }

        private void UpdateTeamMembershipControls()
        {
            // A lookup returns an empty sequence for a missing key, so both lists are non-null
            // even when every team is on one side.
            var byMembership = this.teams.ToLookup(t => t.IsMember);        // Split list into two:
            this.availableTeams = byMembership[false].ToList();             // Available teams... (can't leave, therefore not member)
            this.joinedTeams = byMembership[true].ToList();                 // Joined teams...    (can leave, therefore member)
            
            this.AvailableTeamsListBox.DataSource = new BindingSource { DataSource = availableTeams };
            this.AvailableTeamsListBox.DisplayMember = "TeamName";
            this.AvailableTeamsListBox.Update();
            
            this.JoinedTeamsListBox.DataSource = new BindingSource { DataSource = joinedTeams };
            this.JoinedTeamsListBox.DisplayMember = "TeamName";
            this.JoinedTeamsListBox.Update();

            // This is used to fill the Displayed Team combobox in the Leaderboard.
            this.DisplayedTeamComboBox.DataSource = new BindingSource { DataSource = joinedTeams };
            this.DisplayedTeamComboBox.DisplayMember = "TeamName";
            this.DisplayedTeamComboBox.Update();
        }

        protected override void ApplyFontAwesome()
        {
            // FontAwesome implementation
            var toolTip = new ToolTip();

            // These character codes become the glyph text on the buttons through
            // ApplyFontAwesomeToButton.
            string code = '\uf078'.ToString();
            this.ApplyFontAwesomeToButton(this.JoinTeamButton, code.Trim());
            // Places the Join button's right edge at x=222; for example, a width of 45 gives
            // x=177. Leave starts at 226, leaving a 4-pixel gap between the buttons.
            this.JoinTeamButton.Location = new System.Drawing.Point(222 - JoinTeamButton.Width, JoinTeamButton.Location.Y);
            toolTip.SetToolTip(this.JoinTeamButton, "Join");

            code = '\uf077'.ToString();
            this.ApplyFontAwesomeToButton(this.LeaveTeamButton, code.Trim());
            this.LeaveTeamButton.Location = new System.Drawing.Point(226, LeaveTeamButton.Location.Y);
            toolTip.SetToolTip(this.LeaveTeamButton, "Leave");
        }

        #region Windows Forms Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on explicit disposal, then lets the base class
            // release its own resources.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.UserProfileGroupBox = new System.Windows.Forms.GroupBox();
            this.NicknameTextBox = new System.Windows.Forms.TextBox();
            this.NicknameLabel = new System.Windows.Forms.Label();
            this.IdentityTextBox = new System.Windows.Forms.TextBox();
            this.UniqueIdLabel = new System.Windows.Forms.Label();
            this.LeaderboardGroupBox = new System.Windows.Forms.GroupBox();
            this.DisplayedContestComboBox = new System.Windows.Forms.ComboBox();
            this.DisplayedTeamComboBox = new System.Windows.Forms.ComboBox();
            this.TeamLabel = new System.Windows.Forms.Label();
            this.SelectedContestLabel = new System.Windows.Forms.Label();
            this.TeamMembershipsGroupBox = new System.Windows.Forms.GroupBox();
            this.JoinedTeamsLabel = new System.Windows.Forms.Label();
            this.AvailableTeamsLabel = new System.Windows.Forms.Label();
            this.LeaveTeamButton = new System.Windows.Forms.Button();
            this.JoinTeamButton = new System.Windows.Forms.Button();
            this.JoinedTeamsListBox = new System.Windows.Forms.ListBox();
            this.AvailableTeamsListBox = new System.Windows.Forms.ListBox();
            this.UserProfileGroupBox.SuspendLayout();
            this.LeaderboardGroupBox.SuspendLayout();
            this.TeamMembershipsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // UserProfileGroupBox
            // 
            this.UserProfileGroupBox.AutoSize = true;
            this.UserProfileGroupBox.Controls.Add(this.NicknameTextBox);
            this.UserProfileGroupBox.Controls.Add(this.NicknameLabel);
            this.UserProfileGroupBox.Controls.Add(this.IdentityTextBox);
            this.UserProfileGroupBox.Controls.Add(this.UniqueIdLabel);
            this.UserProfileGroupBox.Location = new System.Drawing.Point(0, 3);
            this.UserProfileGroupBox.Name = "UserProfileGroupBox";
            this.UserProfileGroupBox.Size = new System.Drawing.Size(335, 89);
            this.UserProfileGroupBox.TabIndex = 6;
            this.UserProfileGroupBox.TabStop = false;
            this.UserProfileGroupBox.Text = "User Profile";
            // 
            // NicknameTextBox
            // 
            this.NicknameTextBox.CausesValidation = false;
            this.NicknameTextBox.Location = new System.Drawing.Point(119, 50);
            this.NicknameTextBox.Name = "NicknameTextBox";
            this.NicknameTextBox.Size = new System.Drawing.Size(200, 20);
            this.NicknameTextBox.TabIndex = 7;
            // 
            // NicknameLabel
            // 
            this.NicknameLabel.AutoSize = true;
            this.NicknameLabel.Location = new System.Drawing.Point(15, 53);
            this.NicknameLabel.Name = "NicknameLabel";
            this.NicknameLabel.Size = new System.Drawing.Size(55, 13);
            this.NicknameLabel.TabIndex = 6;
            this.NicknameLabel.Text = "Nickname";
            // 
            // IdentityTextBox
            // 
            this.IdentityTextBox.Location = new System.Drawing.Point(119, 20);
            this.IdentityTextBox.Name = "IdentityTextBox";
            this.IdentityTextBox.ReadOnly = true;
            this.IdentityTextBox.Size = new System.Drawing.Size(200, 20);
            this.IdentityTextBox.TabIndex = 5;
            // 
            // UniqueIdLabel
            // 
            this.UniqueIdLabel.AutoSize = true;
            this.UniqueIdLabel.Location = new System.Drawing.Point(15, 23);
            this.UniqueIdLabel.Name = "UniqueIdLabel";
            this.UniqueIdLabel.Size = new System.Drawing.Size(55, 13);
            this.UniqueIdLabel.TabIndex = 4;
            this.UniqueIdLabel.Text = "Unique ID";
            // 
            // LeaderboardGroupBox
            // 
            this.LeaderboardGroupBox.AutoSize = true;
            this.LeaderboardGroupBox.Controls.Add(this.DisplayedContestComboBox);
            this.LeaderboardGroupBox.Controls.Add(this.DisplayedTeamComboBox);
            this.LeaderboardGroupBox.Controls.Add(this.TeamLabel);
            this.LeaderboardGroupBox.Controls.Add(this.SelectedContestLabel);
            this.LeaderboardGroupBox.Location = new System.Drawing.Point(0, 98);
            this.LeaderboardGroupBox.Name = "LeaderboardGroupBox";
            this.LeaderboardGroupBox.Size = new System.Drawing.Size(335, 90);
            this.LeaderboardGroupBox.TabIndex = 7;
            this.LeaderboardGroupBox.TabStop = false;
            this.LeaderboardGroupBox.Text = "Leaderboard";
            // 
            // DisplayedContestComboBox
            // 
            this.DisplayedContestComboBox.CausesValidation = false;
            this.DisplayedContestComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DisplayedContestComboBox.FormattingEnabled = true;
            this.DisplayedContestComboBox.Location = new System.Drawing.Point(119, 20);
            this.DisplayedContestComboBox.Name = "DisplayedContestComboBox";
            this.DisplayedContestComboBox.Size = new System.Drawing.Size(210, 21);
            this.DisplayedContestComboBox.TabIndex = 10;
            this.DisplayedContestComboBox.SelectionChangeCommitted += new System.EventHandler(this.DisplayedContestComboBox_SelectionChangeCommitted);
            // 
            // DisplayedTeamComboBox
            // 
            this.DisplayedTeamComboBox.CausesValidation = false;
            this.DisplayedTeamComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DisplayedTeamComboBox.FormattingEnabled = true;
            this.DisplayedTeamComboBox.Location = new System.Drawing.Point(119, 50);
            this.DisplayedTeamComboBox.Name = "DisplayedTeamComboBox";
            this.DisplayedTeamComboBox.Size = new System.Drawing.Size(210, 21);
            this.DisplayedTeamComboBox.TabIndex = 10;
            this.DisplayedTeamComboBox.SelectionChangeCommitted += new System.EventHandler(this.DisplayedTeamComboBox_SelectionChangeCommitted);
            // 
            // TeamLabel
            // 
            this.TeamLabel.AutoSize = true;
            this.TeamLabel.Location = new System.Drawing.Point(15, 53);
            this.TeamLabel.Name = "TeamLabel";
            this.TeamLabel.Size = new System.Drawing.Size(83, 13);
            this.TeamLabel.TabIndex = 9;
            this.TeamLabel.Text = "Displayed Team";
            // 
            // SelectedContestLabel
            // 
            this.SelectedContestLabel.AutoSize = true;
            this.SelectedContestLabel.Location = new System.Drawing.Point(15, 23);
            this.SelectedContestLabel.Name = "SelectedContestLabel";
            this.SelectedContestLabel.Size = new System.Drawing.Size(92, 13);
            this.SelectedContestLabel.TabIndex = 6;
            this.SelectedContestLabel.Text = "Displayed Contest";
            // 
            // TeamMembershipsGroupBox
            // 
            this.TeamMembershipsGroupBox.AutoSize = true;
            this.TeamMembershipsGroupBox.Controls.Add(this.JoinedTeamsLabel);
            this.TeamMembershipsGroupBox.Controls.Add(this.AvailableTeamsLabel);
            this.TeamMembershipsGroupBox.Controls.Add(this.LeaveTeamButton);
            this.TeamMembershipsGroupBox.Controls.Add(this.JoinTeamButton);
            this.TeamMembershipsGroupBox.Controls.Add(this.JoinedTeamsListBox);
            this.TeamMembershipsGroupBox.Controls.Add(this.AvailableTeamsListBox);
            this.TeamMembershipsGroupBox.Location = new System.Drawing.Point(0, 194);
            this.TeamMembershipsGroupBox.Name = "TeamMembershipsGroupBox";
            this.TeamMembershipsGroupBox.Size = new System.Drawing.Size(335, 264);
            this.TeamMembershipsGroupBox.TabIndex = 9;
            this.TeamMembershipsGroupBox.TabStop = false;
            this.TeamMembershipsGroupBox.Text = "Team Membership";
            // 
            // JoinedTeamsLabel
            // 
            this.JoinedTeamsLabel.AutoSize = true;
            this.JoinedTeamsLabel.CausesValidation = false;
            this.JoinedTeamsLabel.Location = new System.Drawing.Point(15, 153);
            this.JoinedTeamsLabel.Name = "JoinedTeamsLabel";
            this.JoinedTeamsLabel.Size = new System.Drawing.Size(73, 13);
            this.JoinedTeamsLabel.TabIndex = 5;
            this.JoinedTeamsLabel.Text = "Joined Teams";
            // 
            // AvailableTeamsLabel
            // 
            this.AvailableTeamsLabel.AutoSize = true;
            this.AvailableTeamsLabel.CausesValidation = false;
            this.AvailableTeamsLabel.Location = new System.Drawing.Point(15, 23);
            this.AvailableTeamsLabel.Name = "AvailableTeamsLabel";
            this.AvailableTeamsLabel.Size = new System.Drawing.Size(85, 13);
            this.AvailableTeamsLabel.TabIndex = 4;
            this.AvailableTeamsLabel.Text = "Available Teams";
            // 
            // LeaveTeamButton
            // 
            this.LeaveTeamButton.CausesValidation = false;
            this.LeaveTeamButton.Location = new System.Drawing.Point(225, 121);
            this.LeaveTeamButton.Name = "LeaveTeamButton";
            this.LeaveTeamButton.Size = new System.Drawing.Size(45, 23);
            this.LeaveTeamButton.TabIndex = 3;
            this.LeaveTeamButton.Text = "Leave";
            this.LeaveTeamButton.UseVisualStyleBackColor = true;
            this.LeaveTeamButton.Click += new System.EventHandler(this.LeaveTeamButton_Click);
            // 
            // JoinTeamButton
            // 
            this.JoinTeamButton.CausesValidation = false;
            this.JoinTeamButton.Location = new System.Drawing.Point(174, 121);
            this.JoinTeamButton.Name = "JoinTeamButton";
            this.JoinTeamButton.Size = new System.Drawing.Size(45, 23);
            this.JoinTeamButton.TabIndex = 2;
            this.JoinTeamButton.Text = "Join";
            this.JoinTeamButton.UseVisualStyleBackColor = true;
            this.JoinTeamButton.Click += new System.EventHandler(this.JoinTeamButton_Click);
            // 
            // JoinedTeamsListBox
            // 
            this.JoinedTeamsListBox.CausesValidation = false;
            this.JoinedTeamsListBox.FormattingEnabled = true;
            this.JoinedTeamsListBox.Location = new System.Drawing.Point(119, 150);
            this.JoinedTeamsListBox.Name = "JoinedTeamsListBox";
            this.JoinedTeamsListBox.Size = new System.Drawing.Size(210, 95);
            this.JoinedTeamsListBox.TabIndex = 1;
            // 
            // AvailableTeamsListBox
            // 
            this.AvailableTeamsListBox.CausesValidation = false;
            this.AvailableTeamsListBox.FormattingEnabled = true;
            this.AvailableTeamsListBox.Location = new System.Drawing.Point(119, 20);
            this.AvailableTeamsListBox.Name = "AvailableTeamsListBox";
            this.AvailableTeamsListBox.Size = new System.Drawing.Size(210, 95);
            this.AvailableTeamsListBox.TabIndex = 0;
            // 
            // BlazeOptionsPageControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoSize = true;
            this.CausesValidation = false;
            this.Controls.Add(this.TeamMembershipsGroupBox);
            this.Controls.Add(this.LeaderboardGroupBox);
            this.Controls.Add(this.UserProfileGroupBox);
            this.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.Name = "BlazeOptionsPageControl";
            this.Size = new System.Drawing.Size(339, 465);
            this.UserProfileGroupBox.ResumeLayout(false);
            this.UserProfileGroupBox.PerformLayout();
            this.LeaderboardGroupBox.ResumeLayout(false);
            this.LeaderboardGroupBox.PerformLayout();
            this.TeamMembershipsGroupBox.ResumeLayout(false);
            this.TeamMembershipsGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox UserProfileGroupBox;
		private System.Windows.Forms.TextBox NicknameTextBox;
		private System.Windows.Forms.Label NicknameLabel;
		private System.Windows.Forms.TextBox IdentityTextBox;
		private System.Windows.Forms.Label UniqueIdLabel;
		private System.Windows.Forms.GroupBox LeaderboardGroupBox;
		private System.Windows.Forms.Label SelectedContestLabel;
		private System.Windows.Forms.Label TeamLabel;
		private System.Windows.Forms.GroupBox TeamMembershipsGroupBox;
		private System.Windows.Forms.Label JoinedTeamsLabel;
		private System.Windows.Forms.Label AvailableTeamsLabel;
		private System.Windows.Forms.Button LeaveTeamButton;
		private System.Windows.Forms.Button JoinTeamButton;
		private System.Windows.Forms.ListBox JoinedTeamsListBox;
		private System.Windows.Forms.ListBox AvailableTeamsListBox;
		private System.Windows.Forms.ComboBox DisplayedTeamComboBox;
		private System.Windows.Forms.ComboBox DisplayedContestComboBox;
		#endregion
	}
}

using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using DRAVEVIO.MainApp.ViewModel;
using Microsoft.VisualStudio.Shell;

namespace DRAVEVIO.MainApp.Options
{
    /// <summary>
    /// Options page to manage the user's teams: create a team, rename a team the user owns, and
    /// adopt an orphan team. Displayed in Tools->Options under Blaze.
    /// </summary>
    [Guid("4C3F1B2E-8D6A-4E5B-9C1F-2A7D3E8B6F01")]
    public class TeamManagementOptionsPage : DialogPage
    {
        /// <summary>
        /// Reference to WinForms view for this options page
        /// </summary>
        private readonly TeamManagementOptionsPageControl view;

        /// <summary>
        /// Creates the page's view and associates it with this page.
        /// </summary>
        public TeamManagementOptionsPage()
        {
            view = new TeamManagementOptionsPageControl(this);
        }

        #region Model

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
            get { return view; }
        }
        #endregion

        public void Model_TeamMembershipsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Every change, including a rename or a change of owner (a reset), rebuilds the view's
            // list from the model.
            view.UpdateTeams(Model.TeamListWithMembershipFlag);
        }

        public bool AddTeam(string teamName)
        {
            return this.Model.AddTeam(teamName);
        }

        public bool RenameTeam(string teamName, string newTeamName)
        {
            return this.Model.RenameTeam(teamName, newTeamName);
        }

        public List<string> GetOrphanTeams()
        {
            return this.Model.GetOrphanTeams();
        }

        public bool AdoptTeam(string teamName)
        {
            return this.Model.AdoptTeam(teamName);
        }
    }
}

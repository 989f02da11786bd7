using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using DRAVEVIO.Commons.Jenkins.Data;
using DRAVEVIO.Commons.Jenkins.Services;
using DRAVEVIO.MainApp.ViewModel;
using Microsoft.VisualStudio.Shell;

namespace DRAVEVIO.MainApp.Options
{
    /// <summary>
    /// Options page to configure the Jenkins servers and jobs of the teams the user owns.
    /// Displayed in Tools->Options under Blaze.
    /// </summary>
    [Guid("9E2A6C41-5B7D-4F38-A1C9-6D0E8F2B7A35")]
    public class JenkinsConfigurationOptionsPage : DialogPage
    {
        /// <summary>
        /// Reference to WinForms view for this options page
        /// </summary>
        private readonly JenkinsConfigurationOptionsPageControl view;

        /// <summary>
        /// Creates the page's view and associates it with this page.
        /// </summary>
        public JenkinsConfigurationOptionsPage()
        {
            view = new JenkinsConfigurationOptionsPageControl(this);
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
            // Every change rebuilds the view's list of owned teams, so teams created, adopted or
            // abandoned elsewhere show up here.
            view.UpdateTeams(Model.TeamListWithMembershipFlag);
        }

        public List<string> GetJenkinsServerUrlsForTeam(string teamName)
        {
            return this.Model.GetJenkinsServerUrlsForTeam(teamName);
        }

        public bool AddJenkinsServerForTeam(string serverUrl, string teamName)
        {
            return this.Model.AddJenkinsServerForTeam(serverUrl, teamName);
        }

        public bool DeleteJenkinsServerForTeam(string serverUrl, string teamName)
        {
            return this.Model.DeleteJenkinsServerForTeam(serverUrl, teamName);
        }

        public List<string> GetJenkinsSubscribedJobUrlsForTeam(string teamName)
        {
            return this.Model.GetJenkinsSubscribedJobUrlsForTeam(teamName);
        }

        public bool AddJenkinsJobForTeam(string jobUrl, string teamName)
        {
            return this.Model.AddJenkinsJobForTeam(jobUrl, teamName);
        }

        public bool DeleteJenkinsJobForTeam(string jobUrl, string teamName)
        {
            return this.Model.DeleteJenkinsJobForTeam(jobUrl, teamName);
        }

        /// <summary>
        /// The jobs the Jenkins server at the url lists, with name and url only (no builds). Throws
        /// WebException when the server cannot be reached and UriFormatException on a malformed url.
        /// </summary>
        public List<Job> GetJobs(string serverUrl)
        {
            var serverService = new ServerService(new XmlService());
            return serverService.GetServer(new Uri(serverUrl)).Jobs.ToList();
        }
    }
}

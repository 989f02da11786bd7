/*
 * Lets the user pick a team they own and edit that team's Jenkins servers and subscribed jobs,
 * with every read and write going through Presenter. Presenter pushes team lists in through
 * UpdateTeams. Showing the page or picking another team rereads the servers and subscribed jobs
 * and clears the server-jobs list. Show Jobs fetches a server's jobs on request. Each add, delete,
 * subscribe or unsubscribe that succeeds rereads only the list it changed; a failure shows a
 * message box. The four list fields hold the lists the boxes are bound to and serve the click
 * handlers' duplicate checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;

using blazeDBInterface;
using DRAVEVIO.Commons.Jenkins.Data;

namespace DRAVEVIO.MainApp.Options
{
    /// <summary>
    /// View for JenkinsConfigurationOptionsPage: for a team the user owns, lists, adds and deletes
    /// its Jenkins servers, lists a server's jobs, and subscribes and unsubscribes jobs through
    /// Presenter.
    /// </summary>
    public class JenkinsConfigurationOptionsPageControl : UserControl
    {
        /// <summary>
        /// Only the memberships with IsOwner set, from the last UpdateTeams; TeamComboBox is bound
        /// to this list, so its items are TeamMembership objects.
        /// </summary>
        private List<TeamMembership> ownedTeams = new List<TeamMembership>();
        private List<string> servers = new List<string>();
        private List<Job> jobs = new List<Job>();
        /// <summary>
        /// Subscribed job urls of the selected team, compared with a job's Url.AbsoluteUri before
        /// subscribing.
        /// </summary>
        private List<string> subscribedJobs = new List<string>();

        #region Constructor

        public JenkinsConfigurationOptionsPageControl(JenkinsConfigurationOptionsPage presenter)
        {
            this.Presenter = presenter;

            InitializeComponent();
        }

        #endregion Constructor

        #region Properties
        public JenkinsConfigurationOptionsPage Presenter
        { get; protected set; }

        /// <summary>
        /// The owned team whose servers and jobs are shown, or null when the user owns no team.
        /// </summary>
        private string SelectedTeamName
        {
            get
            {
                // Null when the bound list is empty or nothing is selected, which every handler
                // treats as "no team".
                TeamMembership tm = (TeamMembership)this.TeamComboBox.SelectedItem;
                return tm == null ? null : tm.TeamName;
            }
        }
        #endregion Properties

        protected override void OnVisibleChanged(EventArgs e)
        {
            // The database is read only while the page is shown, and again each time it is shown.
            if (this.Visible)
            {
                this.UpdateTeamConfigurationControls();
            }
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Called by Presenter whenever the model's team list changes. The selected team stays
        /// selected while the user still owns it; otherwise the first owned team is selected.
        /// </summary>
        public void UpdateTeams(IEnumerable<TeamMembership> teamMemberships)
        {
            // Read before rebinding, because assigning a new DataSource resets the combo box's
            // selection.
            TeamMembership selected = (TeamMembership)this.TeamComboBox.SelectedItem;
            this.ownedTeams = teamMemberships.Where(tm => tm.IsOwner).ToList();

            this.TeamComboBox.DataSource = new BindingSource { DataSource = this.ownedTeams };
            this.TeamComboBox.DisplayMember = "TeamName";
            // Whether the old team is found depends on TeamMembership's equality. Example: owned
            // [A, B] with B selected, B no longer owned, so IndexOf gives -1 and A (index 0) is
            // selected. With no owned teams, i stays -1 and nothing is selected.
            int i = this.ownedTeams.IndexOf(selected);
            if (i < 0 && this.ownedTeams.Count > 0)
            {
                i = 0;
            }
            // A change of index raises SelectedIndexChanged, which reloads the team's servers and
            // jobs while the page is visible.
            this.TeamComboBox.SelectedIndex = i;
            this.TeamComboBox.Update();
        }

        #region Event Handlers
        private void TeamComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // While the page is hidden no lists are read; OnVisibleChanged reads them when it is
            // shown.
            if (this.Visible)
            {
                this.UpdateTeamConfigurationControls();
            }
        }

        private void AddServerButton_Click(object sender, EventArgs e)
        {
            // No owned team, a blank url or a url already listed: no request is made.
            string teamName = this.SelectedTeamName;
            string serverUrl = this.ServerUrlTextBox.Text.Trim();
            if (teamName == null || serverUrl.Length == 0 || this.servers.Contains(serverUrl))
                return;

            if (this.Presenter.AddJenkinsServerForTeam(serverUrl, teamName))
            {
                // The box is cleared only on success, so a url that failed stays there to be
                // corrected and retried.
                this.ServerUrlTextBox.Text = string.Empty;
                this.UpdateServerControls();
            }
            else
            {
                ShowFailure("Could not add " + serverUrl + " to " + teamName + ".", "To add a Jenkins server, you must be:",
                    "Connected to the network");
            }
        }

        private void DeleteServerButton_Click(object sender, EventArgs e)
        {
            string teamName = this.SelectedTeamName;
            if (teamName == null || this.ServersListBox.SelectedIndex < 0)
                return;

            // The servers list box is bound to a List<string>, so the selected item is the url
            // itself.
            string serverUrl = (string)this.ServersListBox.SelectedItem;
            if (this.Presenter.DeleteJenkinsServerForTeam(serverUrl, teamName))
            {
                this.UpdateServerControls();
                // The listed jobs may be this server's.
                this.ShowJobs(new List<Job>());
            }
            else
            {
                ShowFailure("Could not delete " + serverUrl + " from " + teamName + ".", "To delete a Jenkins server, you must be:",
                    "Connected to the network");
            }
        }

        private void ShowJobsButton_Click(object sender, EventArgs e)
        {
            if (this.ServersListBox.SelectedIndex < 0)
                return;

            string serverUrl = (string)this.ServersListBox.SelectedItem;
            try
            {
                // GetJobs reads the server on this thread, so the page waits for its answer.
                // Exceptions other than the three caught below propagate out of the handler.
                this.ShowJobs(this.Presenter.GetJobs(serverUrl));
            }
            catch (Exception ex) when (ex is WebException || ex is UriFormatException || ex is NotSupportedException)
            {
                // Cleared first, so the list no longer shows jobs of a server picked earlier.
                this.ShowJobs(new List<Job>());
                ShowFailure("Could not list the jobs of " + serverUrl + ".", "To list a server's jobs, you must be:",
                    "Connected to the network", "Using the url of a Jenkins server");
            }
        }

        private void SubscribeJobButton_Click(object sender, EventArgs e)
        {
            // Nothing selected, a job without url, or a job already subscribed: no request is made.
            string teamName = this.SelectedTeamName;
            // The jobs list box is bound to a List<Job>, so the selected item is a Job or null.
            Job job = (Job)this.JobsListBox.SelectedItem;
            if (teamName == null || job == null || job.Url == null || this.subscribedJobs.Contains(job.Url.AbsoluteUri))
                return;

            // The subscription is stored by the job's absolute url, which is also what the
            // subscribed list shows.
            if (this.Presenter.AddJenkinsJobForTeam(job.Url.AbsoluteUri, teamName))
            {
                this.UpdateSubscribedJobControls();
            }
            else
            {
                ShowFailure("Could not subscribe " + teamName + " to " + job.Name + ".", "To subscribe to a job, you must be:",
                    "Connected to the network");
            }
        }

        private void UnsubscribeJobButton_Click(object sender, EventArgs e)
        {
            string teamName = this.SelectedTeamName;
            if (teamName == null || this.SubscribedJobsListBox.SelectedIndex < 0)
                return;

            // The subscribed list holds the url strings as stored, so the same string is passed
            // back for deletion.
            string jobUrl = (string)this.SubscribedJobsListBox.SelectedItem;
            if (this.Presenter.DeleteJenkinsJobForTeam(jobUrl, teamName))
            {
                this.UpdateSubscribedJobControls();
            }
            else
            {
                ShowFailure("Could not unsubscribe " + teamName + " from " + jobUrl + ".", "To unsubscribe from a job, you must be:",
                    "Connected to the network");
            }
        }
        #endregion

        /// <summary>
        /// Reads the selected team's servers and subscribed jobs; the jobs of a server are listed
        /// again on request.
        /// </summary>
        private void UpdateTeamConfigurationControls()
        {
            // Server jobs are cleared last because they belong to a server the user has not yet
            // chosen for this team.
            this.UpdateServerControls();
            this.UpdateSubscribedJobControls();
            this.ShowJobs(new List<Job>());
        }

        private void UpdateServerControls()
        {
            string teamName = this.SelectedTeamName;
            // With no owned team the list is empty and Presenter is not called.
            this.servers = teamName == null ? new List<string>() : this.Presenter.GetJenkinsServerUrlsForTeam(teamName);

            // A new BindingSource over the new list object rebinds the list box to it.
            this.ServersListBox.DataSource = new BindingSource { DataSource = this.servers };
            this.ServersListBox.Update();
        }

        private void UpdateSubscribedJobControls()
        {
            string teamName = this.SelectedTeamName;
            this.subscribedJobs = teamName == null ? new List<string>() : this.Presenter.GetJenkinsSubscribedJobUrlsForTeam(teamName);

            this.SubscribedJobsListBox.DataSource = new BindingSource { DataSource = this.subscribedJobs };
            this.SubscribedJobsListBox.Update();
        }

        private void ShowJobs(List<Job> serverJobs)
        {
            this.jobs = serverJobs;

            this.JobsListBox.DataSource = new BindingSource { DataSource = this.jobs };
            // Each Job is shown by its Name property, while subscribing uses its Url.
            this.JobsListBox.DisplayMember = "Name";
            this.JobsListBox.Update();
        }

        /// <summary>
        /// Tells the user in a message box what failed and what the action needs.
        /// </summary>
        private static void ShowFailure(string failure, string requirement, params string[] conditions)
        {
            // The capacity is only a starting size; the builder grows for longer text.
            var sb = new System.Text.StringBuilder(200);
            sb.Append(failure);
            sb.Append(System.Environment.NewLine);
            sb.Append(System.Environment.NewLine);
            sb.Append(requirement);
            foreach (string condition in conditions)
            {
                sb.Append(System.Environment.NewLine);
                // Each condition goes on its own tab-indented bullet line under the requirement,
                // after a blank line following the failure. For example: "Could not add X to T.",
                // a blank line, "To add a Jenkins server, you must be:", then "• Connected to the
                // network".
                sb.Append("\t• "); sb.Append(condition);
            }
            MessageBox.Show(sb.ToString());
        }

        #region Windows Forms Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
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
            this.TeamGroupBox = new System.Windows.Forms.GroupBox();
            this.TeamComboBox = new System.Windows.Forms.ComboBox();
            this.TeamLabel = new System.Windows.Forms.Label();
            this.ServersGroupBox = new System.Windows.Forms.GroupBox();
            this.ShowJobsButton = new System.Windows.Forms.Button();
            this.DeleteServerButton = new System.Windows.Forms.Button();
            this.AddServerButton = new System.Windows.Forms.Button();
            this.ServerUrlTextBox = new System.Windows.Forms.TextBox();
            this.ServerUrlLabel = new System.Windows.Forms.Label();
            this.ServersListBox = new System.Windows.Forms.ListBox();
            this.ServersLabel = new System.Windows.Forms.Label();
            this.JobsGroupBox = new System.Windows.Forms.GroupBox();
            this.SubscribedJobsListBox = new System.Windows.Forms.ListBox();
            this.SubscribedJobsLabel = new System.Windows.Forms.Label();
            this.UnsubscribeJobButton = new System.Windows.Forms.Button();
            this.SubscribeJobButton = new System.Windows.Forms.Button();
            this.JobsListBox = new System.Windows.Forms.ListBox();
            this.JobsLabel = new System.Windows.Forms.Label();
            this.TeamGroupBox.SuspendLayout();
            this.ServersGroupBox.SuspendLayout();
            this.JobsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // TeamGroupBox
            // 
            this.TeamGroupBox.AutoSize = true;
            this.TeamGroupBox.Controls.Add(this.TeamComboBox);
            this.TeamGroupBox.Controls.Add(this.TeamLabel);
            this.TeamGroupBox.Location = new System.Drawing.Point(0, 3);
            this.TeamGroupBox.Name = "TeamGroupBox";
            this.TeamGroupBox.Size = new System.Drawing.Size(335, 55);
            this.TeamGroupBox.TabIndex = 0;
            this.TeamGroupBox.TabStop = false;
            this.TeamGroupBox.Text = "Team";
            // 
            // TeamLabel
            // 
            this.TeamLabel.AutoSize = true;
            this.TeamLabel.Location = new System.Drawing.Point(15, 23);
            this.TeamLabel.Name = "TeamLabel";
            this.TeamLabel.Size = new System.Drawing.Size(65, 13);
            this.TeamLabel.TabIndex = 1;
            this.TeamLabel.Text = "Owned Team";
            // 
            // TeamComboBox
            // 
            this.TeamComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.TeamComboBox.FormattingEnabled = true;
            this.TeamComboBox.Location = new System.Drawing.Point(119, 20);
            this.TeamComboBox.Name = "TeamComboBox";
            this.TeamComboBox.Size = new System.Drawing.Size(210, 21);
            this.TeamComboBox.TabIndex = 0;
            this.TeamComboBox.SelectedIndexChanged += new System.EventHandler(this.TeamComboBox_SelectedIndexChanged);
            // 
            // ServersGroupBox
            // 
            this.ServersGroupBox.AutoSize = true;
            this.ServersGroupBox.Controls.Add(this.ShowJobsButton);
            this.ServersGroupBox.Controls.Add(this.DeleteServerButton);
            this.ServersGroupBox.Controls.Add(this.AddServerButton);
            this.ServersGroupBox.Controls.Add(this.ServerUrlTextBox);
            this.ServersGroupBox.Controls.Add(this.ServerUrlLabel);
            this.ServersGroupBox.Controls.Add(this.ServersListBox);
            this.ServersGroupBox.Controls.Add(this.ServersLabel);
            this.ServersGroupBox.Location = new System.Drawing.Point(0, 64);
            this.ServersGroupBox.Name = "ServersGroupBox";
            this.ServersGroupBox.Size = new System.Drawing.Size(335, 160);
            this.ServersGroupBox.TabIndex = 1;
            this.ServersGroupBox.TabStop = false;
            this.ServersGroupBox.Text = "Jenkins Servers";
            // 
            // ServersLabel
            // 
            this.ServersLabel.AutoSize = true;
            this.ServersLabel.Location = new System.Drawing.Point(15, 23);
            this.ServersLabel.Name = "ServersLabel";
            this.ServersLabel.Size = new System.Drawing.Size(43, 13);
            this.ServersLabel.TabIndex = 5;
            this.ServersLabel.Text = "Servers";
            // 
            // ServersListBox
            // 
            this.ServersListBox.FormattingEnabled = true;
            this.ServersListBox.HorizontalScrollbar = true;
            this.ServersListBox.Location = new System.Drawing.Point(119, 20);
            this.ServersListBox.Name = "ServersListBox";
            this.ServersListBox.Size = new System.Drawing.Size(210, 69);
            this.ServersListBox.TabIndex = 0;
            // 
            // ServerUrlLabel
            // 
            this.ServerUrlLabel.AutoSize = true;
            this.ServerUrlLabel.Location = new System.Drawing.Point(15, 98);
            this.ServerUrlLabel.Name = "ServerUrlLabel";
            this.ServerUrlLabel.Size = new System.Drawing.Size(63, 13);
            this.ServerUrlLabel.TabIndex = 6;
            this.ServerUrlLabel.Text = "Server URL";
            // 
            // ServerUrlTextBox
            // 
            this.ServerUrlTextBox.Location = new System.Drawing.Point(119, 95);
            this.ServerUrlTextBox.Name = "ServerUrlTextBox";
            this.ServerUrlTextBox.Size = new System.Drawing.Size(210, 20);
            this.ServerUrlTextBox.TabIndex = 1;
            // 
            // AddServerButton
            // 
            this.AddServerButton.Location = new System.Drawing.Point(119, 121);
            this.AddServerButton.Name = "AddServerButton";
            this.AddServerButton.Size = new System.Drawing.Size(60, 23);
            this.AddServerButton.TabIndex = 2;
            this.AddServerButton.Text = "Add";
            this.AddServerButton.UseVisualStyleBackColor = true;
            this.AddServerButton.Click += new System.EventHandler(this.AddServerButton_Click);
            // 
            // DeleteServerButton
            // 
            this.DeleteServerButton.Location = new System.Drawing.Point(185, 121);
            this.DeleteServerButton.Name = "DeleteServerButton";
            this.DeleteServerButton.Size = new System.Drawing.Size(60, 23);
            this.DeleteServerButton.TabIndex = 3;
            this.DeleteServerButton.Text = "Delete";
            this.DeleteServerButton.UseVisualStyleBackColor = true;
            this.DeleteServerButton.Click += new System.EventHandler(this.DeleteServerButton_Click);
            // 
            // ShowJobsButton
            // 
            this.ShowJobsButton.Location = new System.Drawing.Point(251, 121);
            this.ShowJobsButton.Name = "ShowJobsButton";
            this.ShowJobsButton.Size = new System.Drawing.Size(78, 23);
            this.ShowJobsButton.TabIndex = 4;
            this.ShowJobsButton.Text = "Show Jobs";
            this.ShowJobsButton.UseVisualStyleBackColor = true;
            this.ShowJobsButton.Click += new System.EventHandler(this.ShowJobsButton_Click);
            // 
            // JobsGroupBox
            // 
            this.JobsGroupBox.AutoSize = true;
            this.JobsGroupBox.Controls.Add(this.SubscribedJobsListBox);
            this.JobsGroupBox.Controls.Add(this.SubscribedJobsLabel);
            this.JobsGroupBox.Controls.Add(this.UnsubscribeJobButton);
            this.JobsGroupBox.Controls.Add(this.SubscribeJobButton);
            this.JobsGroupBox.Controls.Add(this.JobsListBox);
            this.JobsGroupBox.Controls.Add(this.JobsLabel);
            this.JobsGroupBox.Location = new System.Drawing.Point(0, 230);
            this.JobsGroupBox.Name = "JobsGroupBox";
            this.JobsGroupBox.Size = new System.Drawing.Size(335, 210);
            this.JobsGroupBox.TabIndex = 2;
            this.JobsGroupBox.TabStop = false;
            this.JobsGroupBox.Text = "Jenkins Jobs";
            // 
            // JobsLabel
            // 
            this.JobsLabel.AutoSize = true;
            this.JobsLabel.Location = new System.Drawing.Point(15, 23);
            this.JobsLabel.Name = "JobsLabel";
            this.JobsLabel.Size = new System.Drawing.Size(63, 13);
            this.JobsLabel.TabIndex = 4;
            this.JobsLabel.Text = "Server Jobs";
            // 
            // JobsListBox
            // 
            this.JobsListBox.FormattingEnabled = true;
            this.JobsListBox.Location = new System.Drawing.Point(119, 20);
            this.JobsListBox.Name = "JobsListBox";
            this.JobsListBox.Size = new System.Drawing.Size(210, 69);
            this.JobsListBox.TabIndex = 0;
            // 
            // SubscribeJobButton
            // 
            this.SubscribeJobButton.Location = new System.Drawing.Point(119, 95);
            this.SubscribeJobButton.Name = "SubscribeJobButton";
            this.SubscribeJobButton.Size = new System.Drawing.Size(80, 23);
            this.SubscribeJobButton.TabIndex = 1;
            this.SubscribeJobButton.Text = "Subscribe";
            this.SubscribeJobButton.UseVisualStyleBackColor = true;
            this.SubscribeJobButton.Click += new System.EventHandler(this.SubscribeJobButton_Click);
            // 
            // UnsubscribeJobButton
            // 
            this.UnsubscribeJobButton.Location = new System.Drawing.Point(205, 95);
            this.UnsubscribeJobButton.Name = "UnsubscribeJobButton";
            this.UnsubscribeJobButton.Size = new System.Drawing.Size(80, 23);
            this.UnsubscribeJobButton.TabIndex = 2;
            this.UnsubscribeJobButton.Text = "Unsubscribe";
            this.UnsubscribeJobButton.UseVisualStyleBackColor = true;
            this.UnsubscribeJobButton.Click += new System.EventHandler(this.UnsubscribeJobButton_Click);
            // 
            // SubscribedJobsLabel
            // 
            this.SubscribedJobsLabel.AutoSize = true;
            this.SubscribedJobsLabel.Location = new System.Drawing.Point(15, 127);
            this.SubscribedJobsLabel.Name = "SubscribedJobsLabel";
            this.SubscribedJobsLabel.Size = new System.Drawing.Size(85, 13);
            this.SubscribedJobsLabel.TabIndex = 5;
            this.SubscribedJobsLabel.Text = "Subscribed Jobs";
            // 
            // SubscribedJobsListBox
            // 
            this.SubscribedJobsListBox.FormattingEnabled = true;
            this.SubscribedJobsListBox.HorizontalScrollbar = true;
            this.SubscribedJobsListBox.Location = new System.Drawing.Point(119, 124);
            this.SubscribedJobsListBox.Name = "SubscribedJobsListBox";
            this.SubscribedJobsListBox.Size = new System.Drawing.Size(210, 69);
            this.SubscribedJobsListBox.TabIndex = 3;
            // 
            // JenkinsConfigurationOptionsPageControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.JobsGroupBox);
            this.Controls.Add(this.ServersGroupBox);
            this.Controls.Add(this.TeamGroupBox);
            this.Name = "JenkinsConfigurationOptionsPageControl";
            this.Size = new System.Drawing.Size(339, 445);
            this.TeamGroupBox.ResumeLayout(false);
            this.TeamGroupBox.PerformLayout();
            this.ServersGroupBox.ResumeLayout(false);
            this.ServersGroupBox.PerformLayout();
            this.JobsGroupBox.ResumeLayout(false);
            this.JobsGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox TeamGroupBox;
        private System.Windows.Forms.Label TeamLabel;
        private System.Windows.Forms.ComboBox TeamComboBox;
        private System.Windows.Forms.GroupBox ServersGroupBox;
        private System.Windows.Forms.Label ServersLabel;
        private System.Windows.Forms.ListBox ServersListBox;
        private System.Windows.Forms.Label ServerUrlLabel;
        private System.Windows.Forms.TextBox ServerUrlTextBox;
        private System.Windows.Forms.Button AddServerButton;
        private System.Windows.Forms.Button DeleteServerButton;
        private System.Windows.Forms.Button ShowJobsButton;
        private System.Windows.Forms.GroupBox JobsGroupBox;
        private System.Windows.Forms.Label JobsLabel;
        private System.Windows.Forms.ListBox JobsListBox;
        private System.Windows.Forms.Button SubscribeJobButton;
        private System.Windows.Forms.Button UnsubscribeJobButton;
        private System.Windows.Forms.Label SubscribedJobsLabel;
        private System.Windows.Forms.ListBox SubscribedJobsListBox;
        #endregion
    }
}

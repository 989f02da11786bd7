/*
 * Shows the user's teams and the teams without an owner in two list boxes, and sends create,
 * rename and adopt requests to Presenter, which answers each with true or false. The team list
 * arrives from outside through UpdateTeams. The control asks Presenter for the orphan list itself,
 * each time it becomes visible and after a successful adoption. Both lists are bound through a
 * fresh BindingSource, so the list box items are the list objects themselves: TeamMembership
 * records in one and plain strings in the other. A refused request opens a message box naming the
 * conditions the action needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using blazeDBInterface;

namespace DRAVEVIO.MainApp.Options
{
    /// <summary>
    /// View for TeamManagementOptionsPage: lists the teams and the orphan teams, and creates,
    /// renames and adopts teams through Presenter.
    /// </summary>
    public class TeamManagementOptionsPageControl : UserControl
    {
        /// <summary>
        /// Replaced whole by UpdateTeams; it is what TeamsListBox holds, so the casts in the Format
        /// and Rename handlers depend on its items being TeamMembership records.
        /// </summary>
        private List<TeamMembership> teams = new List<TeamMembership>();
        /// <summary>
        /// Filled only from Presenter.GetOrphanTeams; AdoptTeamButton_Click casts the selected item
        /// to string, which holds because this list is the data source.
        /// </summary>
        private List<string> orphanTeams = new List<string>();

        #region Constructor

        public TeamManagementOptionsPageControl(TeamManagementOptionsPage presenter)
        {
            this.Presenter = presenter;

            InitializeComponent();
        }

        #endregion Constructor

        #region Properties
        public TeamManagementOptionsPage Presenter
        { get; protected set; }
        #endregion Properties

        protected override void OnVisibleChanged(EventArgs e)
        {
            // Other users abandon teams too, so the orphan teams are read again each time the page
            // is shown.
            if (this.Visible)
            {
                this.UpdateOrphanTeamControls();
            }
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Called by Presenter whenever the model's team list changes.
        /// </summary>
        public void UpdateTeams(IEnumerable<TeamMembership> teamMemberships)
        {
            // ToList copies the sequence once, so later changes to the caller's collection reach
            // the list box only through another UpdateTeams call.
            this.teams = teamMemberships.ToList();

            // Rebinding through a new BindingSource makes the list box show the new list in place
            // of the old one.
            this.TeamsListBox.DataSource = new BindingSource { DataSource = this.teams };
            // Without a display member the items would show their ToString text; the Format
            // handler can then adjust this value because FormattingEnabled is set in
            // InitializeComponent.
            this.TeamsListBox.DisplayMember = "TeamName";
            this.TeamsListBox.Update();
        }

        #region Event Handlers
        private void TeamsListBox_Format(object sender, ListControlConvertEventArgs e)
        {
            // The teams the user owns, and so can rename, are marked.
            TeamMembership tm = (TeamMembership)e.ListItem;
            if (tm.IsOwner)
            {
                // Display only: an owned team named Alpha shows as "Alpha (owner)", while
                // SelectedItem stays the record, so renaming still reads the bare TeamName.
                e.Value = tm.TeamName + " (owner)";
            }
        }

        private void CreateTeamButton_Click(object sender, EventArgs e)
        {
            // A blank name: no request is made.
            string teamName = this.TeamNameTextBox.Text.Trim();
            // Trimming first makes a name of only spaces count as blank, so the handler returns
            // without a message.
            if (teamName.Length == 0)
                return;

            // The model adds the new team to its list, which reaches UpdateTeams.
            if (this.Presenter.AddTeam(teamName))
            {
                // The text box is cleared only on success, so a refused name stays in place for
                // the user to correct.
                this.TeamNameTextBox.Text = string.Empty;
            }
            else
            {
                ShowFailure("Could not create " + teamName + ".", "To create a team, you must be:",
                    "Connected to the network", "Using a name of at most 50 characters");
            }
        }

        private void RenameTeamButton_Click(object sender, EventArgs e)
        {
            // Nothing selected or a blank new name: no request is made.
            string newTeamName = this.TeamNameTextBox.Text.Trim();
            // Rename reads the new name from the same text box that Create uses.
            if (this.TeamsListBox.SelectedIndex < 0 || newTeamName.Length == 0)
                return;

            // The cast holds because the list box is bound to the teams list.
            string teamName = ((TeamMembership)this.TeamsListBox.SelectedItem).TeamName;
            if (this.Presenter.RenameTeam(teamName, newTeamName))
            {
                this.TeamNameTextBox.Text = string.Empty;
            }
            else
            {
                ShowFailure("Could not rename " + teamName + ".", "To rename a team, you must be:",
                    "Its owner", "Connected to the network", "Using a new name of fewer than 50 characters");
            }
        }

        private void AdoptTeamButton_Click(object sender, EventArgs e)
        {
            if (this.OrphanTeamsListBox.SelectedIndex < 0)
                return;

            string teamName = (string)this.OrphanTeamsListBox.SelectedItem;
            if (this.Presenter.AdoptTeam(teamName))
            {
                // The orphan list is read again from Presenter rather than having the item removed
                // locally, so it shows whatever the model now holds.
                this.UpdateOrphanTeamControls();
            }
            else
            {
                // On failure the orphan list is not reread; it changes only when the page is shown
                // again or an adoption succeeds.
                ShowFailure("Could not adopt " + teamName + ".", "To adopt a team, it must still be an orphan and you must be:",
                    "Connected to the network");
            }
        }
        #endregion

        private void UpdateOrphanTeamControls()
        {
            // Each call asks Presenter for a fresh list instead of keeping the earlier one.
            this.orphanTeams = this.Presenter.GetOrphanTeams();

            this.OrphanTeamsListBox.DataSource = new BindingSource { DataSource = this.orphanTeams };
            this.OrphanTeamsListBox.Update();
        }

        /// <summary>
        /// Tells the user in a message box what failed and what the action needs.
        /// </summary>
        private static void ShowFailure(string failure, string requirement, params string[] conditions)
        {
            // 200 is only the starting capacity; the builder grows for longer texts.
            var sb = new System.Text.StringBuilder(200);
            sb.Append(failure);
            sb.Append(System.Environment.NewLine);
            sb.Append(System.Environment.NewLine);
            sb.Append(requirement);
            // Each condition goes on its own line as a tab-indented bullet. For Adopt the text is
            // the failure line, a blank line, the requirement, then one bullet for the network.
            foreach (string condition in conditions)
            {
                sb.Append(System.Environment.NewLine);
                sb.Append("\t• "); sb.Append(condition);
            }
            // Shown with no caption and only an OK button; the call returns once the user closes
            // it.
            MessageBox.Show(sb.ToString());
        }

        #region Windows Forms Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so this branch is skipped; the
            // child controls are disposed by base.Dispose through the Controls collection.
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
            this.TeamsGroupBox = new System.Windows.Forms.GroupBox();
            this.RenameTeamButton = new System.Windows.Forms.Button();
            this.CreateTeamButton = new System.Windows.Forms.Button();
            this.TeamNameTextBox = new System.Windows.Forms.TextBox();
            this.TeamNameLabel = new System.Windows.Forms.Label();
            this.TeamsListBox = new System.Windows.Forms.ListBox();
            this.TeamsLabel = new System.Windows.Forms.Label();
            this.OrphanTeamsGroupBox = new System.Windows.Forms.GroupBox();
            this.AdoptTeamButton = new System.Windows.Forms.Button();
            this.OrphanTeamsListBox = new System.Windows.Forms.ListBox();
            this.OrphanTeamsLabel = new System.Windows.Forms.Label();
            this.TeamsGroupBox.SuspendLayout();
            this.OrphanTeamsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // TeamsGroupBox
            // 
            this.TeamsGroupBox.AutoSize = true;
            this.TeamsGroupBox.Controls.Add(this.RenameTeamButton);
            this.TeamsGroupBox.Controls.Add(this.CreateTeamButton);
            this.TeamsGroupBox.Controls.Add(this.TeamNameTextBox);
            this.TeamsGroupBox.Controls.Add(this.TeamNameLabel);
            this.TeamsGroupBox.Controls.Add(this.TeamsListBox);
            this.TeamsGroupBox.Controls.Add(this.TeamsLabel);
            this.TeamsGroupBox.Location = new System.Drawing.Point(0, 3);
            this.TeamsGroupBox.Name = "TeamsGroupBox";
            this.TeamsGroupBox.Size = new System.Drawing.Size(335, 185);
            this.TeamsGroupBox.TabIndex = 0;
            this.TeamsGroupBox.TabStop = false;
            this.TeamsGroupBox.Text = "Teams";
            // 
            // TeamsLabel
            // 
            this.TeamsLabel.AutoSize = true;
            this.TeamsLabel.Location = new System.Drawing.Point(15, 23);
            this.TeamsLabel.Name = "TeamsLabel";
            this.TeamsLabel.Size = new System.Drawing.Size(39, 13);
            this.TeamsLabel.TabIndex = 4;
            this.TeamsLabel.Text = "Teams";
            // 
            // TeamsListBox
            // 
            this.TeamsListBox.FormattingEnabled = true;
            this.TeamsListBox.Location = new System.Drawing.Point(119, 20);
            this.TeamsListBox.Name = "TeamsListBox";
            this.TeamsListBox.Size = new System.Drawing.Size(210, 95);
            this.TeamsListBox.TabIndex = 0;
            this.TeamsListBox.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.TeamsListBox_Format);
            // 
            // TeamNameLabel
            // 
            this.TeamNameLabel.AutoSize = true;
            this.TeamNameLabel.Location = new System.Drawing.Point(15, 124);
            this.TeamNameLabel.Name = "TeamNameLabel";
            this.TeamNameLabel.Size = new System.Drawing.Size(65, 13);
            this.TeamNameLabel.TabIndex = 5;
            this.TeamNameLabel.Text = "Team Name";
            // 
            // TeamNameTextBox
            // 
            this.TeamNameTextBox.Location = new System.Drawing.Point(119, 121);
            this.TeamNameTextBox.MaxLength = 50;
            this.TeamNameTextBox.Name = "TeamNameTextBox";
            this.TeamNameTextBox.Size = new System.Drawing.Size(210, 20);
            this.TeamNameTextBox.TabIndex = 1;
            // 
            // CreateTeamButton
            // 
            this.CreateTeamButton.Location = new System.Drawing.Point(119, 147);
            this.CreateTeamButton.Name = "CreateTeamButton";
            this.CreateTeamButton.Size = new System.Drawing.Size(75, 23);
            this.CreateTeamButton.TabIndex = 2;
            this.CreateTeamButton.Text = "Create";
            this.CreateTeamButton.UseVisualStyleBackColor = true;
            this.CreateTeamButton.Click += new System.EventHandler(this.CreateTeamButton_Click);
            // 
            // RenameTeamButton
            // 
            this.RenameTeamButton.Location = new System.Drawing.Point(200, 147);
            this.RenameTeamButton.Name = "RenameTeamButton";
            this.RenameTeamButton.Size = new System.Drawing.Size(75, 23);
            this.RenameTeamButton.TabIndex = 3;
            this.RenameTeamButton.Text = "Rename";
            this.RenameTeamButton.UseVisualStyleBackColor = true;
            this.RenameTeamButton.Click += new System.EventHandler(this.RenameTeamButton_Click);
            // 
            // OrphanTeamsGroupBox
            // 
            this.OrphanTeamsGroupBox.AutoSize = true;
            this.OrphanTeamsGroupBox.Controls.Add(this.AdoptTeamButton);
            this.OrphanTeamsGroupBox.Controls.Add(this.OrphanTeamsListBox);
            this.OrphanTeamsGroupBox.Controls.Add(this.OrphanTeamsLabel);
            this.OrphanTeamsGroupBox.Location = new System.Drawing.Point(0, 194);
            this.OrphanTeamsGroupBox.Name = "OrphanTeamsGroupBox";
            this.OrphanTeamsGroupBox.Size = new System.Drawing.Size(335, 160);
            this.OrphanTeamsGroupBox.TabIndex = 1;
            this.OrphanTeamsGroupBox.TabStop = false;
            this.OrphanTeamsGroupBox.Text = "Orphan Teams";
            // 
            // OrphanTeamsLabel
            // 
            this.OrphanTeamsLabel.AutoSize = true;
            this.OrphanTeamsLabel.Location = new System.Drawing.Point(15, 23);
            this.OrphanTeamsLabel.Name = "OrphanTeamsLabel";
            this.OrphanTeamsLabel.Size = new System.Drawing.Size(76, 13);
            this.OrphanTeamsLabel.TabIndex = 2;
            this.OrphanTeamsLabel.Text = "Orphan Teams";
            // 
            // OrphanTeamsListBox
            // 
            this.OrphanTeamsListBox.FormattingEnabled = true;
            this.OrphanTeamsListBox.Location = new System.Drawing.Point(119, 20);
            this.OrphanTeamsListBox.Name = "OrphanTeamsListBox";
            this.OrphanTeamsListBox.Size = new System.Drawing.Size(210, 95);
            this.OrphanTeamsListBox.TabIndex = 0;
            // 
            // AdoptTeamButton
            // 
            this.AdoptTeamButton.Location = new System.Drawing.Point(119, 121);
            this.AdoptTeamButton.Name = "AdoptTeamButton";
            this.AdoptTeamButton.Size = new System.Drawing.Size(75, 23);
            this.AdoptTeamButton.TabIndex = 1;
            this.AdoptTeamButton.Text = "Adopt";
            this.AdoptTeamButton.UseVisualStyleBackColor = true;
            this.AdoptTeamButton.Click += new System.EventHandler(this.AdoptTeamButton_Click);
            // 
            // TeamManagementOptionsPageControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.OrphanTeamsGroupBox);
            this.Controls.Add(this.TeamsGroupBox);
            this.Name = "TeamManagementOptionsPageControl";
            this.Size = new System.Drawing.Size(339, 360);
            this.TeamsGroupBox.ResumeLayout(false);
            this.TeamsGroupBox.PerformLayout();
            this.OrphanTeamsGroupBox.ResumeLayout(false);
            this.OrphanTeamsGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox TeamsGroupBox;
        private System.Windows.Forms.Label TeamsLabel;
        private System.Windows.Forms.ListBox TeamsListBox;
        private System.Windows.Forms.Label TeamNameLabel;
        /// <summary>
        /// MaxLength of 50 limits what the user can type, for both new and renamed team names.
        /// </summary>
        private System.Windows.Forms.TextBox TeamNameTextBox;
        private System.Windows.Forms.Button CreateTeamButton;
        private System.Windows.Forms.Button RenameTeamButton;
        private System.Windows.Forms.GroupBox OrphanTeamsGroupBox;
        private System.Windows.Forms.Label OrphanTeamsLabel;
        private System.Windows.Forms.ListBox OrphanTeamsListBox;
        private System.Windows.Forms.Button AdoptTeamButton;
        #endregion
    }
}

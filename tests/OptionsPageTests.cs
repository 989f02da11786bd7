/*
 * Drives the Team Management, Jenkins Configuration and General options pages through their
 * WinForms controls. It then checks both what the controls show and the rows in the shared
 * database. WithPage opens a page inside a form, hands its control tree to the test, and finally
 * closes the page with OK or Cancel. TypeInto, Click, Choose and Shown find controls by name and
 * run their control access through host.OnUi, on the host's UI thread. Small query helpers map
 * team names to owner, member, server and job rows. The last test checks the team list's change
 * notifications directly, without a page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using blazeDBInterface;
using DRAVEVIO.MainApp;
using Microsoft.VisualStudio.Shell;
using Xunit;

namespace Blaze.Tests
{
    /// <summary>
    /// The Blaze options pages, opened from the host and used through their own controls the way a
    /// user does, against the SQL Server stand-in (and the Jenkins stand-in for a server's jobs).
    /// Team names are unique, since the other tests share the database.
    /// </summary>
    [Collection("Host")]
    public class OptionsPageTests
    {
        private readonly HostFixture host;

        public OptionsPageTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void TeamManagementCreatesATeamTheUserOwns()
        {
            // NewTeamName adds eight hex digits of a new GUID, so this name cannot match one left
            // in the database by an earlier run or another test.
            string team = NewTeamName("Created");

            WithPage("Team Management", false, page =>
            {
                TypeInto(page, "TeamNameTextBox", team);
                Click(page, "CreateTeamButton");

                // Owned teams are told apart from other teams in the list by the " (owner)" suffix
                // on the shown text.
                Assert.Contains(team + " (owner)", Shown(page, "TeamsListBox"));
            });

            // This checks that the button reached the database, not only the list, by comparing
            // the stored owner with the host user's identity id.
            Assert.Equal(UserId, host.Database.Scalar("SELECT OwnerID FROM dbo.Team WHERE TeamName = @p0", team));
        }

        [Fact]
        public void TeamManagementRenamesATeamTheUserOwns()
        {
            string team = NewTeamName("Old name");
            string renamed = NewTeamName("New name");
            // The team is created through the view model on the UI thread before the page opens,
            // so it is already listed when the page loads.
            host.OnUi(() => Assert.True(host.ViewModel.AddTeam(team)));

            WithPage("Team Management", false, page =>
            {
                Choose(page, "TeamsListBox", team + " (owner)");
                TypeInto(page, "TeamNameTextBox", renamed);
                Click(page, "RenameTeamButton");

                Assert.Contains(renamed + " (owner)", Shown(page, "TeamsListBox"));
            });

            // A null scalar means no row keeps the old name, so the team was renamed rather than
            // copied under a second name.
            Assert.Null(host.Database.Scalar("SELECT Id FROM dbo.Team WHERE TeamName = @p0", team));
            Assert.Equal(UserId, host.Database.Scalar("SELECT OwnerID FROM dbo.Team WHERE TeamName = @p0", renamed));
        }

        [Fact]
        public void TeamManagementAdoptsAnOrphanTeam()
        {
            string team = NewTeamName("Orphan");
            // AddTeam followed by AbandonTeam leaves a team without an owner. Because && stops at
            // the first false, the assertion fails if either step fails.
            host.OnUi(() => Assert.True(host.ViewModel.AddTeam(team) && host.ViewModel.AbandonTeam(team)));

            WithPage("Team Management", false, page =>
            {
                Choose(page, "OrphanTeamsListBox", team);
                Click(page, "AdoptTeamButton");

                // Adopting must move the team out of the orphan list and into the owned list, with
                // the owner suffix.
                Assert.DoesNotContain(team, Shown(page, "OrphanTeamsListBox"));
                Assert.Contains(team + " (owner)", Shown(page, "TeamsListBox"));
            });

            Assert.Equal(UserId, host.Database.Scalar("SELECT OwnerID FROM dbo.Team WHERE TeamName = @p0", team));
        }

        [Fact]
        public void JenkinsConfigurationAddsAndDeletesAServerOfAnOwnedTeam()
        {
            string team = NewTeamName("Servers");
            const string server = "http://jenkins.example.org/";
            host.OnUi(() => Assert.True(host.ViewModel.AddTeam(team)));

            WithPage("Jenkins Configuration", false, page =>
            {
                // The team must be chosen first, because the server buttons act for the team
                // picked in the combo box.
                Choose(page, "TeamComboBox", team);
                TypeInto(page, "ServerUrlTextBox", server);
                Click(page, "AddServerButton");

                Assert.Equal(new[] { server }, Shown(page, "ServersListBox"));
                // The list and the JenkinsServerForTeam rows must both hold exactly this one URL.
                Assert.Equal(new object[] { server }, ServerRows(team));

                Choose(page, "ServersListBox", server);
                Click(page, "DeleteServerButton");

                Assert.Empty(Shown(page, "ServersListBox"));
                Assert.Empty(ServerRows(team));
            });
        }

        [Fact]
        public void JenkinsConfigurationListsAServersJobsAndSubscribesAndUnsubscribesOne()
        {
            string team = NewTeamName("Jobs");
            string dataFile = Path.Combine(TestFolders.NewFolder(), "jenkins.xml");
            // Blaze has one build and Nightly has none, so the jobs list has to show a job whether
            // or not it has builds.
            File.WriteAllText(dataFile,
                "<jenkins><job name=\"Blaze\"><build number=\"1\" time=\"2026-05-01T12:00:05Z\" result=\"SUCCESS\" /></job>"
                + "<job name=\"Nightly\" /></jenkins>");
            using (var jenkins = new JenkinsStandIn.Server(0, dataFile))
            {
                jenkins.Start();
                // The server is stored for the team before the page opens, so it can be chosen in
                // ServersListBox.
                host.OnUi(() => Assert.True(host.ViewModel.AddTeam(team) && host.ViewModel.AddJenkinsServerForTeam(jenkins.BaseUrl, team)));

                WithPage("Jenkins Configuration", false, page =>
                {
                    Choose(page, "TeamComboBox", team);
                    Choose(page, "ServersListBox", jenkins.BaseUrl);
                    Click(page, "ShowJobsButton");

                    Assert.Equal(new[] { "Blaze", "Nightly" }, Shown(page, "JobsListBox"));

                    Choose(page, "JobsListBox", "Blaze");
                    Click(page, "SubscribeJobButton");

                    // A subscribed job is shown and stored by its full job URL, not by its bare
                    // name.
                    Assert.Equal(new[] { jenkins.JobUrl("Blaze") }, Shown(page, "SubscribedJobsListBox"));
                    Assert.Equal(new object[] { jenkins.JobUrl("Blaze") }, JobRows(team));

                    Choose(page, "SubscribedJobsListBox", jenkins.JobUrl("Blaze"));
                    Click(page, "UnsubscribeJobButton");

                    Assert.Empty(Shown(page, "SubscribedJobsListBox"));
                    Assert.Empty(JobRows(team));
                });
            }
        }

        [Fact]
        public void GeneralPageJoinsAndLeavesTeams()
        {
            string first = NewTeamName("Joined");
            string second = NewTeamName("Left");
            host.OnUi(() => Assert.True(host.ViewModel.AddTeam(first) && host.ViewModel.AddTeam(second)));

            WithPage("General", false, page =>
            {
                Choose(page, "AvailableTeamsListBox", first);
                Click(page, "JoinTeamButton");
                Choose(page, "AvailableTeamsListBox", second);
                Click(page, "JoinTeamButton");

                Assert.Contains(first, Shown(page, "JoinedTeamsListBox"));
                Assert.Contains(second, Shown(page, "JoinedTeamsListBox"));
                // IsMember reads dbo.TeamMember for the host user, so membership is checked in the
                // database and not only in the lists.
                Assert.True(IsMember(first));
                Assert.True(IsMember(second));

                Choose(page, "JoinedTeamsListBox", second);
                Click(page, "LeaveTeamButton");

                Assert.Contains(second, Shown(page, "AvailableTeamsListBox"));
                Assert.False(IsMember(second));
                // Leaving a team the user owns abandons it as well.
                Assert.Equal(4, host.Database.Scalar("SELECT OwnerID FROM dbo.Team WHERE TeamName = @p0", second));

                // The team shown first among the joined ones can be left too.
                string top = Shown(page, "JoinedTeamsListBox")[0];
                // The top entry can be a team left joined by an earlier test, so the name is read
                // from the list rather than assumed.
                Choose(page, "JoinedTeamsListBox", top);
                Click(page, "LeaveTeamButton");

                Assert.Contains(top, Shown(page, "AvailableTeamsListBox"));
                Assert.False(IsMember(top));
            });
        }

        [Fact]
        public void GeneralPageApplyStoresTheNicknameContestAndTeamAndHandsThemToTheModel()
        {
            string team = NewTeamName("Displayed");
            string nickname = NewTeamName("Nick");
            // The current contest and team are saved so that the finally block can restore what
            // the other tests in the collection rely on.
            var contest = host.ViewModel.SelectedContest;
            string selectedTeam = host.ViewModel.SelectedTeam;
            // The team is created and joined first, so DisplayedTeamComboBox offers it.
            host.OnUi(() => Assert.True(host.ViewModel.AddTeam(team) && host.ViewModel.JoinTeam(team)));
            try
            {
                // With apply set to true the page is closed with OK. The assertions that follow
                // run only after CloseOptionsPage has applied the values.
                WithPage("General", true, page =>
                {
                    Choose(page, "DisplayedContestComboBox", "Pilot 2025");
                    Choose(page, "DisplayedTeamComboBox", team);
                    TypeInto(page, "NicknameTextBox", nickname);
                });

                // The nickname must be stored on the host user's UserIdentity row.
                Assert.Equal(nickname, host.Database.Scalar("SELECT nickname FROM dbo.UserIdentity WHERE Id = @p0", UserId));
                Assert.Equal("Pilot 2025", host.ViewModel.SelectedContest.Contest);
                Assert.Equal(team, host.ViewModel.SelectedTeam);
            }
            finally
            {
                host.OnUi(() =>
                {
                    host.ViewModel.SelectedContest = contest;
                    host.ViewModel.SelectedTeam = selectedTeam;
                });
            }
        }

        [Fact]
        public void TheTeamListReportsChangesOfATeamPutInPlaceOfAnother()
        {
            var teams = new ObservableMemberCollection<TeamMembership> { new TeamMembership { TeamName = "Old" } };
            TeamMembership replaced = teams[0];
            teams[0] = new TeamMembership { TeamName = "New" };
            // The handler is attached only after the replacement, so the count ignores the replace
            // itself and counts only what follows.
            int resets = 0;
            teams.CollectionChanged += (sender, e) => resets++;

            // Changing a member of the item now in the list makes the collection report one
            // change.
            teams[0].IsMember = true;
            Assert.Equal(1, resets);
            // The replaced item is no longer watched, so changing it leaves the count at one.
            replaced.IsMember = true;
            Assert.Equal(1, resets);
        }

        /// <summary>
        /// The host user's identity id.
        /// </summary>
        private int UserId
        {
            // Scalar returns an object, and the cast unboxes it. The id is found by the view
            // model's uuid.
            get { return (int)host.Database.Scalar("SELECT Id FROM dbo.UserIdentity WHERE uuid = @p0", host.ViewModel.Uuid); }
        }

        private static string NewTeamName(string prefix)
        {
            // The "N" format gives 32 hex digits without hyphens, and eight of them make names
            // such as "Created 1a2b3c4d".
            return prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private bool IsMember(string team)
        {
            // Any matching TeamMember row counts as membership, however many there are.
            return host.Database.Rows("SELECT m.Id FROM dbo.TeamMember m JOIN dbo.Team t ON t.Id = m.TeamID WHERE t.TeamName = @p0 AND m.UIID = @p1", team, UserId).Count > 0;
        }

        private List<object> ServerRows(string team)
        {
            // The first column of each row is kept as an object, so the tests compare it with an
            // object array.
            return host.Database.Rows("SELECT s.Url FROM dbo.JenkinsServerForTeam s JOIN dbo.Team t ON t.Id = s.TeamId WHERE t.TeamName = @p0", team).Select(r => r[0]).ToList();
        }

        private List<object> JobRows(string team)
        {
            return host.Database.Rows("SELECT j.Url FROM dbo.JenkinsJobForTeam j JOIN dbo.Team t ON t.Id = j.TeamId WHERE t.TeamName = @p0", team).Select(r => r[0]).ToList();
        }

        /// <summary>
        /// Opens the options page in a window as the options dialog does, lets the user act on it,
        /// and closes the dialog with OK (apply) or Cancel.
        /// </summary>
        private void WithPage(string pageName, bool apply, Action<Control> use)
        {
            // The page comes from the host, but its window is a control, so it is created on the
            // UI thread.
            DialogPage page = host.Host.GetOptionsPage(pageName);
            Control window = null;
            Form dialog = host.OnUi(() =>
            {
                // The window is captured from the lambda so that the use callback below can reach
                // it.
                window = host.Host.GetOptionsPageWindow(page);
                var options = new Form { Text = "Options - Microsoft Visual Studio", Width = 480, Height = 540 };
                window.Dock = DockStyle.Fill;
                options.Controls.Add(window);
                options.Show();
                return options;
            });
            try
            {
                // The callback runs on the test thread, and its helpers send each control access
                // to the UI thread.
                use(window);
            }
            finally
            {
                host.OnUi(() =>
                {
                    host.Host.CloseOptionsPage(page, apply);
                    // Removing the page's window first means that closing the shown dialog does
                    // not dispose the window along with it.
                    dialog.Controls.Clear();
                    dialog.Close();
                });
            }
        }

        private static T Find<T>(Control page, string name) where T : Control
        {
            // Find searches nested containers. Single throws when no control or more than one
            // control has the name, so a renamed or duplicated control fails here.
            return (T)page.Controls.Find(name, true).Single();
        }

        private void TypeInto(Control page, string textBox, string text)
        {
            // Setting Text raises TextChanged, as typing would.
            host.OnUi(() => { Find<TextBox>(page, textBox).Text = text; });
        }

        private void Click(Control page, string button)
        {
            host.OnUi(() => Find<Button>(page, button).PerformClick());
        }

        /// <summary>
        /// The items of a list box or combo box, as shown.
        /// </summary>
        private List<string> Shown(Control page, string list)
        {
            return host.OnUi(() =>
            {
                var control = Find<ListControl>(page, list);
                // GetItemText gives the text the user sees, including DisplayMember or formatting,
                // rather than the bound object.
                return Items(control).Cast<object>().Select(control.GetItemText).ToList();
            });
        }

        /// <summary>
        /// Selects the item shown with the given text, as the user picks it.
        /// </summary>
        private void Choose(Control page, string list, string shown)
        {
            host.OnUi(() =>
            {
                var control = Find<ListControl>(page, list);
                // When several items show the same text, the first one is chosen. IndexOf gives -1
                // when none does, which the assertion reports.
                int index = Items(control).Cast<object>().Select(control.GetItemText).ToList().IndexOf(shown);
                Assert.True(index >= 0, shown + " is not shown in " + list);
                // Setting SelectedIndex from code raises SelectedIndexChanged, but WinForms does
                // not raise SelectionChangeCommitted for it.
                control.SelectedIndex = index;
                if (control is ComboBox)
                {
                    // A pick by the user also commits the selection.
                    typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(control, new object[] { EventArgs.Empty });
                }
            });
        }

        private static IList Items(ListControl control)
        {
            // ListControl has no Items member, so the list comes from the ComboBox or ListBox
            // type. Any other list control is cast as a ListBox.
            return control is ComboBox ? (IList)((ComboBox)control).Items : ((ListBox)control).Items;
        }
    }
}

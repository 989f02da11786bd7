using System;
using System.IO;
using System.Linq;
using Blaze.DependencyInjection;
using Blaze.State;
using DRAVEVIO.MainApp;
using DRAVEVIO.MainApp.Options;
using DRAVEVIO.MainApp.View;
using Xunit;

namespace Blaze.Tests
{
    [Collection("Host")]
    public class PackageTests
    {
        private readonly HostFixture host;

        public PackageTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void PackageStartsInTheHostWithItsServicesDataSourcesAndContestsFromTheDatabase()
        {
            // The locator returns the same instance the host loaded, not a new one.
            Assert.Same(host.Package, ServiceLocator.Resolve<MainAppPackage>());
            Assert.NotNull(ServiceLocator.Resolve<ViewManager>());
            Assert.NotNull(ServiceLocator.Resolve<DataSourceControl>());
            var options = Assert.IsType<BlazeOptionsPage>(ServiceLocator.Resolve<IOptions>());
            Assert.Same(host.ViewModel, options.Model);
            // Sorted by type name, so the order of registration does not matter.
            Assert.Equal(new[] { "CollectorDataRetrievalControl", "JenkinsTeamDataRetrievalControl", "WorkItemDataRetrievalControl" },
                DataSourceControl.GetDataServices().Select(s => s.GetType().Name).OrderBy(n => n));
            Assert.NotNull(host.Host.FindMenuCommand(new Guid("c3334371-fc73-4a29-95c7-1df3a6f9f1a3"), 0x101));

            // Initialized reached the General page, with the contests the database holds.
            var general = (BlazeOptionsPageControl)host.OnUi(() => host.Host.GetOptionsPageWindow(host.Host.GetOptionsPage("General")));
            // The General page's control has received the model.
            Assert.True(general.IsModelInitialized);
            var contests = host.Database.Rows("SELECT Contest FROM dbo.ContestList").Select(r => (string)r[0]);
            // Compared after sorting, since the order of the rows and of the model's list may
            // differ.
            Assert.Equal(contests.OrderBy(c => c), host.ViewModel.Contests.Select(c => c.Contest).OrderBy(c => c));
            Assert.NotNull(host.ViewModel.SelectedContest);
            // The user's uuid has a row in dbo.UserIdentity after start-up.
            Assert.Equal(host.ViewModel.Uuid, host.Database.Scalar("SELECT uuid FROM dbo.UserIdentity WHERE uuid = @p0", host.ViewModel.Uuid));

            // Last, the tool window: its WPF content cannot be created here.
            Assert.IsType<FileNotFoundException>(host.InitializeStopped.GetBaseException());
        }
    }
}

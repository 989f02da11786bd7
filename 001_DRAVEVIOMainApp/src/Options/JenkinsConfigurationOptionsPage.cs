using System.Runtime.InteropServices;
using DRAVEVIO.MainApp.ViewModel;
using Microsoft.VisualStudio.Shell;

namespace DRAVEVIO.MainApp.Options
{
    /// <summary>
    /// Options page to configure the Jenkins servers and jobs of the teams the user owns.
    /// </summary>
    [Guid("9E2A6C41-5B7D-4F38-A1C9-6D0E8F2B7A35")]
    public class JenkinsConfigurationOptionsPage : DialogPage
    {
        public BlazeViewModel Model { get; set; }

        public void Model_TeamMembershipsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }
    }
}

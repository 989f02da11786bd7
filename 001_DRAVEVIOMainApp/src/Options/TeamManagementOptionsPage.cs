using System.Runtime.InteropServices;
using DRAVEVIO.MainApp.ViewModel;
using Microsoft.VisualStudio.Shell;

namespace DRAVEVIO.MainApp.Options
{
    /// <summary>
    /// Options page to manage the user's teams.
    /// </summary>
    [Guid("4C3F1B2E-8D6A-4E5B-9C1F-2A7D3E8B6F01")]
    public class TeamManagementOptionsPage : DialogPage
    {
        public BlazeViewModel Model { get; set; }

        public void Model_TeamMembershipsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }
    }
}

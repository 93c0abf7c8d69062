using Nornenia.API;
using workplace.server;
using Xunit;

namespace ServerModules.Tests
{
    /// <summary>Workplace server: tabs of a user.</summary>
    public class WorkplaceManagerTests
    {
        [Fact]
        public void RootUserGetsEveryTabWithoutAskingTheGroupModule()
        {
            NorneniaUser root = new NorneniaUser(1, "root", "root", "root@example.org");
            root.IsRootUser = true;

            // The group module is not started here, so any module lookup would fail.
            AvailableTabs tabs = Manager.instance().tabs4user(root);

            Assert.True(tabs.Import && tabs.Tasks && tabs.Desk && tabs.Search && tabs.Result && tabs.Admin && tabs.Reports && tabs.WfStatistics);
        }
    }
}

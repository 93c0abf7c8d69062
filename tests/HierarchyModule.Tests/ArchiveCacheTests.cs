using System.Threading;
using Xunit;

namespace HierarchyModule.Tests
{
    /// <summary>The archive load that the hierarchy module starts on initialization.</summary>
    public class ArchiveCacheTests
    {
        [Fact]
        public void AFailedArchiveLoadLeavesTheCacheFailedAndThrowsNothingIntoTheContext()
        {
            // Called as the module's initialization calls it. This test project configures no
            // archive, so the load fails.
            ArchiveCache.Initialize();
            Assert.True(SpinWait.SpinUntil(() => ArchiveCache.Status != ArchiveCache.ArchiveCacheStatus.InProgress, 30000));
            Assert.Equal(ArchiveCache.ArchiveCacheStatus.Failed, ArchiveCache.Status);
        }
    }
}

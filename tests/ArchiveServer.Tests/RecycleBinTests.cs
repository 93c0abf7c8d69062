/*
 * Checks the recycle bin views after a logical delete. The document appears in the deleting user's
 * own list under that user's id and in the all-users list seen by another user, but not in the
 * other user's own list. It leaves the all-users list once it is restored.
 */
using System.Linq;
using Nornenia.Archive;
using Xunit;

// ArchiveFixture loads the archive configuration once, without a lock; classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArchiveServer.Tests
{
    public class RecycleBinTests
    {
        [Fact]
        public void LogicallyDeletedDocumentIsInTheDeletersBinUntilRestored()
        {
            INorneniaArchive owner = ArchiveFixture.Connect(9101, "arcstub.owner");
            INorneniaArchive other = ArchiveFixture.Connect(9102, "arcstub.other");
            EID eid = ArchiveFixture.StoreText(owner, "Old letter", "text");

            owner.DeleteLogical(eid);
            // Entries are filtered by TextEid because the bin may also hold documents from other
            // tests or runs.
            var mine = owner.ListRecycleBinSelf(1).Where(e => e.TextEid == eid.TextEid).ToList();
            Assert.Single(mine);
            // The entry records the deleting connection's user id, 9101, not the other user's.
            Assert.Equal(9101, mine[0].UserId);
            Assert.DoesNotContain(other.ListRecycleBinSelf(1), e => e.TextEid == eid.TextEid);
            Assert.Contains(other.ListRecycleBinAll(1), e => e.TextEid == eid.TextEid);

            owner.RestoreLogical(eid);
            Assert.DoesNotContain(owner.ListRecycleBinAll(1), e => e.TextEid == eid.TextEid);
        }
    }
}

/*
 * Tests how document and folder right lists derive their allowed actions from raw bits and the
 * Read flag, and how a principal's source is chosen from its GUID or name.
 */
using Nornenia.API;
using Nornenia.Security;
using Xunit;

namespace Nornenia.API.Tests
{
    public class RightsTests
    {
        [Fact]
        public void DocumentRightsNeedAViewBitAndRead()
        {
            // RightsAsInt 256 reads as View, while 128 does not.
            var rights = new DocumentRightList { RightsAsInt = 256 };
            Assert.True(rights.View);
            // Setting ModifyAllowed shows no effect until Read is also set, so the getter requires
            // Read.
            rights.ModifyAllowed = true;
            Assert.False(rights.ModifyAllowed);
            rights.Read = true;
            Assert.True(rights.ModifyAllowed);
            Assert.False(new DocumentRightList { RightsAsInt = 128 }.View);
        }

        [Fact]
        public void FolderRightsAreHiddenWithoutRead()
        {
            FolderItemRightList rights = FolderItemRightList.AllAllowed;
            Assert.True(rights.ShareAllowed);
            // Clearing Read hides other rights as well, here Share and Delete.
            rights.Read = false;
            Assert.False(rights.ShareAllowed);
            Assert.False(rights.DeleteAllowed);
        }

        [Fact]
        public void PrincipalSourceFromGuidOrNameSuffix()
        {
            // A non-empty GUID gives AD. Without one, the name's domain decides: nornenia.local
            // maps to inPoint and another domain to External.
            Assert.Equal(PrincipalSource.AD, PrincipalInfo.GetPrincipalSource(PrincipalType.User, "g", null));
            Assert.Equal(PrincipalSource.inPoint, PrincipalInfo.GetPrincipalSource(PrincipalType.User, "", "x@nornenia.local"));
            Assert.Equal(PrincipalSource.External, PrincipalInfo.GetPrincipalSource(PrincipalType.User, null, "x@other"));
        }
    }
}

using System.DirectoryServices.AccountManagement;
using System.Linq;
using workplace.server.usermodule.ADSynchronisation;
using Xunit;

namespace UserModule.Tests
{
    /// <summary>
    /// The user module's directory side of the AD sync (AdAccess, as AdSyncJob/AdSynchronizer use it) against slapd
    /// (stubs/AccountManagement/setup-slapd.sh: domain nornenia.test) through the AccountManagement stand-in.
    /// </summary>
    public class AdDirectoryTests
    {
        [Fact]
        public void TheSyncFindsTheConfiguredGroupAndItsNestedUsersInTheDirectory()
        {
            using (var ad = new AdAccess(new[] { "nornenia.test" }, @"NORNENIA\adsync1", "Pass1!"))
            {
                GroupPrincipal group = ad.FindGroupByName(@"nornenia\adsyncgroup");
                Assert.Equal("adsyncgroup@nornenia.test", AdAccess.GetUpn(group));
                // No SID translation off Windows: the down-level name comes from the UPN's domain part.
                Assert.Equal(@"nornenia\adsyncgroup", AdAccess.GetDownLevelLoginName(group));
                Assert.Equal(group.DistinguishedName, ad.FindGroupByGUID(group.Guid.Value).DistinguishedName);

                // Direct members hold the nested group (ImportGroups walk); recursive ones only users, each once.
                Assert.Equal(new[] { "adsubgroup" }, group.GetMembers().OfType<GroupPrincipal>().Select(g => g.SamAccountName));
                Assert.Equal(new[] { "adsync1", "adsync2" }, group.GetMembers(true).Select(p => p.SamAccountName).OrderBy(n => n));

                UserPrincipal user = ad.FindUserByName("adsync2@nornenia.test");
                Assert.Equal("adsync2@nornenia.test", ad.GetAttribute(user, "mail", ""));
                Assert.Equal("S-1-5-21-1-2-3-1002", user.Sid.Value);
                Assert.Equal("adsubgroup", user.GetGroups(group.Context).Single().SamAccountName);
                Assert.Null(ad.FindUserByName(@"nornenia\nobody"));
            }
        }
    }
}

/*
 * Checks that a setting is refused unless it names the scope its level needs, and how folder names
 * are cleaned and cut to length.
 */
using System;
using Nornenia.Unify.Common;
using Nornenia.Utils;
using Xunit;

namespace Framework.Tests
{
    // Setting rules of UnifyWcf (Setting_Set, CheckMySite).
    public class UnifySettingsRulesTests
    {
        /// <summary>
        /// An element setting needs an item URI, and a site setting needs a site id, so a hierarchy
        /// id of 5 on its own fails. A tenant setting passes with no scope at all. A refused
        /// setting must raise ArgumentException.
        /// </summary>
        [Theory]
        [InlineData(SettingsLevel.Element, 0, 0, null, false)]
        [InlineData(SettingsLevel.Element, 0, 0, "nornenia-item://hierarchy=5", true)]
        [InlineData(SettingsLevel.Site, 5, 0, null, false)]
        [InlineData(SettingsLevel.Site, 5, 7, null, true)]
        [InlineData(SettingsLevel.Tenant, 0, 0, null, true)]
        public void VerifySettingNeedsItsScope(SettingsLevel level, int hierarchyId, int siteId, string itemUri, bool valid)
        {
            var setting = new Setting { Name = "X", Level = level, HierarchyId = hierarchyId, SiteId = siteId, ItemUri = itemUri };
            Exception error = Record.Exception(() => Setting.VerifySetting(setting));
            Assert.Equal(valid, error == null);
            if (!valid)
                Assert.IsType<ArgumentException>(error);
        }

        [Fact]
        public void FolderNameDropsInvalidCharsAndIsCut()
        {
            Assert.Equal("Doe John (jdoe)", PathHelper.CreateValidFolderName(" Doe: John (jdoe). ", 250));
            // The asterisk is dropped before the cut to 3, so "ab*cdef" gives "abc" and not "ab".
            Assert.Equal("abc", PathHelper.CreateValidFolderName("ab*cdef", 3));
        }
    }
}

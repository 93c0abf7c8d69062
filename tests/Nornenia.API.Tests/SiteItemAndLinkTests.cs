/*
 * Tests how SiteItem derives its kind and scope, how ItemLink keeps and types its target, and how
 * two item URIs are compared as the same document.
 */
using Nornenia.API;
using Nornenia.Unify.Common;
using Xunit;

namespace Nornenia.API.Tests
{
    // Site kinds, link target kinds, same-document comparison.
    public class SiteItemAndLinkTests
    {
        /// <summary>
        /// Each row gives a hierarchy site type with the item type and scope the constructor
        /// derives; PersonalSite and Personal differ only in scope.
        /// </summary>
        [Theory]
        [InlineData(HierarchySiteType.PersonalSite, SiteItemType.Personal, SiteItemScope.MySite)]
        [InlineData(HierarchySiteType.Personal, SiteItemType.Personal, SiteItemScope.Upload)]
        [InlineData(HierarchySiteType.Archive, SiteItemType.Site, SiteItemScope.None)]
        public void SiteItemKindFollowsSiteTypeUnlessSet(HierarchySiteType siteType, SiteItemType type, SiteItemScope scope)
        {
            var site = new SiteItem("s", "nornenia-item://hierarchy=3", siteType, 3);
            Assert.Equal(type, site.ItemType);
            Assert.Equal(scope, site.Scope);
            // An explicitly set scope replaces the derived one.
            site.Scope = SiteItemScope.None;
            Assert.Equal(SiteItemScope.None, site.Scope);
        }

        [Fact]
        public void LinkTargetKeepsItsTextAndTellsDocumentFromFolder()
        {
            var folder = new ItemURI("nornenia-item://hierarchy=1@path=2$5");
            // A URI with a path but no eid makes a folder target.
            var link = new ItemLink { TargetItemUri = folder.ToString() };
            Assert.Equal(Nornenia.Unify.Common.Search.ItemType.Folder, link.Target.ItemType);
            // Compared with !=, the link target equals the folder URI it was built from.
            Assert.False(folder != link.Target);
            // Setting TargetEid turns the target into a document, while its string form stays the
            // original folder URI text.
            link.TargetEid = "0.3.1.000123";
            Assert.Equal(Nornenia.Unify.Common.Search.ItemType.Document, link.Target.ItemType);
            Assert.Equal(folder.ToString(), (string)link.Target);
        }

        [Fact]
        public void SameDocumentIgnoresFolderAndVersion()
        {
            // The short URL carries folder $5 and version 2, and the other URI carries folder $9
            // and no version. Both have the same eid, so they count as the same document.
            var a = "nornenia-item://hierarchy=1@path=2$5@eid=0.3.1.000123@version=2".CommonItemUriFromShortItemUrl();
            var b = new ItemURI("nornenia-item://hierarchy=1@path=2$9@eid=0.3.1.000123");
            Assert.True(a.IsSameDocInvariant(b));
            // A URI without an eid is not the same document.
            Assert.False(a.IsSameDocInvariant(new ItemURI("nornenia-item://hierarchy=1@path=2$9")));
            // An empty string converts to null.
            Assert.Null("".CommonItemUriFromShortItemUrl());
        }
    }
}

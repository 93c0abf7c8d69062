using System;
using System.Collections.Generic;
using System.Linq;
using Nornenia.API;
using Nornenia.Security;
using Nornenia.Unify.Common;
using workplace.AccessControlCommon;
using workplace.AccessControlModule;
using Xunit;
using DocumentRights = Nornenia.Security.DocumentRights;
using Module = workplace.AccessControlModule.AccessControlModule;

namespace AccessControlModule.Tests
{
    /// <summary>Rules of the ACL module that need no database.</summary>
    public class SecurityRulesTests
    {
        [Fact]
        public void ReadImpliesViewRightsAndModifyAnnotationOnlyWithModify()
        {
            var withModify = new AssignedRights();
            withModify.DocumentRights.Add(DocumentRights.Read);
            withModify.DocumentRights.Add(DocumentRights.Modify);
            var createOnly = new AssignedRights();
            createOnly.DocumentRights.Add(DocumentRights.Create);
            var rights = new List<AssignedRights> { withModify, createOnly };

            SecurityManager.AppendHiddenDocumentRights(ref rights);

            Assert.Contains(DocumentRights.ViewPdf, withModify.DocumentRights);
            Assert.Contains(DocumentRights.ModifyAnnotation, withModify.DocumentRights);
            Assert.DoesNotContain(DocumentRights.Share, withModify.DocumentRights);
            Assert.Single(createOnly.DocumentRights);
        }

        [Fact]
        public void DocumentSecurityFieldsAreReplacedAndAMissingAclIsInherited()
        {
            var desc = new List<NameValue> { new NameValue("AclId", 4), new NameValue("DocCreatorId", 2), new NameValue("Title", "x") };

            SecurityManager.SetDefaultDocDescSecuritySystemFields(desc, null, AclAssignmentType.Explicit, true);

            Assert.Equal(new[] { "Title", "AclId", "AclAssignmentType" }, desc.Select(n => n.Name).ToArray());
            Assert.Equal(Module.DefaultAclIdInheritedFromParent, Convert.ToInt32(desc[1].Value));
            Assert.Equal((int)AclAssignmentType.Explicit, Convert.ToInt32(desc[2].Value));
        }

        [Fact]
        public void OnlyOwnerSiteTypesCanBeOwnedAndUnknownHierarchiesFail()
        {
            var sites = new List<SiteItem> { new SiteItem { HierarchyId = 3, SiteType = HierarchySiteType.Repository } };
            HierarchySiteType type;

            Assert.False(new PermissionManagerDataAccess().IsUserOwnerOfSite(null, null, null, new ItemURI(3), sites, out type));
            Assert.Equal(HierarchySiteType.Repository, type);
            Assert.Throws<InvalidOperationException>(() => new PermissionManagerDataAccess().IsUserOwnerOfSite(null, null, null, new ItemURI(4), sites, out type));
        }

        [Fact]
        public void ARuleNeedsItsOwnerBeforeTheDatabaseIsUsed()
        {
            var module = new Module();

            Assert.Equal("formatId", Assert.Throws<ArgumentNullException>(() => module.RepositoryCreateSecurityRule(true, null, null, "r", "d", null, null)).ParamName);
            Assert.Equal("uri", Assert.Throws<ArgumentNullException>(() => module.RepositoryCreateSecurityRule(false, null, 1, "r", "d", null, null)).ParamName);
        }
    }
}

/*
 * Tests the loader's Utilities, which build table, component and object names from a tenant, an
 * area code and a name, and which read the area code back from a component id.
 */
using System;
using HierarchyCommon;
using Nornenia.Loader;
using Xunit;

namespace NorneniaCommonTests
{
    public class LoaderNamingTests
    {
        [Fact]
        public void TableNameIsUpperCasedComponentIdWithSuffix()
        {
            // Tenant 3, area P, name Data and suffix _Tab give schema TENANT_3 and table
            // P_DATA_TAB, all in upper case, while the component id keeps its case and has an
            // empty area part.
            Assert.Equal("TENANT_3.P_DATA_TAB", Utilities.BuildTableName(3, AreaCode.P, "Data", "_Tab"));
            Assert.Equal("Tenant_3._Data", Utilities.BuildComponentId(3, AreaCode.NotSet, "Data"));
        }

        [Fact]
        public void ObjectNameDependsOnTenantAndAreaCode()
        {
            Assert.Equal("Data_Doc", Utilities.BuildObjectName("Doc", AreaCode.NotSet, "Data"));
            Assert.Equal("Data", Utilities.BuildObjectName(null, AreaCode.NotSet, "Data"));
            // Passing 2 as the extra argument puts "2__" in front of the name.
            Assert.Equal("2__Data", Utilities.BuildObjectName(null, AreaCode.NotSet, "Data", 2));
        }

        [Fact]
        public void AreaCodeIsReadFromComponentIdOrRejected()
        {
            Assert.Equal(AreaCode.NotSet, Utilities.GetAreaCode(""));
            Assert.Equal(AreaCode.G, Utilities.GetAreaCode("X_G"));
            // A component id with a second underscore after the area part is rejected.
            Assert.Throws<ArgumentException>(() => Utilities.GetAreaCode("X_G_Y"));
        }
    }
}

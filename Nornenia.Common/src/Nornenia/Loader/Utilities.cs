namespace Nornenia.Loader
{
    using System;

    using HierarchyCommon;

    using Nornenia.API.Loader;

    /// <summary>
    /// Builds component, table, archive and object names from tenant, area code and site name;
    /// these strings must stay the same for names already stored to be found again.
    /// </summary>
    public class Utilities
    {
        #region Public Methods and Operators

        /// <summary>
        /// Gets the area code from the component ID.
        /// </summary>
        /// <param name="componentId">
        /// The component ID.
        /// </param>
        /// <returns>
        /// The area code.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Thrown if the component ID is invalid.
        /// </exception>
        public static AreaCode GetAreaCode(string componentId)
        {
            // Only the empty string means NotSet; null throws on Split.
            if (componentId == "")
            {
                return AreaCode.NotSet;
            }

            // The ID must split on '_' into exactly two parts with an AreaCode name second, as in
            // "X_L1"; any other shape throws.
            var log = componentId.Split('_');
            var errMessage = "Loader: Cannot create SiteComponent from invalid CompoenntId '" + componentId + "'";
            if (log.Length == 2)
            {
                AreaCode ac = AreaCode.NotSet;
                if (Enum.TryParse< AreaCode >(log[1], out ac))
                {
                    return ac;
                }

                throw new ArgumentException(errMessage);
            }

            throw new ArgumentException(errMessage);
        }

        public static SystemSiteName GetSystemSiteName(SystemComponentId systemComponentId)
        {
            switch (systemComponentId)
            {
                case SystemComponentId.HierarchyArchive:
                    return SystemSiteName.ArchiveSite;
                case SystemComponentId.HierarchyData:
                    return SystemSiteName.Data;
                case SystemComponentId.HierarchyPropagation:
                    return SystemSiteName.Propagation;
                case SystemComponentId.HierarchySecurity:
                    return SystemSiteName.Security;
                default:
                    throw new ApplicationException("Unknown ComponentName : " + systemComponentId);
            }
        }

        public static SystemArchiveUnitName GetSystemArchiveUnitName(SystemComponentId systemComponentId)
        {
            switch (systemComponentId)
            {
                case SystemComponentId.HierarchyArchive:
                    return SystemArchiveUnitName.ArchiveSite;
                case SystemComponentId.HierarchyData:
                    return SystemArchiveUnitName.Data;
                case SystemComponentId.HierarchyPropagation:
                    return SystemArchiveUnitName.Propagation;
                case SystemComponentId.HierarchySecurity:
                    return SystemArchiveUnitName.Security;
                default:
                    throw new ApplicationException("Unknown ComponentName : " + systemComponentId);
            }
        }

        /// <summary>
        /// Tenant 3 with L2 gives "Tenant_3.L2_"; with NotSet it gives "Tenant_3._".
        /// </summary>
        public static string ComponentIdPrefix(int tenantId, AreaCode areaCode)
        {
            var areaCodeStr = areaCode == AreaCode.NotSet ? string.Empty : areaCode.ToString();
            return string.Format("Tenant_{0}.{1}_", tenantId, areaCodeStr);
        }

        public static string BuildComponentId(int tenantId, AreaCode areaCode, string siteName)
        {
            return ComponentIdPrefix(tenantId, areaCode) + siteName;
        }

        /// <summary>
        /// Builds the upper-case table name from the component ID and a suffix.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="areaCode">Area code, or NotSet.</param>
        /// <param name="siteName">The site name.</param>
        /// <param name="suffix">The table-name suffix.</param>
        /// <returns>The table name in upper case.</returns>
        public static string BuildTableName(int tenantId, AreaCode areaCode, string siteName, string suffix)
        {
            // Tenant 3, L2, site "Data", suffix "_Tab" gives "TENANT_3.L2_DATA_TAB".
            return (BuildComponentId(tenantId, areaCode, siteName) + suffix).ToUpper();
        }
        

        /// <summary>
        /// Creates the AU name, to use in HSM etc
        /// </summary>
        /// <param name="tenantId">
        /// The tenant ID.
        /// </param>
        /// <param name="areaCode">
        /// Area code, or NotSet.
        /// </param>
        /// <param name="siteName">
        /// The site name.
        /// </param>
        /// <returns>
        /// The component ID in upper case.
        /// </returns>
        public static string BuildAUName(int tenantId, AreaCode areaCode, string siteName)
        {
            return BuildComponentId(tenantId, areaCode, siteName).ToUpper();
        }

        /// <summary>
        /// Create Archive-name.
        /// </summary>
        /// <param name="tenantId">
        /// The tenant ID.
        /// </param>
        /// <returns>
        /// The archive name in upper case.
        /// </returns>
        public static string BuildArchiveName(int tenantId)
        {
            // Tenant 5 gives "HIERARCHY_DATA_TENANT5_", keeping the trailing underscore.
            return string.Format("HIERARCHY_DATA_TENANT{0}_", tenantId).ToUpper();
        }

        /// <summary>
        /// Builds the hierarchy-name. (It is different when an area code is set.)
        /// </summary>
        /// <param name="origObjectName">
        /// Original object-name in the parameter-file.
        /// </param>
        /// <param name="areaCode">
        /// Area code, or NotSet.
        /// </param>
        /// <param name="siteName">
        /// The site name.
        /// </param>
        /// <returns>
        /// The hierarchy name.
        /// </returns>
        public static string BuildHierarchyName(string origObjectName, AreaCode areaCode, string siteName)
        {
            if (areaCode == AreaCode.NotSet)
            {
                // Site "Data" with object "Doc" gives "Hierarchy_Data_Doc" without an area code
                // and "Tenant_L1_Data_Doc" with L1.
                return string.Format("Hierarchy_{0}_{1}", siteName, origObjectName);
            }
            else
            {
                return string.Format("Tenant_{0}_{1}_{2}", areaCode, siteName, origObjectName);
            }
        }

        public static string BuildTenantAdminGroupDescr(int tenantId)
        {
            return string.Format("Adminstratorer af tenant-{0}", tenantId);
        }

        /// <summary>
        /// Builds the object-name. (It is different for tenants.)
        /// </summary>
        /// <param name="origObjectName">
        /// Original object-name in the parameter-file, if the origObjectName is not set: building name with area-code in it.
        /// </param>
        /// <param name="areaCode">
        /// Area code, or NotSet.
        /// </param>
        /// <param name="siteName">
        /// The site name.
        /// </param>
        /// <param name="tenantId">
        /// TenantId, for tenants.
        /// </param>
        /// <returns>
        /// The object name.
        /// </returns>
        public static string BuildObjectName(string origObjectName, AreaCode areaCode, string siteName, int tenantId = 0)
        {
            var areaCodeStr = areaCode == AreaCode.NotSet ? string.Empty : areaCode.ToString();

            // Tenant 0 is the default and means the non-tenant forms; a null object name then
            // still leaves a trailing "_" when an area code is set.
            if (tenantId == 0)
            {
                if (areaCode == AreaCode.NotSet)
                {
                    if (string.IsNullOrEmpty(origObjectName))
                    {
                        return string.Format("{0}", siteName);
                    }
                    else
                    {
                        return string.Format("{0}_{1}", siteName, origObjectName);
                    }
                }
                else
                {
                    return string.Format("{0}_{1}_{2}", areaCodeStr, siteName, origObjectName);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(origObjectName))
                {
                    // Tenant 2, NotSet, site "Data" gives "2__Data"; the empty area code leaves a
                    // double underscore.
                    return string.Format("{0}_{1}_{2}", tenantId, areaCodeStr, siteName);
                }
                return string.Format("{0}_{1}_{2}_{3}", tenantId, areaCodeStr, siteName, origObjectName);
            }
        }

        #endregion
    }
}

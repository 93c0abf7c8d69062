/*
 * Holds the tenant, area code and site name that decide how new component ids and object names are
 * built. IsDefaultTenantAndSites is set in the constructor, recomputed by SetGSR and can be
 * overridden through its setter. While the flag is true, the GetNew methods return system names
 * derived from CurrentDefaultComponentId. Otherwise they build names from the tenant id, area code
 * and site name through Utilities. When the area code is NotSet, the site name comes from the
 * system site or archive unit name instead of SiteName; static helpers classify component id
 * strings.
 */
using System;
using System.Text.RegularExpressions;
using Nornenia.API.Loader;
using Nornenia.Loader;

namespace HierarchyCommon
{
    public class SiteInfo
    {
        public SiteInfo(int tenantId, AreaCode areaCode, string siteName, SystemComponentId currentDefaultComponentId )
        {
            CurrentDefaultComponentId = currentDefaultComponentId;
            TenantId = tenantId;
            AreaCode = areaCode;
            SiteName = siteName;

            // Only the default tenant outside area G counts here; for example, area G with the
            // default tenant gives false.
            IsDefaultTenantAndSites = (areaCode != AreaCode.G) && (tenantId == workplace.AccessControlCommon.Tenant.DefaultTenantId);
        }

        public bool IsDefaultTenantAndSites { get; private set; }

        public virtual void SetIsDefaultTenantAndSites(bool isDefaultTenantAndSites)
        {
            IsDefaultTenantAndSites = isDefaultTenantAndSites;
        }

        public SystemComponentId CurrentDefaultComponentId { get; private set; }

        public virtual void SetCurrentDefaultComponentId(SystemComponentId currentDefaultComponentId)
        {
            CurrentDefaultComponentId = currentDefaultComponentId;
        }


        public int TenantId { get; private set; }

        public virtual void SetTenantId(int tenantId)
        {
            TenantId = tenantId;
        }
    
        // Group Site Record -- GSR
        public AreaCode AreaCode { get; private set; }

        public virtual void SetGSR(AreaCode areaCode, string siteName, string hierarchyName)
        {
            AreaCode = areaCode;
            SiteName = siteName;
            // This tests NotSet rather than "not G", so after SetGSR the flag stays true only for
            // an unset area code with the default tenant. ClearGSR does not recompute it.
            SetIsDefaultTenantAndSites((areaCode == AreaCode.NotSet) && (TenantId == workplace.AccessControlCommon.Tenant.DefaultTenantId));
        }
        public virtual void ClearGSR()
        {
            AreaCode = AreaCode.NotSet;
            SiteName = string.Empty;
        }

        public string SiteName { get; private set; }

        /// <summary>
        /// Used by GetNewComponentId and GetNewObjectName when the default flag is false.
        /// </summary>
        public string GetSiteName()
        {
            if (AreaCode == AreaCode.NotSet)
                return Utilities.GetSystemSiteName(CurrentDefaultComponentId).ToString();
            else
                return SiteName;
        }


        // Matches <areaCode><1 digit>_nnn...nnn_, throws away areacode and tenantId
        private static readonly Lazy<Regex> SiteNameMatcher = new Lazy<Regex>(() => new Regex(@"^[a-zA-Z]+_(.+?)_(.*)$", RegexOptions.IgnoreCase));

        /// <summary>
        /// For example, "AB_42_Main Site" matches with group 1 "42" (lazy up to the next
        /// underscore) and returns "Main Site". Null or a non-matching id returns an empty string.
        /// </summary>
        public static string GetSiteNameFromComponentId(string componentId)
        {
            Match m = SiteNameMatcher.Value.Match(componentId ?? "");
            if (m.Success)
            {
                return m.Groups[2].Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Enum.TryParse accepts a member name or a numeric string, including numbers not defined
        /// in the enum; null returns false.
        /// </summary>
        public static bool IsDefaultTenantDefaultSite(string componentId, out SystemComponentId systemComponentId)
        {
            systemComponentId = 0;
            return Enum.TryParse(componentId, out systemComponentId);
        }

        private static readonly Lazy<Regex> IsDefaultSiteMatcher = new Lazy<Regex>(() => new Regex(@"Sites_", RegexOptions.IgnoreCase));
        /// <summary>
        /// True when "Sites_" appears anywhere in the id, case-insensitive and unanchored;
        /// otherwise true only if the id parses as a SystemComponentId.
        /// </summary>
        public static bool IsDefaultSite(string componentId)
        {
            if (IsDefaultSiteMatcher.Value.Match(componentId??"").Success)
            {
                return true;
            }

            return IsDefaultTenantDefaultSite(componentId, out SystemComponentId dummy);
        }


        public string GetAUSiteName()
        {
            if (AreaCode == AreaCode.NotSet)
                return Utilities.GetSystemArchiveUnitName(CurrentDefaultComponentId).ToString();
            else
                return SiteName;
        }


        // Use this to create new componentId's
        public string GetNewComponentId()
        {
            // In the default case this returns the enum name, whereas GetNewObjectName returns the
            // system site name; otherwise both build the same id.
            if (IsDefaultTenantAndSites)
            {
                return CurrentDefaultComponentId.ToString();
            }

            return Utilities.BuildComponentId(TenantId, AreaCode, GetSiteName());
        }

        public string GetNewObjectName()
        {
            if(IsDefaultTenantAndSites)
            {
                return Utilities.GetSystemSiteName(CurrentDefaultComponentId).ToString();
            }

            return Utilities.BuildComponentId(TenantId, AreaCode, GetSiteName());
        }

        public string GetNewAUObjectName()
        {
            if (IsDefaultTenantAndSites)
            {
                return Utilities.GetSystemArchiveUnitName(CurrentDefaultComponentId).ToString();
            }

            return Utilities.BuildAUName(TenantId, AreaCode, GetAUSiteName());
        }

        /// <summary>
        /// For example, tenant 7 and "reports" give "T7_REPORTS"; the default tenant gets the name
        /// back unchanged and not upper-cased.
        /// </summary>
        public static string BuildCommonObjectName(string origObjectName, int tenantId)
        {
            if (tenantId != workplace.AccessControlCommon.Tenant.DefaultTenantId)
                return string.Format("T{0}_{1}", tenantId, origObjectName).ToUpper();
            else
                return origObjectName;
        }

    }
}

using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Scope of a row of the Setting table (column Level). The values run from the most specific scope
    /// to the most general one: a lookup orders by Level and takes the first row, so a lower value wins,
    /// and "Level &gt;= maxLevel" keeps the given scope and all more general ones.
    /// </summary>
    [DataContract]
    public enum SettingsLevel
    {
        /// <summary>One item (folder or document) given by its item uri.</summary>
        [EnumMember] Element = 10,
        /// <summary>An item and everything below it, matched by item uri (longest match wins).</summary>
        [EnumMember] FolderOrDocument = 20,
        /// <summary>An item of a site (HierarchyId, SiteId).</summary>
        [EnumMember] Item = 30,
        /// <summary>An element format (FormatId) of a site.</summary>
        [EnumMember] ElementFormat = 40,
        /// <summary>A format (FormatId) of a site.</summary>
        [EnumMember] Format = 50,
        /// <summary>The document management settings of a format.</summary>
        [EnumMember] FormatDocumentManagement = 55,
        /// <summary>A site (HierarchyId, SiteId).</summary>
        [EnumMember] Site = 60,
        /// <summary>The help settings of a site.</summary>
        [EnumMember] SiteHelp = 65,
        /// <summary>A hierarchy (HierarchyId).</summary>
        [EnumMember] Hierarchy = 70,
        /// <summary>The document management settings of a hierarchy.</summary>
        [EnumMember] HierarchyDocumentManagement = 75,
        /// <summary>A tenant (TenantId).</summary>
        [EnumMember] Tenant = 80,
    }
}

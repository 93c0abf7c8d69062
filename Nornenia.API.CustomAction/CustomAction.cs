using System;
using System.Runtime.Serialization;
using Nornenia.API.Loader;

namespace Nornenia.API
{
    /// <summary>
    /// A user defined action (menu item or toolbar button) shown on a page/pagelet of the client.
    /// One row of the CustomAction table; the loader imports it as a component, so it is a
    /// <see cref="NorneniaArchiveComponent"/> whose <see cref="NorneniaArchiveComponent.ID"/> is the row id.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class CustomAction : NorneniaArchiveComponent
    {
        /// <summary>The row id; the same value as <see cref="NorneniaArchiveComponent.ID"/>.</summary>
        [DataMember]
        public int Id
        {
            get { return ID; }
            set { ID = value; }
        }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Icon { get; set; }

        [DataMember]
        public string Link { get; set; }

        [DataMember]
        public CustomActionPage Page { get; set; }

        /// <summary>Free-text id of the module GUI the action belongs to.</summary>
        [DataMember]
        public string Pagelet { get; set; }

        [DataMember]
        public bool Visible { get; set; }

        /// <summary>Id of the HTML element of the action; with page, pagelet and tenant it names the action.</summary>
        [DataMember]
        public string Html_id { get; set; }

        [DataMember]
        public string Condition { get; set; }

        [DataMember]
        public CustomActionMode Mode { get; set; }

        /// <summary>True for the actions shipped with the product (imported by the loader).</summary>
        [DataMember]
        public bool Predefined { get; set; }

        [DataMember]
        public bool ShowAsButton { get; set; }

        [DataMember]
        public bool OnlyForTBButton { get; set; }

        [DataMember]
        public short MenuItemOrder { get; set; }

        [DataMember]
        public short TbButtonOrder { get; set; }

        /// <summary>Id of the access list guarding the action; 0 when none.</summary>
        [DataMember]
        public int AclId { get; set; }

        [DataMember]
        public string AclName { get; set; }

        /// <summary>True when the access list of the action still exists.</summary>
        [DataMember]
        public bool AclEnabled { get; set; }

        /// <summary>Older name of the tenant; used when <see cref="NorneniaArchiveComponent.TenantId"/> is 0.</summary>
        [DataMember]
        public int DepartmentId { get; set; }

        [DataMember]
        public int GUID { get; set; }

        /// <summary>
        /// True when html id, page, pagelet (case-insensitive) and tenant are those given.
        /// </summary>
        public bool Matches(string htmlId, CustomActionPage page, string pagelet, int tenantId)
        {
            return string.Equals(Html_id ?? "", htmlId ?? "", StringComparison.Ordinal)
                && Page == page
                && string.Equals(Pagelet ?? "", pagelet ?? "", StringComparison.OrdinalIgnoreCase)
                && TenantId == tenantId;
        }
    }
}

/*
 * Carries one stored setting over the data contract: its name, value and enabled flag, the scope
 * fields that pick where it applies, and who changed it, when and why.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// One row of the Setting table: a named value at a scope (<see cref="Level"/> with tenant,
    /// hierarchy, site, format, user and item uri).
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class Setting
    {
        public Setting()
        {
        }

        /// <summary>
        /// Sets only the Id; every other member keeps its default (null strings, zero ids, Level 0,
        /// which is no defined SettingsLevel and fails VerifySetting).
        /// </summary>
        public Setting(int id)
        {
            Id = id;
        }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public SettingsLevel Level { get; set; }

        [DataMember]
        public int TenantId { get; set; }

        [DataMember]
        public int HierarchyId { get; set; }

        [DataMember]
        public int SiteId { get; set; }

        [DataMember]
        public int FormatId { get; set; }

        [DataMember]
        public string ItemUri { get; set; }

        [DataMember]
        public int UserId { get; set; }

        [DataMember]
        public string Reason { get; set; }

        [DataMember]
        public DateTime Modified { get; set; }

        [DataMember]
        public int ModifiedBy { get; set; }

        [DataMember]
        public int OverrideGroup { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public bool Enabled { get; set; }

        public override string ToString()
        {
            // A null Name or Value adds nothing, e.g. Name FullTextHost, Level Tenant and Value
            // null give "FullTextHost[Tenant]=".
            return Name + "[" + Level + "]=" + Value;
        }
    }
}

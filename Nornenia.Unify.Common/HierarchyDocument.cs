using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// One document of a hierarchy as the Unify services hand it around: the fixed document columns as
    /// properties, the extra fields (TextExField*, NumberExField*, DateTimeExField*) in
    /// <see cref="ExtraFields"/> and any other <see cref="DocumentField"/> value in a side table. The
    /// indexer reads and writes every field by its <see cref="DocumentField"/>; fields whose name
    /// matches a property (plus Created/Modified = the dates, CreatedBy/Creator/ModifiedBy = the user
    /// names, Size = FileSize) go to that property.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class HierarchyDocument : HierarchyItem
    {
        /// <summary>Text EID of the document.</summary>
        [DataMember] public string Id { get; set; }
        [DataMember] public string ImportName { get; set; }
        [DataMember] public string Extension { get; set; }
        [DataMember] public long FileSize { get; set; }
        [DataMember] public string Hash { get; set; }
        [DataMember] public string RelHash { get; set; }
        [DataMember] public string Revision { get; set; }
        [DataMember] public string RevisionStatus { get; set; }
        [DataMember] public int Version { get; set; }
        /// <summary>Archive document type (int of the archive's document type).</summary>
        [DataMember] public int SysType { get; set; }
        [DataMember] public int ContentCount { get; set; }
        [DataMember] public string Content { get; set; }
        [DataMember] public string LastModifiedName { get; set; }
        [DataMember] public string LastModifiedMachine { get; set; }
        [DataMember] public DateTime? ModifiedDate { get; set; }
        [DataMember] public int CheckoutId { get; set; }
        [DataMember] public string CheckoutName { get; set; }
        [DataMember] public string CheckoutMaschine { get; set; }
        [DataMember] public DateTime? CheckoutDate { get; set; }
        /// <summary>Check-out state (int of the archive's check-out status).</summary>
        [DataMember] public int CheckoutStatus { get; set; }
        [DataMember] public ItemStatuses ItemStatus { get; set; }
        [DataMember] public List<string> CustomStatus { get; set; }

        /// <summary>Old single statuses, derived from <see cref="ItemStatus"/> for older clients.</summary>
        [Obsolete]
        [DataMember] public HashSet<HierarchyItemStatus> Status { get; set; }

        /// <summary>Extra fields by slot; a slot without a value has no entry.</summary>
        [DataMember] public Dictionary<DocumentField, HierarchyItemExtraField> ExtraFields { get; set; } = new Dictionary<DocumentField, HierarchyItemExtraField>();

        /// <summary>Values of document fields that have neither a property nor an extra field slot.</summary>
        [DataMember] public Dictionary<DocumentField, object> OtherValues { get; set; } = new Dictionary<DocumentField, object>();

        /// <summary>The extra field of a slot, or null when it has none (or the field is no extra field).</summary>
        public HierarchyItemExtraField GetExtraField(DocumentField field)
        {
            if (ExtraFields != null && ExtraFields.TryGetValue(field, out HierarchyItemExtraField value))
                return value;
            return null;
        }

        /// <summary>
        /// The value of a field: property value, extra field value (string, decimal or DateTime) or
        /// stored other value; null when not set. Setting converts the value to the property type, wraps
        /// it into the slot's extra field kind (null removes the extra field), or stores it as is.
        /// </summary>
        public object this[DocumentField field]
        {
            get
            {
                string name = field.ToString();
                if (HierarchyFieldValues.IsExtraField(name))
                    return GetExtraField(field)?.GetValue();
                PropertyInfo property = PropertyOf(field);
                if (property != null)
                    return property.GetValue(this);
                return OtherValues != null && OtherValues.TryGetValue(field, out object value) ? value : null;
            }
            set
            {
                string name = field.ToString();
                if (HierarchyFieldValues.IsExtraField(name))
                {
                    if (ExtraFields == null)
                        ExtraFields = new Dictionary<DocumentField, HierarchyItemExtraField>();
                    HierarchyItemExtraField extraField = HierarchyFieldValues.CreateExtraField(name, value);
                    if (extraField == null)
                        ExtraFields.Remove(field);
                    else
                        ExtraFields[field] = extraField;
                    return;
                }
                PropertyInfo property = PropertyOf(field);
                if (property != null)
                {
                    property.SetValue(this, HierarchyFieldValues.ConvertTo(value, property.PropertyType));
                    return;
                }
                if (OtherValues == null)
                    OtherValues = new Dictionary<DocumentField, object>();
                OtherValues[field] = value;
            }
        }

        /// <summary>Column name of an document field (the field's name).</summary>
        public static string ColumnName(DocumentField field)
        {
            return field.ToString();
        }

        /// <summary>Data type of an document field (see <see cref="HierarchyFieldValues.TypeOf"/>).</summary>
        public static TypeEnum Type(DocumentField field)
        {
            return HierarchyFieldValues.TypeOf(field.ToString());
        }

        private static readonly Dictionary<DocumentField, PropertyInfo> Properties = BuildPropertyMap();

        private static Dictionary<DocumentField, PropertyInfo> BuildPropertyMap()
        {
            var aliases = new Dictionary<string, string>
            {
                { "Created", "CreationDate" }, { "CreatedBy", "CreatorName" }, { "Creator", "CreatorName" },
                { "Modified", "ModifiedDate" }, { "ModifiedBy", "ModifiedName" }, { "Size", "FileSize" },
            };
            var map = new Dictionary<DocumentField, PropertyInfo>();
            foreach (DocumentField field in Enum.GetValues(typeof(DocumentField)))
            {
                foreach (string candidate in Enum.GetNames(typeof(DocumentField)).Where(n => (DocumentField)Enum.Parse(typeof(DocumentField), n) == field))
                {
                    string propertyName = aliases.TryGetValue(candidate, out string alias) ? alias : candidate;
                    PropertyInfo property = typeof(HierarchyDocument).GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                    if (property != null && property.CanWrite && property.GetIndexParameters().Length == 0 && property.Name != "Status")
                    {
                        map[field] = property;
                        break;
                    }
                }
            }
            return map;
        }

        private static PropertyInfo PropertyOf(DocumentField field)
        {
            return Properties.TryGetValue(field, out PropertyInfo property) ? property : null;
        }

        public override string ToString()
        {
            return string.Format("HierarchyDocument Id: {0}, WebDavName: {1}, Version: {2}, ItemStatus: {3}, ItemUri: {4}",
                Id, WebDavName, Version, ItemStatus, ItemUri);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// One element of a hierarchy (site, area, folder, entries ...) as the Unify services hand it around:
    /// the fixed element columns as properties, the extra fields (TextExField*, NumberExField*,
    /// DateTimeExField*) in <see cref="ExtraFields"/> and any other <see cref="ElementField"/> value in a
    /// side table. The indexer reads and writes every field by its <see cref="ElementField"/>; fields
    /// whose name matches a property (plus Eid/ID = Id, Type = ElementType, FormatID = FormatId) go to
    /// that property.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class HierarchyElement : HierarchyItem
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public int SiteId { get; set; }
        [DataMember] public int ParentId { get; set; }
        [DataMember] public int FormatId { get; set; }
        [DataMember] public int ShareId { get; set; }
        [DataMember] public ElementType ElementType { get; set; }
        [DataMember] public HierarchySiteType SiteType { get; set; }
        [DataMember] public string ImportName { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string ImageEID { get; set; }
        [DataMember] public DateTime ModifiedDate { get; set; }
        [DataMember] public int NumberOfChildren { get; set; }
        [DataMember] public ItemStatuses ItemStatus { get; set; }
        [DataMember] public List<string> CustomStatus { get; set; }
        [DataMember] public List<string> Craftsmen { get; set; }
        [DataMember] public List<string> Labels { get; set; }
        /// <summary>True when the element takes its settings (format, rights) from its parent.</summary>
        [DataMember] public bool Inherited { get; set; }
        [DataMember] public string MetaData { get; set; }

        /// <summary>Old single statuses, derived from <see cref="ItemStatus"/> for older clients.</summary>
        [Obsolete]
        [DataMember] public HashSet<HierarchyItemStatus> Status { get; set; }

        /// <summary>Same as <see cref="ItemUri"/> (older spelling).</summary>
        [IgnoreDataMember]
        public string ItemURI { get => ItemUri; set => ItemUri = value; }

        /// <summary>Extra fields by slot; a slot without a value has no entry.</summary>
        [DataMember] public Dictionary<ElementField, HierarchyItemExtraField> ExtraFields { get; set; } = new Dictionary<ElementField, HierarchyItemExtraField>();

        /// <summary>Values of element fields that have neither a property nor an extra field slot.</summary>
        [DataMember] public Dictionary<ElementField, object> OtherValues { get; set; } = new Dictionary<ElementField, object>();

        /// <summary>The extra field of a slot, or null when it has none (or the field is no extra field).</summary>
        public HierarchyItemExtraField GetExtraField(ElementField field)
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
        public object this[ElementField field]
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
                        ExtraFields = new Dictionary<ElementField, HierarchyItemExtraField>();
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
                    OtherValues = new Dictionary<ElementField, object>();
                OtherValues[field] = value;
            }
        }

        /// <summary>
        /// Sets a field named the way the element format names it: the common name, column name or name
        /// of one of the format's element field settings, or else an <see cref="ElementField"/> name
        /// (case ignored). An unknown name throws KeyNotFoundException.
        /// </summary>
        public object this[string fieldName, ElementFormat format]
        {
            get { return this[ResolveField(fieldName, format)]; }
            set { this[ResolveField(fieldName, format)] = value; }
        }

        private static ElementField ResolveField(string fieldName, ElementFormat format)
        {
            if (string.IsNullOrEmpty(fieldName))
                throw new ArgumentNullException(nameof(fieldName));
            ElementFieldViewSettings setting = format?.ElementFieldViewSettings?.FirstOrDefault(s =>
                string.Equals(s.CommonName, fieldName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(s.ColumnName, fieldName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(s.Name, fieldName, StringComparison.OrdinalIgnoreCase));
            if (setting != null)
                return setting.Field;
            if (!int.TryParse(fieldName, out _) && Enum.TryParse(fieldName, true, out ElementField field))
                return field;
            throw new KeyNotFoundException(string.Format("Field '{0}' is not part of element format {1}.", fieldName, format == null ? "(none)" : format.Id.ToString()));
        }

        /// <summary>Column name of an element field (the field's name).</summary>
        public static string ColumnName(ElementField field)
        {
            return field.ToString();
        }

        /// <summary>Data type of an element field (see <see cref="HierarchyFieldValues.TypeOf"/>).</summary>
        public static TypeEnum Type(ElementField field)
        {
            return HierarchyFieldValues.TypeOf(field.ToString());
        }

        /// <summary>
        /// Element kinds that may be created below an element of the given kind: below the archive root
        /// sites, below a site areas and folders, below an area areas and folders, below a folder folders
        /// and entries, below entries entries; special and mail folders take folders; documents nothing.
        /// </summary>
        public static HashSet<ElementType> AllowedChildTypes(ElementType parentType)
        {
            switch (parentType)
            {
                case ElementType.BaseKind:
                    return new HashSet<ElementType> { ElementType.Site };
                case ElementType.Site:
                case ElementType.Area:
                    return new HashSet<ElementType> { ElementType.Area, ElementType.Folder };
                case ElementType.Folder:
                    return new HashSet<ElementType> { ElementType.Folder, ElementType.Entries };
                case ElementType.Entries:
                    return new HashSet<ElementType> { ElementType.Entries };
                case ElementType.Special:
                case ElementType.SPECIALFOLDER:
                case ElementType.MailFolder:
                    return new HashSet<ElementType> { ElementType.Folder };
                default:
                    return new HashSet<ElementType>();
            }
        }

        public static bool ChildTypeIsAllowed(ElementType parentType, ElementType childType)
        {
            return AllowedChildTypes(parentType).Contains(childType);
        }

        private static readonly Dictionary<ElementField, PropertyInfo> Properties = BuildPropertyMap();

        private static Dictionary<ElementField, PropertyInfo> BuildPropertyMap()
        {
            var aliases = new Dictionary<string, string>
            {
                { "Eid", "Id" }, { "ID", "Id" }, { "Type", "ElementType" }, { "FormatID", "FormatId" },
                { "ELEMENTFORMATID", "FormatId" }, { "Desc", "Description" },
            };
            var map = new Dictionary<ElementField, PropertyInfo>();
            foreach (ElementField field in Enum.GetValues(typeof(ElementField)))
            {
                foreach (string candidate in Enum.GetNames(typeof(ElementField)).Where(n => (ElementField)Enum.Parse(typeof(ElementField), n) == field))
                {
                    string propertyName = aliases.TryGetValue(candidate, out string alias) ? alias : candidate;
                    PropertyInfo property = typeof(HierarchyElement).GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                    if (property != null && property.CanWrite && property.GetIndexParameters().Length == 0 && property.Name != nameof(ItemURI) && property.Name != "Status")
                    {
                        map[field] = property;
                        break;
                    }
                }
            }
            return map;
        }

        private static PropertyInfo PropertyOf(ElementField field)
        {
            return Properties.TryGetValue(field, out PropertyInfo property) ? property : null;
        }

        public override string ToString()
        {
            return string.Format("HierarchyElement Id: {0}, SiteId: {1}, ParentId: {2}, Type: {3}, WebDavName: {4}, FormatId: {5}, ItemUri: {6}",
                Id, SiteId, ParentId, ElementType, WebDavName, FormatId, ItemUri);
        }
    }
}

using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// How one field is shown and edited in an element format: names, caption, display format, order,
    /// width and the edit rules. <see cref="ElementFieldViewSettings"/> and
    /// <see cref="DocumentFieldViewSettings"/> add the field itself and where it is visible.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(ElementFieldViewSettings))]
    [KnownType(typeof(DocumentFieldViewSettings))]
    public abstract partial class FieldViewSettings
    {
        /// <summary>Name of the field as clients and the search index know it.</summary>
        [DataMember] public string CommonName { get; set; }
        /// <summary>Database column of the field.</summary>
        [DataMember] public string ColumnName { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Caption { get; set; }
        [DataMember] public CustomFormats Format { get; set; }
        [DataMember] public TypeEnum FieldType { get; set; }
        [DataMember] public string NodeType { get; set; }
        [DataMember] public bool ReadOnly { get; set; }
        [DataMember] public bool IsRequired { get; set; }
        [DataMember] public bool SystemField { get; set; }
        [DataMember] public bool IsSearchField { get; set; }
        [DataMember] public bool IsMultipleSelection { get; set; }
        /// <summary>Separator between the values of a multiple-selection field.</summary>
        [DataMember] public char SeparatorChar { get; set; } = ';';
        [DataMember] public int Order { get; set; }
        [DataMember] public int ColumnWidth { get; set; }
        [DataMember] public int MaxLength { get; set; }
        [DataMember] public int LookupRepositoryId { get; set; }
        [DataMember] public string ExtendedData { get; set; }
        /// <summary>Shown at all in the format (false hides the field everywhere).</summary>
        [DataMember] public bool Visible { get; set; } = true;
        /// <summary>Id of the format's own translation of the caption (0 or less: none).</summary>
        [DataMember] public int LocID { get; set; }
        [DataMember] public bool IsEnabled { get; set; } = true;
        [DataMember] public bool DontShowInTooltip { get; set; }
        [DataMember] public int SortPosition { get; set; }
        /// <summary>Length the field's value may have in element names built from it.</summary>
        [DataMember] public int ElementLength { get; set; }
        /// <summary>Id of the archive (Nornenia) field the format field is bound to (0: none).</summary>
        [DataMember] public int NorneniaFieldID { get; set; }

        /// <summary>Number of the field (the int of the Field enum value).</summary>
        [IgnoreDataMember]
        public abstract int Id { get; }

        private string fieldName, fieldLabel, friendlyName, shortName;

        /// <summary>Name of the field in requests and item attribute lists; <see cref="CommonName"/> unless set.</summary>
        [DataMember] public string FieldName { get => fieldName ?? CommonName; set => fieldName = value; }
        /// <summary>Label the field is addressed by in templates; <see cref="CommonName"/> unless set.</summary>
        [DataMember] public string FieldLabel { get => fieldLabel ?? CommonName; set => fieldLabel = value; }
        /// <summary>Name clients show and send for the field; <see cref="CommonName"/> unless set.</summary>
        [DataMember] public string FriendlyName { get => friendlyName ?? CommonName; set => friendlyName = value; }
        /// <summary>Short name of the field in the older service calls; <see cref="CommonName"/> unless set.</summary>
        [DataMember] public string ShortName { get => shortName ?? CommonName; set => shortName = value; }

        /// <summary>Longest name the field allows for item names (used by the Folder/Document fields).</summary>
        [DataMember] public int MaxNameLength { get; set; }

        public override string ToString()
        {
            return GetType().Name + " " + CommonName + " (" + Caption + ")";
        }
    }
}

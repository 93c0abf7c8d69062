using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// An element format: which element and document fields a folder of some kind shows, how, and which
    /// plug-ins it uses. The database keeps the settings in one binary column; <see cref="Data"/> is that
    /// column, written from and read into <see cref="ElementFieldViewSettings"/>,
    /// <see cref="DocumentFieldViewSettings"/>, <see cref="Plugins"/> and <see cref="TreeFolderVisibility"/>
    /// (DataContract XML, UTF-8).
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class ElementFormat
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public string Caption { get; set; }
        [DataMember] public string FormatName { get; set; }
        [DataMember] public ElementType ElementType { get; set; }
        [DataMember] public int SiteId { get; set; }
        [DataMember] public int HierarchyId { get; set; }
        [DataMember] public int CreatorId { get; set; }
        [DataMember] public DateTime CreationDate { get; set; }
        [DataMember] public int ModifiedId { get; set; }
        [DataMember] public DateTime ModifiedDate { get; set; }

        [DataMember] public List<ElementFieldViewSettings> ElementFieldViewSettings { get; set; } = new List<ElementFieldViewSettings>();
        [DataMember] public List<DocumentFieldViewSettings> DocumentFieldViewSettings { get; set; } = new List<DocumentFieldViewSettings>();
        /// <summary>Names of the plug-ins of the format, in order.</summary>
        [DataMember] public List<string> Plugins { get; set; } = new List<string>();
        /// <summary>Visibility of the folders of this format in the tree (null = not set).</summary>
        [DataMember] public int? TreeFolderVisibility { get; set; }

        /// <summary>
        /// The stored form of the settings. Reading serializes the current settings; writing replaces
        /// them (empty or null data gives empty settings; data that is not a stored format throws
        /// SerializationException).
        /// </summary>
        [IgnoreDataMember]
        public byte[] Data
        {
            get
            {
                var payload = new FormatData
                {
                    ElementFields = ElementFieldViewSettings ?? new List<ElementFieldViewSettings>(),
                    DocumentFields = DocumentFieldViewSettings ?? new List<DocumentFieldViewSettings>(),
                    Plugins = Plugins ?? new List<string>(),
                    TreeFolderVisibility = TreeFolderVisibility,
                };
                using (var stream = new MemoryStream())
                {
                    new DataContractSerializer(typeof(FormatData)).WriteObject(stream, payload);
                    return stream.ToArray();
                }
            }
            set
            {
                FormatData payload = null;
                if (value != null && value.Length > 0)
                {
                    using (var stream = new MemoryStream(value))
                    using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(stream, XmlDictionaryReaderQuotas.Max))
                    {
                        payload = (FormatData)new DataContractSerializer(typeof(FormatData)).ReadObject(reader);
                    }
                }
                ElementFieldViewSettings = payload?.ElementFields ?? new List<ElementFieldViewSettings>();
                DocumentFieldViewSettings = payload?.DocumentFields ?? new List<DocumentFieldViewSettings>();
                Plugins = payload?.Plugins ?? new List<string>();
                TreeFolderVisibility = payload?.TreeFolderVisibility;
            }
        }

        /// <summary>The settings of an element field in this format, or null when the format does not show it.</summary>
        public ElementFieldViewSettings GetSetting(ElementField field)
        {
            return ElementFieldViewSettings?.FirstOrDefault(s => s.Field == field);
        }

        /// <summary>The settings of a document field in this format, or null when the format does not show it.</summary>
        public DocumentFieldViewSettings GetSetting(DocumentField field)
        {
            return DocumentFieldViewSettings?.FirstOrDefault(s => s.Field == field);
        }

        /// <summary>
        /// A format (Id 0) that holds default settings for every element and document field (each field
        /// value once; the "no field" value 0 left out).
        /// </summary>
        public static ElementFormat GetCompleteDefaultElementFormat()
        {
            return new ElementFormat
            {
                Id = 0,
                Caption = "Default",
                FormatName = "Default",
                ElementFieldViewSettings = Enum.GetValues(typeof(ElementField)).Cast<ElementField>().Where(f => (int)f != 0).Distinct()
                    .Select((f, i) => { var s = Common.ElementFieldViewSettings.CreateDefault(f); s.Order = i; return s; }).ToList(),
                DocumentFieldViewSettings = Enum.GetValues(typeof(DocumentField)).Cast<DocumentField>().Where(f => (int)f != 0).Distinct()
                    .Select((f, i) => { var s = Common.DocumentFieldViewSettings.CreateDefault(f); s.Order = i; return s; }).ToList(),
            };
        }

        public override string ToString()
        {
            return string.Format("ElementFormat Id: {0}, Caption: {1}, ElementType: {2}, HierarchyId: {3}, SiteId: {4}", Id, Caption, ElementType, HierarchyId, SiteId);
        }

        [DataContract(Name = "ElementFormatData", Namespace = "http://schemas.nornenia/unify/elementformat")]
        private sealed class FormatData
        {
            [DataMember(Order = 1)] public List<ElementFieldViewSettings> ElementFields { get; set; }
            [DataMember(Order = 2)] public List<DocumentFieldViewSettings> DocumentFields { get; set; }
            [DataMember(Order = 3)] public List<string> Plugins { get; set; }
            [DataMember(Order = 4)] public int? TreeFolderVisibility { get; set; }
        }
    }
}

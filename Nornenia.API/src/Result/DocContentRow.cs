/*
 * Holds one archived document row as a data contract: identifiers, access-control settings,
 * metadata, extensions, file info and fulltext strings. Most members are plain stored values.
 * FileName, FileSize and FileChanged are read through File, and the three extension flags are
 * computed by scanning Extensions, so File and Extensions must be assigned before those members
 * are read or serialized. CreatorId and LastModifiedId carry no DataMember attribute and so stay
 * out of the serialized contract.
 */
namespace Nornenia.API.Result {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using Nornenia.Archive;

    [DataContract]
    public class DocContentRow:IDocContentRow, IRowDescription, IContent {
        /// <summary>
        /// Only Properties gets a fresh empty dictionary here; ItemUris, Extensions and UserProps
        /// stay null until assigned. DataContractSerializer does not run constructors when it
        /// deserializes, so Properties can also end up unset on that path.
        /// </summary>
        public DocContentRow() {
            Properties = new Dictionary<string,ColumnValue>();
        }

        [DataMember]
        public bool Checked { get; set; }
        
        [DataMember]
        public string Eid { get; set; }
        
        [DataMember]
        public List<string> ItemUris { get; set; }
        
        [DataMember]
        public string TextUri { get; set; }
        
        [DataMember]
        public int AclId { get; set; }
        
        [DataMember]
        public bool ExplicitAcl { get; set; }
        
        [DataMember]
        public Dictionary<string, ColumnValue> Properties { get; set; }
        
        [DataMember]
        public string ConId { get; set; }
        
        [DataMember]
        public int Version { get; set; }
        
        [DataMember]
        public ConRetrieveActions Action { get; set; }
        
        [DataMember]
        public string ActionParam { get; set; }
        
        [DataMember]
        public bool Changed { get; set; }
        
        [DataMember]
        public int ColdformFile { get; set; }
        
        [DataMember]
        public ContentType ContentType { get; set; }

        [DataMember]
        public DateTime CreationDate { get; set; }
        
        [DataMember]
        public string Creator { get; set; }

        [DataMember]
        public EFormType EformType { get; set; }

        /// <summary>
        /// Stored on its own rather than computed from Extensions, so the two can disagree unless
        /// the caller keeps them in step.
        /// </summary>
        [DataMember]
        public int ExtensionCount { get; set; }

        [DataMember]
        public IList<IExtension> Extensions { get; set; }

        [DataMember]
        public INorneniaFileInfo File { get; set; }
        
        /// <summary>
        /// Reads through File on every access. The empty setter gives the serializer a set accessor
        /// but drops any incoming value, so the result always comes from File.Name.
        /// </summary>
        [DataMember]
        public string FileName {
            get { return File.Name; }
            set { }
        }

        [DataMember]
        public long FileSize {
            get { return File.Size; }
            set { }
        }

        /// <summary>
        /// Mirrors File.Changed, which is separate from the row-level Changed flag above.
        /// </summary>
        [DataMember]
        public bool FileChanged {
            get { return File.Changed; }
            set { }
        }

        /// <summary>
        /// True when at least one entry in Extensions has type PdfExtension. For example, a list
        /// holding only a TiffExtension entry gives false here and true for TiffExtension.
        /// Extensions must be non-null when this is read.
        /// </summary>
        [DataMember]
        public bool PdfExtension {
            // Comparing FirstOrDefault with the same predicate against null works as an existence
            // check, the same as Any.
            get { return Extensions.FirstOrDefault(ext => ext.ExType == ExtensionType.PdfExtension) != null; }
            set { }
        }

        [DataMember]
        public bool TiffExtension {
            get { return Extensions.FirstOrDefault(ext => ext.ExType == ExtensionType.TiffExtension) != null; }
            set { }
        }
        
        /// <summary>
        /// Tests for SemScanExtension rather than a type named after OCR, so rows carrying that
        /// extension report true here.
        /// </summary>
        [DataMember]
        public bool OcrExtension {
            get { return Extensions.FirstOrDefault(ext => ext.ExType == ExtensionType.SemScanExtension) != null; }
            set { }
        }
        
        /// <summary>
        /// Zeitpunkt der letzten Änderung waehrend Verarbeitung auf Inpoint Server
        /// </summary>
        [DataMember]
        public DateTime LastModifiedDate { get; set; }
        
        /// <summary>
        /// Maschine auf der die letzte Aenderung vorgenommen wurde
        /// </summary>
        [DataMember]
        public string LastModifiedMachine { get; set; }
        
        /// <summary>
        /// User der letzten Aenderung
        /// </summary>
        [DataMember]
        public string LastModifiedUser { get; set; }
        
        /// <summary>
        /// OCR-Referenz fuer eine OIS-Verarbeitung (z.B.SemScan)
        /// </summary>
        [DataMember]
        public string OcrReference { get; set; }
        
        /// <summary>
        /// Bei Importen: Reihenfolge innerhalb des Importauftrags
        /// </summary>
        [DataMember]
        public int Order { get; set; }

        /// <summary>
        /// Zusaetzliche benutzerdefinierte Eigenschaften
        /// </summary>
        [DataMember]
        public IDictionary<string, IDescValue> UserProps { get; set; }

        /// <summary>
        /// Volltext
        /// </summary>
        [DataMember]
        public string HContent { get; set; }
        
        /// <summary>
        /// Weiterer Volltext
        /// </summary>
        [DataMember]
        public string HContentOther { get; set; }
        
        /// <summary>
        /// Cold-Form
        /// </summary>
        [DataMember]
        public string HColdForm { get; set; }
        
        /// <summary>
        /// Rohdaten der Annotationen
        /// </summary>
        [DataMember]
        public string HAnno { get; set; }
        
        /// <summary>
        /// Volltext Codes
        /// </summary>
        [DataMember]
        public string HContentEncoded { get; set; }
        
        /// <summary>
        /// Weiterer Volltext Codes
        /// </summary>
        [DataMember]
        public string HContentEncodedOther { get; set; }
        
        /// <summary>
        /// Annotationen Codes
        /// </summary>
        [DataMember]
        public string HAnnoEncoded { get; set; }
        
        /// <summary>
        /// Cold-Form Code
        /// </summary>
        [DataMember]
        public string HColdFormEncoded { get; set; }
        
        /// <summary>
        /// User Id des Erstellers
        /// </summary>
        public int? CreatorId { get; set; }
        
        /// <summary>
        /// User Id des letzten Bearbeiters
        /// </summary>
        public int? LastModifiedId { get; set; }
    }
}

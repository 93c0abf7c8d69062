/*
 * Lists permission points under the data contract name NorneniaApiDocumentRights and the XML root
 * DocumentRights. Values run 0 to 13 one after another and are not bit flags, so one value names
 * exactly one right.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Nornenia.API
{ 
    /// <summary>
    /// Represents the permission points.
    /// </summary>
    [DataContract(Name = "NorneniaApiDocumentRights")]
    [XmlRoot("DocumentRights", Namespace = "http://www.contoso.example/schemas/Nornenia.API")]
    [Obsolete("Merge with Nornenia.Security.DocumentRights or DocumentAcl")]
    public enum DocumentRights
    {
        /// <summary>
        /// Each member carries EnumMember, so data contract serialization writes it by name; a
        /// member added without it cannot be serialized.
        /// </summary>
        [EnumMember]
        Create = 0,
        [EnumMember]
        View = 1,
        [EnumMember]
        Read = 2,
        [EnumMember]
        Modify = 3,
        [EnumMember]
        Delete = 4,
        [EnumMember]
        ChangePermission = 5,
        [EnumMember]   
        Print = 6,
        [EnumMember]
        SendByEmail = 7,
        [EnumMember]
        Save = 8,
        [EnumMember]
        Copy = 9,
        [EnumMember]
        Cut = 10,
        [EnumMember]
        StartWorkflow = 11,
        [EnumMember]
        ViewAnnotation = 12,
        [EnumMember]
        ModifyAnnotation = 13,
    } 
}

/*
 * Turns an archive document into a serializable folder whose items are its contents, so each
 * content becomes one child DTO that points back to the folder by ID.
 */
using Nornenia.Archive;
using Nornenia.WCF.DTO.Document;
using Nornenia.WCF.DTO.Shared;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.WCF.DTO.Document;

[DataContract]
public class DocumentContentFolderDTO : INorneniaUri
{
    public DocumentContentFolderDTO()
    {
    }
    public DocumentContentFolderDTO(IDocument origDocumentResult, int newID)
    {
        this.ID = newID;
        this.EID = origDocumentResult.Eid.TextEid;
        this.NorneniaUriText = "eid:" + origDocumentResult.Eid;
        // A missing doc_filename key gives the placeholder name, while a key whose value is not a
        // string gives null, since as yields null on a failed cast.
        this.Name = origDocumentResult.UserProps.ContainsKey("doc_filename") ? (origDocumentResult.UserProps["doc_filename"].Value as string) : "[Unnamed Document]";

        this.Items = new List<DocumentContentItemDTO>(origDocumentResult.Contents.Count);
        foreach (IContent origDocumentContent in origDocumentResult.Contents)
            this.Items.Add(new DocumentContentItemDTO(origDocumentContent, NorneniaWCF.nextID++, this.ID) { EID = this.EID });
    }

    [DataMember]
    public int ID
    {
        get; set;
    }
    [DataMember]
    public string Name
    {
        get; set;
    }
    [DataMember]
    public string EID
    {
        get; set;
    }
    [DataMember]
    public List<DocumentContentItemDTO> Items
    {
        get; set;
    }
    [DataMember]
    public string NorneniaUriText
    {
        get; set;
    }
}

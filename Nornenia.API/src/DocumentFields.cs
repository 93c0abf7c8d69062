namespace Nornenia.API
{
    /// <summary>
    /// Numeric ids of built-in document fields; numbering starts at 2.
    /// </summary>
    public enum DocumentFields : int
    {
        DOCID = 2, 
        DOCDELETED = 3,
        DOCNAME = 4,
        DOCLASTMODIFIEDNAME = 5,
        DOCLASTMODIFIEDDATE = 6,
        DOCCONTENTCOUNT = 7,
        DOCCHECKOUTSTATUS = 8,
        PAMFULLTEXT = 9,
        DOCCREATORNAME = 10,
        DOCCREATORID = 11,
        DOCCHECKOUTNAME = 12,
        DOCCHECKOUTMACHINE = 13,
        DOCCREATIONDATE = 14,
        DOCLASTMODIFIEDMACHINE = 15,
        DOCVER = 16,
        // Used by the search engine; the numbers are this project's own.
        ACLs = 17,
        Breadcrumb = 18,
        CreatedBy = 19,
        CreatedDate = 20,
        CreatorId = 21,
        DocDate = 22,
        DocVersion = 23,
        Doctype = 24,
        DocumentID = 25,
        Filename = 26,
        Filesize = 27,
        FinalDate = 28,
        FinishedBy = 29,
        FolderName = 30,
        Id = 31,
        InDate = 32,
        IsClosed = 33,
        IsFinal = 34,
        NorneniaTemplateDescription = 35,
        NorneniaTemplateName = 36,
        NorneniaTemplateTypeDescription = 37,
        NorneniaTemplateTypeName = 38,
        OutDate = 39,
        ParentFolderID = 40,
        Status_ = 41,
        TerminationDate = 42,
        Title = 43,
        Uri = 44,
        Version = 45,
        // Used by NorneniaWCF: the document name under its descriptor name "Name"
        // (own number, so that ToString() gives "Name").
        Name = 100
    }
}

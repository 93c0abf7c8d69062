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
        DOCVER = 16
    }
}

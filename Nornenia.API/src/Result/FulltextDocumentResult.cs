/*
 * Carries a full-text result as document groups keyed by URI, plus a document count and a
 * more-data flag; the constructor starts with an empty dictionary so callers can add groups at
 * once.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.API.Result
{
    [DataContract]
    public class FulltextDocumentResult
    {
        [DataMember]
        public Dictionary<string,FulltextDocuments> DocumentsGroupedByUri { get; set; }
        [DataMember]
        public int DocumentCount { get; set; }
        [DataMember]
        public bool MoreDataAvailable { get; set; }
        public FulltextDocumentResult()
        {
            DocumentsGroupedByUri = new Dictionary<string, FulltextDocuments>();
        }
    }
}

/*
 * Holds the answer to a PDF retrieval as either a continuation id or a file handle; each
 * one-argument constructor sets one of them and leaves the other null.
 */
using System.Runtime.Serialization;
using Nornenia.Archive.Common;
#pragma warning disable IDE1006
#pragma warning disable CS1591 // Fehlende XML-Kommentare für öffentlich sichtbaren Typ oder Element
#pragma warning disable IDE0079 // Unnötige Unterdrückung entfernen

namespace Nornenia.WCF
{
    [DataContract]
    public class RetrieveAsPdfResult
    {
        public RetrieveAsPdfResult()
        {

        }

        public RetrieveAsPdfResult(string continueId)
        {
            ContinueId = continueId;
        }

        public RetrieveAsPdfResult(NorneniaFileHandle fileId)
        {
            FileId = fileId;
        }

        [DataMember]
        public string ContinueId { get; set; }

        [DataMember]
        public NorneniaFileHandle FileId { get; set; }
    }
}

/*
 * Holds an optional folder result and an optional document result; HasFolders and HasDocuments
 * report whether each one is set. No member carries DataMember, so data-contract serialization
 * writes none of them.
 */
namespace Nornenia.API.Result
{
    using System.Runtime.Serialization;

    [DataContract]
    public class Result
    {
        public Result()
        { }

        public FolderResult FolderResult { get; set; }
        public bool HasFolders
        {
            get { return this.FolderResult != null; }
        } 
        public DocumentResult DocumentResult { get; set; }
        public bool HasDocuments
        {
            get { return this.DocumentResult != null; }
        }
    }
}

using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    public partial class ServerSettings
    {
        /// <summary>
        /// Import name of the image document that imports put beside the scanned documents; folder document lists
        /// leave documents of this import name out. Null (the default) leaves nothing out.
        /// </summary>
        [DataMember] public string ImageDocumentName { get; set; }
    }
}

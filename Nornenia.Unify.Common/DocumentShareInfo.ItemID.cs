using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    // ShareManager fills it with the document's text EID, "E123";
    // UnifyWcf strips the "E". A document is identified by its element id text, a folder
    // share keeps the base's numeric ItemID.
    public partial class DocumentShareInfo
    {
        [DataMember(Name = "DocumentItemID")]
        public new string ItemID { get; set; }
    }
}

using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    // Added for the callers in part 014 (ShareManager fills it with the document's text EID, "E123";
    // UnifyWcf.31.cs strips the "E"; helper unify4). A document is identified by its element id text, a folder
    // share keeps the base's numeric ItemID.
    public partial class DocumentShareInfo
    {
        [DataMember(Name = "DocumentItemID")]
        public new string ItemID { get; set; }
    }
}

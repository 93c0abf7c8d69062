/*
 * Carries a document's Eid, its ACL id as a string, its share ids and a deleted marker as a
 * serializable record, which the debugger displays by Eid. The constructor starts ShareIds as an
 * empty list.
 */
namespace Nornenia.API.Result {
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [DataContract, DebuggerDisplay("Eid={Eid}")]
    public class FulltextDocument {
        public FulltextDocument() {
            ShareIds = new List<int>();
        }
        
        [DataMember]
        public string Eid { get; set; }
        
        [DataMember]
        public string AclId { get; set; }
        
        [DataMember]
        public List<int> ShareIds { get; set; }
        
        [DataMember]
        public short Deleted { get; set; }
    }
}

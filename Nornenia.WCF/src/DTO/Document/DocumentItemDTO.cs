/*
 * Converts an API DocumentRow into an item DTO whose Properties map each column name to an
 * ItemPropertyDTO. Each property draws one ID from NorneniaWCF.nextID and records this item's ID
 * as its parent.
 */
using Nornenia.WCF.DTO.Shared;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.WCF.DTO.Document
{
    [DataContract]
    public class DocumentItemDTO : INorneniaUri
    {
        #region Properties

        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public int ParentID { get; set; }
        [DataMember]
        public string Name { get; set; }        
        [DataMember]
        public Dictionary<string, ItemPropertyDTO> Properties { get; set; }
        [DataMember]
        public string NorneniaUriText { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentItemDTO"/> class.
        /// </summary>
        public DocumentItemDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentItemDTO"/> class.
        /// </summary>
        /// <param name="origItem">The orig item.</param>
        /// <param name="newID">The new identifier.</param>
        /// <param name="parentID">The parent identifier.</param>
        public DocumentItemDTO(Nornenia.API.Result.DocumentRow origItem, int newID, int parentID)
        {
            ID = newID;
            ParentID = parentID;
            Name = origItem.DocumentName;

            Properties = new Dictionary<string, ItemPropertyDTO>(origItem.Properties.Values.Count);
            foreach (Nornenia.API.Result.ColumnValue drow in origItem.Properties.Values)
            {
                // Entries are keyed by each ColumnValue's own Name, not by the source dictionary
                // key. Two values with the same Name make Add throw.
                Properties.Add(drow.Name, new ItemPropertyDTO(drow, NorneniaWCF.nextID++, ID));
            }

            // When an "EID" property exists, the text is the fixed prefix plus that value's string
            // form, and a null value leaves nothing after the prefix. Without the key, the text is
            // the literal "missing EID".
            NorneniaUriText = origItem.Properties.ContainsKey("EID") ? "paminsight3:EID:" + origItem.Properties["EID"].Value?.ToString() : "missing EID";
        }

        #endregion Constructor        
    }
}

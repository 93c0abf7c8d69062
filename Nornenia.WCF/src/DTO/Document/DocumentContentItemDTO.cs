/*
 * Builds a serializable snapshot of one archive content item from an IContent, copying its
 * identity, timestamps, order and version, and turning its user properties into ItemPropertyDTO
 * entries keyed by property name. Each property DTO takes its ID from the shared
 * NorneniaWCF.nextID counter and records this item's ID as its parent, so ID must be assigned
 * before the property loop runs.
 */
using Nornenia.Archive;
using Nornenia.WCF.DTO.Shared;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.WCF.DTO.Document
{
    [DataContract]
    public class DocumentContentItemDTO : INorneniaUri
    {
        #region Properties

        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public int ParentID { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string EID { get; set; }
        [DataMember]
        public string ConID { get; set; }
        [DataMember]
        public DateTime CreationDate { get; set; }
        [DataMember]
        public DateTime LastModifiedDate { get; set; }
        [DataMember]
        public int Order { get; set; }
        [DataMember]
        public int Version { get; set; }
        [DataMember]
        public Dictionary<string, ItemPropertyDTO> Properties { get; set; }
        [DataMember]
        public string NorneniaUriText { get; set; }        
       
        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentContentItemDTO"/> class.
        /// </summary>
        public DocumentContentItemDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentContentItemDTO"/> class.
        /// </summary>
        /// <param name="origItem">The orig item.</param>
        /// <param name="newID">The new identifier.</param>
        /// <param name="parentID">The parent identifier.</param>
        public DocumentContentItemDTO(IContent origItem, int newID, int parentID)
        {
            ID = newID;
            ParentID = parentID;
            Name = origItem.File.Name;
            ConID = origItem.ConId;
            CreationDate = origItem.CreationDate;
            LastModifiedDate = origItem.LastModifiedDate;
            Order = origItem.Order;
            Version = origItem.Version;

            // The capacity counts every user property value, including those skipped below, so it
            // can be larger than the number of entries actually stored.
            Properties = new Dictionary<string, ItemPropertyDTO>(origItem.UserProps.Values.Count);
            foreach (IDescValue drow in origItem.UserProps.Values)
            {
                // A property is kept only if it reports a value and that value is non-null. Other
                // properties are left out of the dictionary rather than stored as empty entries.
                if (drow.HasValue)
                {
                    if (drow.Value != null)
                    {
                        // Add throws if two kept properties share a name, so names must be unique
                        // within UserProps.
                        Properties.Add(drow.Name, new ItemPropertyDTO(new Nornenia.API.Result.ColumnValue(drow.Name, drow.Value), NorneniaWCF.nextID++, ID));
                    }
                }
            }

            // The text is the protocol constant, then the TPCe_CTL segment, a colon and ConID. A
            // null ConID leaves nothing after the colon.
            NorneniaUriText = NorneniaUri.NORNENIA_URI_PROTOCOL + Archive.NorneniaUri.TPCe_CTL + ":" + ConID;
        }

        #endregion Constructor        
    }
}

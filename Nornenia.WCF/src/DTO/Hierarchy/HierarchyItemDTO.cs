/*
 * Copies one folder row into a DTO: its name comes from the row's node column, and every column
 * value is turned into property DTOs that carry this item's ID as parent.
 */
using Nornenia.API.Result;
using Nornenia.WCF.DTO.Shared;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.WCF.DTO.Hierarchy;

using ItemProperties = Dictionary<string, ItemPropertyDTO>;

[DataContract]
public class HierarchyItemDTO : INorneniaUri
{
    public HierarchyItemDTO()
    {
    }
    public HierarchyItemDTO(ItemRow origItem, int newID, int parentID)
    {
        this.ID = newID;
        this.ParentID = parentID;
        this.Name = origItem.Properties[origItem.NodeColumnName].ToString();
        this.NorneniaUriText = origItem.TextUri;
        this.Properties = new ItemProperties();
        foreach (ColumnValue value in origItem.Properties.Values)
            Properties.Add(value.Name, new ItemPropertyDTO(value, NorneniaWCF.idIncrementer++, ID));

        this.UserProperties = new List<ItemPropertyDTO>();
        // The same values are copied again into a list, each with a fresh ID: with three values
        // and the counter at 11, the dictionary entries get 11 to 13 and the list entries 14 to
        // 16.
        foreach (ColumnValue value in origItem.Properties.Values)
            this.UserProperties.Add(new ItemPropertyDTO(value, NorneniaWCF.idIncrementer++, ID));
    }

    [DataMember]
    public int ID
    {
        get; set;
    }
    [DataMember]
    public int ParentID
    {
        get; set;
    }
    [DataMember]
    public bool HasDocumentLevel
    {
        get; set;
    }
    [DataMember]
    public string Name
    {
        get; set;
    }
    [DataMember]
    public List<ItemPropertyDTO> UserProperties
    {
        get; set;
    }
    [DataMember]
    public ItemProperties Properties
    {
        get; set;
    }
    [DataMember]
    public string NorneniaUriText
    {
        get; set;
    }
}

/*
 * Small data contracts shared by the DTOs: an ID-linked property, a string pair and a named ID.
 */
using Nornenia.API.Result;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.WCF.DTO.Shared;

#region Property

[DataContract]
public class ItemPropertyDTO
{
    public ItemPropertyDTO()
    {
    }
    /// <summary>
    /// As with the other DTOs, the caller supplies the new ID and the owner's ID as ParentID.
    /// </summary>
    public ItemPropertyDTO(ColumnValue origItem, int newID, int parentID)
    {
        this.ID = newID;
        this.ParentID = parentID;
        this.Name = origItem.Name;
        // The value is stored as its ToString text, so the original type of the cell is lost.
        this.Value = origItem.Value.ToString();
    }
    [DataMember]
    public int ID { get; set; }
    [DataMember]
    public int ParentID { get; set; }
    [DataMember]
    public string Name { get; set; }
    [DataMember]
    public string Value { get; set; }
}
#endregion

#region General
[DataContract]
public class KeyValuePair
{
    public KeyValuePair()
    {
    }

    [DataMember]
    public string Key { get; set; }

    [DataMember]
    public string Value { get; set; }
}

[DataContract]
public class NameId<T>
{
    public NameId(string name, T id)
    {
        this.Name = name;
        this.Id = id;
    }

    public NameId()
    {
    }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public T Id { get; set; }

    /// <summary>
    /// For example, Name "Root" and Id 5 format as Name: Root, Id: 5.
    /// </summary>
    public override string ToString()
    {
        return string.Format("Name: {0}, Id: {1}", Name, Id);
    }
}
#endregion

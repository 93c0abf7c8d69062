/*
 * Copies one grid column definition into a serializable column that keeps the owning folder's ID
 * as ParentID.
 */
using Nornenia.API.Result;
using SearchBoxCommon;
using System;
using System.Runtime.Serialization;

namespace Nornenia.WCF.DTO.Hierarchy;

[DataContract]
public class ItemGridColumnDTO
{
    public ItemGridColumnDTO()
    {
    }
    public ItemGridColumnDTO(GridColumn3 oldColumn, int newID, int parentID)
    {
        this.ID = newID;
        this.ParentID = parentID;
        this.RepositoryFieldID = oldColumn.RepositoryFieldID;
        this.Name = oldColumn.DataField;
        this.Caption = oldColumn.Caption;
        // The alignment is mapped by name, ignoring case, from the source enum to CellAlign; a
        // name that CellAlign lacks makes Enum.Parse throw ArgumentException, so no column DTO is
        // built.
        this.Align = (CellAlign)Enum.Parse(typeof(CellAlign), oldColumn.Align.ToString(), true);
        this.Hidden = oldColumn.Hidden;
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
    public int RepositoryFieldID
    {
        get; set;
    }
    [DataMember]
    public string Name
    {
        get; set;
    }
    [DataMember]
    public string Caption
    {
        get; set;
    }
    [DataMember]
    public CellAlign Align
    {
        get; set;
    }
    [DataMember]
    public bool Hidden
    {
        get; set;
    }
}

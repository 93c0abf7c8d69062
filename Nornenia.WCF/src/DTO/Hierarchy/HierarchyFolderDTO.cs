/*
 * Builds the serializable view of one hierarchy folder: each row of the folder result becomes a
 * HierarchyItemDTO and, when a result format is given, each grid column becomes an
 * ItemGridColumnDTO, all pointing back to this folder's ID. The ID counter is also advanced inside
 * the item constructor, so numbering depends on the order of these loops.
 */
using Nornenia.API.Result;
using Nornenia.WCF.DTO.Shared;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SearchBoxCommon;

namespace Nornenia.WCF.DTO.Hierarchy;

[DataContract]
public class HierarchyFolderDTO : INorneniaUri
{
    public HierarchyFolderDTO()
    {
    }
    /// <summary>
    /// IDs come from the shared counter NorneniaWCF.idIncrementer in build order: every item of the
    /// folder first, then every grid column.
    /// </summary>
    public HierarchyFolderDTO(FolderResult origFolderResult, ResultFormat3 origResultFormat, int newID)
    {
        this.ID = newID;
        this.NorneniaUriText = origFolderResult.ItemTextUri;
        this.Name = origFolderResult.RepositoryName;
        this.TotalItemCount = origFolderResult.TotalRowCount;
        this.Items = new List<HierarchyItemDTO>(origFolderResult.FolderItems.Count);
        foreach (ItemRow origItem in origFolderResult.FolderItems)
            this.Items.Add(new HierarchyItemDTO(origItem, NorneniaWCF.idIncrementer++, this.ID) { HasDocumentLevel = origFolderResult.HasDocumentLevel });
        // Without a result format GridColumns stays null rather than an empty list.
        if (origResultFormat is not null)
        {
            this.GridColumns = new List<ItemGridColumnDTO>(origResultFormat.GridColumns.Count);
            foreach (GridColumn3 origColumn in origResultFormat.GridColumns.Cast<GridColumn3>())
                this.GridColumns.Add(new ItemGridColumnDTO(origColumn, NorneniaWCF.idIncrementer++, this.ID));
        }
    }

    [DataMember]
    public int ID
    {
        get; set;
    }
    [DataMember]
    public string Name
    {
        get; set;
    }
    [DataMember]
    public long TotalItemCount
    {
        get; set;
    }
    [DataMember]
    public List<HierarchyItemDTO> Items
    {
        get; set;
    }
    [DataMember]
    public List<ItemGridColumnDTO> GridColumns
    {
        get; set;
    }
    [DataMember]
    public int[] GroupColumns
    {
        get; set;
    }
    [DataMember]
    public string NorneniaUriText
    {
        get; set;
    }

}

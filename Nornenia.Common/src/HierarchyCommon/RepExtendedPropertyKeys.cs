using System;
using System.Diagnostics.CodeAnalysis;

namespace HierarchyCommon
{
    /// <summary>
    /// This enum describes the predefined extended property keys used in Nornenia.
    /// Please notice the following:
    /// 1) The names of the keys are put literally into the xml files that describe searches. By changing the names, they will therefore break backwards compatibility.
    /// 2) One way to get around this is to write the original name as [XmlEnum("<name>")] next to your key.
    /// 3) If you add any more keys, all the methods toKeyIds/FromKeyIds needs to be changed so these can be serialized.
    /// </summary>
    [Serializable]
    public enum RepExtendedPropertyKeys
    {
        /// <summary>
        /// The sortorder
        /// </summary>
        sortorder = 0,
        /// <summary>
        /// The sortorder direction
        /// </summary>
        sortorder_direction = 1,
        /// <summary>
        /// The search check ACL parameter key
        /// </summary>
        search_checkacl = 2,
        /// <summary>
        /// The search ACL query parameter key
        /// </summary>
        search_aclquery = 3,
        /// <summary>
        /// The search check permission parameter key
        /// </summary>
        search_checkpermission = 4,
        /// <summary>
        /// The search search unique folders parameter key
        /// </summary>
        search_uniquefolders = 5,
        /// <summary>
        /// The hint parameter key
        /// </summary>
        search_hint = 6,
        /// <summary>
        /// The showCount parameter key
        /// </summary>
        showCount = 7,

        /// <summary>
        /// Values are kept stable and contiguous; new keys take the next number after the last one.
        /// </summary>
        docBasketItemName = 8,
        chooseDocBasketItemName = 9,
        customurl = 10,
        titlebarDescField = 11,
        wildcard = 12,
        sapRepositoryNames = 13,

        /// <summary>
        /// search_overrideancestorhint
        /// </summary>
        search_overrideancestorhint = 14,

        /// <summary>
        /// search_useexistindocsubselect
        /// </summary>
        search_useexistindocsubselect = 15,

        /// <summary>
        /// search_usepreprocessedgroupid
        /// </summary>
        search_usepreprocessedgroupid = 16,

        /// <summary>
        /// These names are written into search xml files, so renaming them breaks saved searches
        /// unless the old name is kept with XmlEnum.
        /// </summary>
        ShowAsDropDown = 17,
        OpenPopupOnEnter = 18,
        VisibleDropDownRows = 19,

        // Used by RepositoryDB: the phase in which a repository's
        // query is built (e.g. "Preprocessed1").
        QueryCreationPhase = 20,
        // Used by the search box module: sort column, sort direction and
        // contains-search setting of a lookup table.
        SortColumn = 21,
        SortDirection = 22,
        ContainsSearch = 23,
        // Used by the search engine; the numbers are this project's own.
        DocMgmtUseObjAcl = 24,
        SearchBehaviour = 25,
        UseAltDocumentTablePermission = 26,
        UseChildLevelId = 27

    }

}

/*
 * Builds the column list of a search query for one hierarchy level, along with a string of table
 * aliases and maps that tie the selected columns to their positions. It first emits the level's
 * ACL id column, chosen by the repository security mode. Unless parent levels are skipped or a
 * WebDAV search runs, it then adds a key and a caption column for each ancestor level between the
 * root's folder level and this one. Document repositories next get their built-in document fields,
 * and the level's own repository fields follow; a WebDAV search instead gets the primary keys, an
 * id column and an OBJECTID column. A running counter seeded by the caller numbers the columns,
 * the SQLFieldInfo entries record it and its final value is returned, while the SELECT text and
 * the aliases go back through the out and ref parameters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HierarchyCommon;
using wpcommon;
using Nornenia.Common;
using Nornenia.API;
using HierarchyModule;
using SearchBoxCommon;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System.Xml.Xsl;
using Nornenia.Archive;
using Nornenia.Archive.API;
using log4net;
using System.Linq;
using System.Web;



namespace workplace.searchenginemodule
{
    public partial class Searcher
    {

        /// <summary>
        /// Both maps are created anew on each call, so they describe only this level, while FROM is
        /// extended rather than replaced. deletedTable switches every alias to the delete-table
        /// form, mostly the bare column name instead of column name, double quote and level id.
        /// </summary>
        private Int32 BuildSearchQuery
            (
                Repository iRepository,
                out string SELECT,
                out Dictionary<string, SQLFieldInfo> searchFields,
                out Dictionary<string, SQLFieldInfo> colnameMap,
                HierarchyLevel aLevel,
                HierarchyLevel searchDocumentx,
                bool isHierarchicalSecurity,
                Int32 tc,
                bool Added_Hierarchy,
                ref string FROM,
                bool skipParentLevels,
                bool deletedTable
            )

        {
            searchFields = new Dictionary<string, SQLFieldInfo>();
            colnameMap = new Dictionary<string, SQLFieldInfo>();
            StringBuilder sbSelect = new StringBuilder();
            StringBuilder sbFrom = new StringBuilder();
            // counter holds the position of the latest emitted column; with tc = 10 it becomes 11
            // once the ACL column is added.
            int counter = tc;
            string fieldWithAlias = "";
            if (deletedTable)
            {
                fieldWithAlias = DeleteTableAlias + (aLevel as HierarchyLevelInfo).LevelID.ToString();
            }
            else
            {
                fieldWithAlias = WpcommonStrings.norneniaTablePrefix + (aLevel as HierarchyLevelInfo).LevelID.ToString();
            }


            // The ACL column is read as is under hierarchical security, for a non-fulltext search
            // whose level lies above the searched document level, and in the NotSecured and
            // SingleACL_User modes.
            if (isHierarchicalSecurity || (!IsFulltext && (aLevel as HierarchyLevelInfo).Level < (searchDocumentx as HierarchyLevelInfo).Level)
                || iRepository.SecurityMode == RepositorySecurityMode.NotSecured || iRepository.SecurityMode == RepositorySecurityMode.SingleACL_User)
                sbSelect.Append(string.Format(" {0}.PAMHIERARCHYACLID, ", fieldWithAlias));
            else if (iRepository.SecurityMode == RepositorySecurityMode.SingleACL)
            {
                // In single-ACL mode no column is read: the repository's default ACL id is
                // selected as a constant under the PAMHIERARCHYACLID alias, so every row carries
                // the same ACL.
                sbSelect.Append(string.Format(" {0} as \"PAMHIERARCHYACLID\", ", iRepository.defaultACLID, fieldWithAlias));

            }
            else if (iRepository.SecurityMode == RepositorySecurityMode.ACLColumn)
            {
                sbSelect.Append(string.Format(" {0}.\"PAMHIERARCHYACLID\", ", fieldWithAlias));
            }
            else
            {

                // In the remaining modes the column is qualified by the level name when the
                // repository has its own ACL id column, and by the level's permission table alias
                // otherwise.
                if ((aLevel as HierarchyLevelInfo).Repository.AclIdColumnExists)
                    sbSelect.Append(string.Format(@" {0}.""PAMHIERARCHYACLID"", ", aLevel.LevelName,
                        fieldWithAlias));
                else
                    sbSelect.Append(string.Format(@" {0}.""PAMHIERARCHYACLID"", ", aLevel.PermissionTableAlias, fieldWithAlias));
            }
            // The prefix is written before the first alias only when FROM already has content;
            // with a null or empty FROM the alias string begins with the alias itself.
            if (!String.IsNullOrEmpty(FROM))
            {
                sbFrom.Append(WpcommonStrings.norneniaTablePrefix);
            }
            sbFrom.Append(fieldWithAlias);
            // Position for the ACL column just emitted.
            counter++;

            // Ancestor columns are left out when the caller skips parent levels or a WebDAV search
            // runs.
            if (!skipParentLevels)
            {
                if (!WebDavSearch)
                {
                    //ROOT-ból kiindulva add hozzá minden on a szintet amit meg kell őrizní a listában.

                    HierarchyLevel secondLastLevel = HierarchyModule.HierarchyModule.GetServices().GetRootHierarchyLevel((aLevel as HierarchyLevelInfo).HierarchyID).FolderLevel;
                    // Walks down from the root's folder level through FolderLevel until aLevel is
                    // reached, so aLevel must lie on that chain and is not emitted here. With tc =
                    // 0 and aLevel two FolderLevel steps below the root, one ancestor is visited:
                    // its key gets position 2 and its caption position 3.
                    while (secondLastLevel != aLevel)
                    {

                        // Each ancestor uses two positions, one for its key column and one for its
                        // caption column.
                        counter++;
                        if (deletedTable)
                        {
                            fieldWithAlias = (secondLastLevel as HierarchyLevelInfo).Repository.FirstPrimaryKey.ColumnName + (secondLastLevel as HierarchyLevelInfo).LevelID.ToString();
                        }
                        else
                        {
                            fieldWithAlias =
                                (secondLastLevel as HierarchyLevelInfo).Repository.FirstPrimaryKey.ColumnName + @"""" + (secondLastLevel as HierarchyLevelInfo).LevelID.ToString();
                        }
                        // Selects the ancestor's first primary key column from the table aliased
                        // by that ancestor's level id.
                        sbSelect.Append(string.Format(@" {0}.""{1}"" as {2}, ",
                            (secondLastLevel as HierarchyLevelInfo).LevelID,
                            (secondLastLevel as HierarchyLevelInfo).Repository.FirstPrimaryKey.ColumnName,
                            fieldWithAlias));

                        sbFrom.Append(WpcommonStrings.norneniaTablePrefix);
                        sbFrom.Append(fieldWithAlias);


                        // abc serves only as the colnameMap key; it contains the current position,
                        // which differs for every column, so keys stay distinct within one call.
                        string abc = string.Format(@"{0}.""{1}"" as {2}",
                            (secondLastLevel as HierarchyLevelInfo).Repository
                                .FirstPrimaryKey.ColumnName,
                            (secondLastLevel as HierarchyLevelInfo).LevelID, counter);
                        
                        // The key entry carries the key column's data type and the ancestor's
                        // level id; its fourth flag is true, unlike the caption entry below.
                        colnameMap.Add(abc, new SQLFieldInfo((secondLastLevel as HierarchyLevelInfo).Repository.FirstPrimaryKey.ColumnName, counter, false, false, true, true,
                            ((secondLastLevel as HierarchyLevelInfo).Repository.FirstPrimaryKey as RepositoryField).DataType, (secondLastLevel as HierarchyLevelInfo).LevelID, false));


                        counter++;
                        if (deletedTable)
                        {
                            fieldWithAlias = (secondLastLevel as HierarchyLevelInfo).ResultFormat.NodeCaptionColumnname + (secondLastLevel as HierarchyLevelInfo).LevelID.ToString();
                        }
                        else
                        {
                            fieldWithAlias =
                                (secondLastLevel as HierarchyLevelInfo).ResultFormat.NodeCaptionColumnname + @"""" +
                                (secondLastLevel as HierarchyLevelInfo).LevelID.ToString();
                        }
                        // When the caption column is the primary key column, the alias would equal
                        // the key alias emitted just above, so a suffix keeps the two select
                        // aliases apart.
                        if (string.Equals((secondLastLevel as HierarchyLevelInfo).Repository.FirstPrimaryKey.ColumnName,
                                (secondLastLevel as HierarchyLevelInfo).ResultFormat.NodeCaptionColumnname, StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldWithAlias += "_caption";
                        }
                        sbSelect.Append(string.Format(@" {0}.""{1}"" as {2}, ",
                           (secondLastLevel as HierarchyLevelInfo).LevelID,
                           (secondLastLevel as HierarchyLevelInfo).ResultFormat.NodeCaptionColumnname,
                           fieldWithAlias));

                        sbFrom.Append(WpcommonStrings.norneniaTablePrefix);
                        sbFrom.Append(fieldWithAlias);
                        abc = string.Format(@"{0}.""{1}"" as {2}",
                            (secondLastLevel as HierarchyLevelInfo).ResultFormat.NodeCaptionColumnname,
                            (secondLastLevel as HierarchyLevelInfo).LevelID, counter);
                        
                        // The caption entry stores the primary key column name, not the caption
                        // column, and always has the STRING type.
                        colnameMap.Add(abc, new SQLFieldInfo((secondLastLevel as HierarchyLevelInfo).Repository.FirstPrimaryKey.ColumnName,
                            counter, false, false, true, false, FieldType.STRING, (secondLastLevel as HierarchyLevelInfo).LevelID, false));
                        
                        // Move one level down toward aLevel.
                        secondLastLevel = secondLastLevel.FolderLevel;
                    }
                }
            }





            // **** DocumentMetas-ból kell mezőket kiválasztani

            if (iRepository.repositoryObjectType == RepositoryObjectType.Document || iRepository.repositoryObjectType == RepositoryObjectType.LibraryDocument)
            {
                // Position for the object id column of document repositories.
                counter++;
                if (deletedTable)
                {
                    fieldWithAlias = WpcommonStrings.DeleteTableAlias + (aLevel as HierarchyLevelInfo).LevelID.ToString();
                }
                else
                {
                    fieldWithAlias = WpcommonStrings.norneniaTablePrefix + (aLevel as HierarchyLevelInfo).LevelID.ToString();
                }

                // Plain documents, and any level under hierarchical security, get a constant '0'
                // instead of a real OBJECTID value.
                if (iRepository.repositoryObjectType == RepositoryObjectType.Document || isHierarchicalSecurity)
                    sbSelect.Append(string.Format(@" '0' as ""{0}"", ", fieldWithAlias));
                else
                    sbSelect.Append(string.Format(@" {0}.""OBJECTID"" as OBJECTID, ", (aLevel as HierarchyLevelInfo).LevelID, fieldWithAlias));

                sbFrom.Append(WpcommonStrings.norneniaTablePrefix);
                sbFrom.Append(fieldWithAlias);

                // Emits the built-in document fields in the order of BuiltInDocFields.
                foreach (string buildInMap in BuiltInDocFields)
                {
                    // Under Added_Hierarchy only Filename and Title are emitted; the other
                    // built-ins are skipped and take no position.
                    if (Added_Hierarchy && buildInMap != DocumentFields.Filename.ToString() && buildInMap != DocumentFields.Title.ToString()) continue;
                    
                    if (deletedTable)
                    {
                        fieldWithAlias = buildInMap;
                    }
                    else
                    {
                        fieldWithAlias = buildInMap + @"""" + (aLevel as HierarchyLevelInfo).LevelID.ToString();
                    }

                    // A missing creator id column, or hierarchical security, yields a constant '0'
                    // in place of the value.
                    if ((buildInMap == DocumentFields.CreatorId.ToString() && !iRepository.docCreatorIdColumnExists) || isHierarchicalSecurity)
                    {
                        sbSelect.Append(string.Format(@" '0' as ""{0}"", ", fieldWithAlias));
                    }
                    else if (buildInMap == DocumentFields.Filesize.ToString())
                    {
                        // Filesize is read only when the hierarchy is indexed for fulltext, and is
                        // a constant '0' otherwise.
                        if (HierarchyModule.HierarchyModule.GetServices().GetHierarchy((aLevel as HierarchyLevelInfo).HierarchyID).indexForFulltext == HierarchyInfo.FtIndex.Indexed)
                        {
                            if (iRepository.repositoryObjectType != RepositoryObjectType.Document)
                            {
                                // Outside plain documents the value is read through Oracle's
                                // DBMS_LOB.SUBSTR, which returns at most the first 4000 characters
                                // of the LOB.
                                sbSelect.Append(string.Format(@" DBMS_LOB.SUBSTR({0}.""{1}"",4000) as {2}, ", (aLevel as HierarchyLevelInfo).LevelID, buildInMap, fieldWithAlias));
                            }
                            else
                            {
                                sbSelect.Append(string.Format(@" {0}.""{1}"" as {2}, ", (aLevel as HierarchyLevelInfo).LevelID, buildInMap, fieldWithAlias));
                            }
                        }
                        else
                        {
                            sbSelect.Append(string.Format(@" '0' as ""{0}"", ", fieldWithAlias));
                        }                            
                    }
                    else if (buildInMap == DocumentFields.Title.ToString())
                    {
                        // For non-Document repositories the Title alias is filled from the level's
                        // ID column, not from a Title column.
                        if (iRepository.repositoryObjectType != RepositoryObjectType.Document)
                        {
                            sbSelect.Append(string.Format(@" DBMS_LOB.SUBSTR({0}.""{1}"",4000) as {2}, ", (aLevel as HierarchyLevelInfo).LevelID, "ID", fieldWithAlias));
                        }
                        else
                        {
                            sbSelect.Append(string.Format(@" {0}.""{1}"" as {2}, ", (aLevel as HierarchyLevelInfo).LevelID, buildInMap, fieldWithAlias));
                        }
                    }
                    else if (buildInMap == DocumentFields.Filename.ToString())
                    {
                        if (iRepository.repositoryObjectType != RepositoryObjectType.Document)
                        {
                            sbSelect.Append(string.Format(@" DBMS_LOB.SUBSTR({0}.""{1}"",4000) as {2}, ", (aLevel as HierarchyLevelInfo).LevelID, buildInMap, fieldWithAlias));
                        }
                        else
                        {
                            sbSelect.Append(string.Format(@" {0}.""{1}"" as {2}, ", (aLevel as HierarchyLevelInfo).LevelID, buildInMap, fieldWithAlias));
                        }
                    }
                    else
                    {
                        // Every other built-in is read directly from the level's table under the
                        // level-specific alias.
                        sbSelect.Append(string.Format(@" {0}.""{1}"" as {2}, ", (aLevel as HierarchyLevelInfo).LevelID, buildInMap, fieldWithAlias));
                    }

                    sbFrom.Append(WpcommonStrings.norneniaTablePrefix);
                    sbFrom.Append(fieldWithAlias);
                    // Built-ins take a position without a map entry, so later fields are numbered
                    // after them.
                    counter++;
                }
            }

            // A normal search selects repository fields by relevance; a WebDAV search only selects
            // keys and identifiers.
            if (!WebDavSearch)
            {
                foreach (RepositoryField rf in iRepository.repositoryFieldList)
                {
                    // The upper-cased name is used for the comparisons with built-in names and
                    // with the ACL column name.
                    string columnName = rf.ColumnName.ToUpper();
                    bool isCaption = string.Equals((aLevel as HierarchyLevelInfo).ResultFormat.NodeCaptionColumnname, rf.ColumnName, StringComparison.InvariantCultureIgnoreCase);
                     // A field is taken if Added_Hierarchy is set, or if it is a DB column shown
                     // in the level's grid, the caption column, a primary key or a built-in
                     // document field.
                     if (Added_Hierarchy ||
                        (aLevel as HierarchyLevelInfo).ResultFormat.GridColumns.FirstOrDefault(p => (p.FieldType == GridColumn.FieldTypes.DBColumn && string.Equals(p.DBColumnProperties.DBColumnName, rf.ColumnName, StringComparison.InvariantCultureIgnoreCase))) != null
                        || isCaption || rf.IsPrimaryKey || BuiltInDocFields.FirstOrDefault(p => p == columnName) != null)
                    {
                        // The ACL column was already emitted at the start of the SELECT, so it is
                        // not emitted again.
                        if (iRepository.AclIdColumnExists && columnName == MISCEREFIELDS.PAMHIERARCHYACLID.ToString())
                        {
                            continue;
                        }
                        if (iRepository.repositoryObjectType == RepositoryObjectType.Document || iRepository.repositoryObjectType == RepositoryObjectType.LibraryDocument)
                        {
                            // Built-in fields were selected in the loop above, so they are not
                            // selected here.
                            if (BuiltInDocFields.FirstOrDefault(p => p == columnName) != null)
                            {
                                if (Added_Hierarchy)
                                    continue;
                                if (columnName == DocumentFields.Filesize.ToString() || columnName == DocumentFields.Doctype.ToString())
                                    continue;
                                // Position -1 marks a built-in field that has a searchFields entry
                                // but no position of its own, since its column was emitted above.
                                // Filesize and Doctype get no entry at all.
                                searchFields.Add(rf.ColumnName,
                                    new SQLFieldInfo(rf.ColumnName, -1, rf.Tokenize, rf.ExcludeFromFT,
                                        false, rf.IsPrimaryKey, rf.DataType, (aLevel as HierarchyLevelInfo).LevelID, false));
                                continue;
                            }
                            else if (Added_Hierarchy) // Egyebkent ha Nem BuiltIn, és hozzaadjuk a lista elejéhez akkor lehet, hogy nem kell kiválasztani a mezőt
                                continue;
                        }

                        // Each other field that is taken gets the next position, which its
                        // searchFields entry stores.
                        counter++;
                        if (deletedTable)
                        {
                            fieldWithAlias = rf.ColumnName;
                        }
                        else
                        {
                            fieldWithAlias = rf.ColumnName + @"""" + (aLevel as HierarchyLevelInfo).LevelID.ToString();
                        }


                        // Under hierarchical security the value is replaced by a constant '0' but
                        // keeps its alias and position.
                        if (isHierarchicalSecurity)
                        {
                            sbSelect.Append(string.Format(@" '0' as ""{0}"", ", fieldWithAlias));
                        }
                        else
                        {
                            sbSelect.Append(string.Format(@" {0}.""{1}"" as {2}, ", (aLevel as HierarchyLevelInfo).LevelID, rf.ColumnName, fieldWithAlias));
                        }
                        sbFrom.Append(WpcommonStrings.norneniaTablePrefix);
                        sbFrom.Append(fieldWithAlias);

                        // Dictionary.Add throws ArgumentException if a column name occurs twice in
                        // the field list.
                        searchFields.Add(rf.ColumnName,
                            new SQLFieldInfo(rf.ColumnName, counter, rf.Tokenize, rf.ExcludeFromFT,
                                isCaption, rf.IsPrimaryKey, rf.DataType, (aLevel as HierarchyLevelInfo).LevelID, false));
                    }
                }
            }
            else // WebDavSearch eseten másképp kezeljük
            {
                // Iroattartó esetén nincs id mezeje
                bool isRoot = (Hierarchy.HierarchyType == HierarchyType.Link && iRepository.AncestorRepositoryId == 0);
                // Root repositories of link hierarchies use the Ssz column as their id; all others
                // use ID.
                string columnName = isRoot ? "Ssz" : FolderFields.ID.ToString();
                RepositoryField rf = iRepository.repositoryFieldList.FirstOrDefault(p => string.Equals(p.ColumnName, columnName, StringComparison.InvariantCultureIgnoreCase));
                // The id column must exist in the repository field list, otherwise the search
                // fails with an ApplicationException.
                if (rf == null)
                {
                    throw new ApplicationException(string.Format("Nincs olyan oszlop a repozitoriban {0}", columnName));
                }

                // Each primary key gets its own position and an entry whose last flag is true,
                // like all WebDAV entries.
                foreach (RepositoryField r in iRepository.PrimaryKeys)
                {
                    counter++;
                    if (deletedTable)
                    {
                        fieldWithAlias = r.ColumnName;
                    }
                    else
                    {
                        fieldWithAlias = r.ColumnName + @"""" + (aLevel as HierarchyLevelInfo).LevelID.ToString();
                    }
                    sbSelect.Append(string.Format(@" {0}.""{1}"" as {2}, ", (aLevel as HierarchyLevelInfo).LevelID, r.ColumnName, fieldWithAlias));
                    sbFrom.Append(WpcommonStrings.norneniaTablePrefix);
                    sbFrom.Append(fieldWithAlias);
                    searchFields.Add(r.ColumnName,
                        new SQLFieldInfo(r.ColumnName, counter, r.Tokenize, r.ExcludeFromFT,
                            false, true, r.DataType, (aLevel as HierarchyLevelInfo).LevelID, true));


                }
                // Position for the id column added below.
                counter++;

                // id mezo hozzaadasa
                if (deletedTable)
                {
                    fieldWithAlias = FolderFields.ID.ToString();
                }
                else
                {
                    fieldWithAlias = FolderFields.ID.ToString() + @"""" + (aLevel as HierarchyLevelInfo).LevelID.ToString();
                }
                // The alias is always built from ID even when the selected column is Ssz, so the
                // id column has the same alias for root and non-root repositories.
                sbSelect.Append(string.Format(@" {0}.""{1}"" as {2}, ", (aLevel as HierarchyLevelInfo).LevelID, columnName, fieldWithAlias));
                // The OBJECTID column takes no position and gets no map entry.
                if (isRoot)
                {
                    // Root repositories take OBJECTID from a subquery chosen by database engine:
                    // the MSSQL form or the Oracle form.
                    if (ConfigurationFileManager.IsMSSQL)
                    {
                        sbSelect.Append(string.Format(@" ({0}) {1}, ", WebDavSqlGenerator.RootGroupQuery, "OBJECTID"));
                    }
                    else
                    {
                        sbSelect.Append(string.Format(@" ({0}) {1}, ", WebDavSqlGenerator.RootGroupQueryOracle, "OBJECTID"));
                    }

                }
                else if (iRepository.repositoryObjectType == RepositoryObjectType.Document)
                {
                    sbSelect.Append(string.Format(@" {0}.""OBJECTID"" as OBJECTID, ", (aLevel as HierarchyLevelInfo).LevelID));
                }
                else if (iRepository.repositoryObjectType == RepositoryObjectType.LibraryDocument)
                {
                    sbSelect.Append(string.Format(@" DBMS_LOB.SUBSTR({0}.""{1}"",4000) as {2}, ", (aLevel as HierarchyLevelInfo).LevelID, "ID", "OBJECTID"));
                }
                else
                {
                    // Other repository types take OBJECTID from the ID column qualified by the
                    // level name.
                    sbSelect.Append(string.Format(@" {0}.""{1}"" as OBJECTID, ", aLevel.LevelName, "ID", "OBJECTID"));
                }
                sbFrom.Append(WpcommonStrings.norneniaTablePrefix);
                sbFrom.Append(fieldWithAlias);
                // The id entry is keyed by the chosen column name, so for a root repository the
                // key is Ssz.
                searchFields.Add(columnName,
                    new SQLFieldInfo(rf.ColumnName, counter, rf.Tokenize, rf.ExcludeFromFT,
                        false, false, rf.DataType, (aLevel as HierarchyLevelInfo).LevelID, true));

            }

            // The FROM text gets the new aliases appended, and the returned counter is the
            // position of the last column that took one.
            SELECT = sbSelect.ToString();
            FROM = FROM + sbFrom.ToString();
            return counter;

        }
    
    }

}

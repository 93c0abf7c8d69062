/*
 * Imports archive and archive-unit definitions into the configuration service, and inserts or
 * updates repository rows in the database. ImportArchive either allocates a new archive id and
 * registers a new archive, or finds an existing archive by name and updates its tenant. It may
 * then set the tenant's default archive, and it writes the id back onto the component.
 * ImportArchiveUnit finds the unit by name inside its archive and either synchronizes its tables
 * or creates it. InsertRepository writes the repository row, reads the generated key and builds
 * permission objects from it; UpdateRepository rewrites the row by id. Database calls here take
 * the caller's connection and transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using HierarchyCommon;
using Nornenia.Archive.Config.Client;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using workplace.AccessControlCommon;
using Cryptography;
using wpcommon;

namespace RepositoryDB
{
    public partial class DataAccess : IRepositoryDataAccess2
    {
        /// <summary>
        /// Resolves pA to a configured archive. When CreateArchive is set a new archive is built
        /// from the import arguments; otherwise it is looked up by name. On return pA.ID holds the
        /// archive id.
        /// </summary>
        public void ImportArchive(DBConnectionLogger con, IDbTransaction trans, string schema, Nornenia.API.Loader.NorneniaArchiveComponent pA, LoaderImportArguments loaderImportArguments)
        {
            var archives = loaderImportArguments.ConfigurationService.GetArchives();
            Archive archive = null;
            if (loaderImportArguments.CreateArchive)
            {
                short arcId = 0;
                // The new id fills the lowest gap in the existing ids. Ids 1,2,4 give the range
                // 1..4, so 3 is missing and chosen; ids 1,2,3 leave no gap. With no configured
                // archives First() throws, so creation needs at least one existing archive.
                var highestArchIdList = archives.Select(x => (int)x.Id).ToList();
                var highestArchIdOrderedList = highestArchIdList.OrderBy(x => x).ToList();
                var range = Enumerable.Range(highestArchIdOrderedList.First(), highestArchIdOrderedList.Last() - highestArchIdOrderedList.First() + 1);
                var missingArchIdList = range.Except(highestArchIdOrderedList).ToList();
                if (missingArchIdList != null && missingArchIdList.Count > 0)
                {
                    arcId = (short)missingArchIdList.First();
                }
                else
                {
                    // No gap exists, so the id is one past the highest. For ids 1,2,3 this gives
                    // 4.
                    arcId = (short)(archives.Max(x => x.Id) + 1);
                }

                // Stores the chosen id on the arguments before the archive is registered, so the
                // arguments carry the new id.
                loaderImportArguments.SetArchiveId(arcId);
                // The password kept on the archive is the decrypted form of ArchiveDBPassWord. The
                // DB type comes from the configuration file rather than from the arguments.
                archive = new Archive()
                {
                    Id = arcId,
                    Name = pA.Name,
                    DBConnectionString = loaderImportArguments.ArchiveDBConnectionString,
                    DBPassWord = RijndaelSimple.Decrypt(loaderImportArguments.ArchiveDBPassWord),
                    DBSchema = loaderImportArguments.ArchiveDBSchema,
                    DBType = ConfigurationFileManager.NorneniaDbType,
                    TenantId = pA.TenantId,
                    HybridStoreTenant = loaderImportArguments.HybridStoreTenant,
                    HybridStoreUrl = loaderImportArguments.HybridStoreUrl
                };
                loaderImportArguments.ConfigurationService.AddArchive(archive);
            }
            else
            {
                // Name matching ignores case, and the first match wins. If nothing matches,
                // archive stays null and the check below throws.
                archive = archives.FirstOrDefault(a => string.Equals(a.Name, pA.Name, StringComparison.InvariantCultureIgnoreCase));
                if (archive != null)
                {
                    // The tenant from the imported component overrides the configured one, and
                    // ChangeArchive persists the change. In both branches archive.TenantId
                    // therefore equals pA.TenantId.
                    archive.TenantId = pA.TenantId;
                    loaderImportArguments.ConfigurationService.ChangeArchive(archive);
                }
            }

            // Only the lookup branch can reach this with null, because the creation branch always
            // assigns an archive.
            if (archive == null)
            {
                throw new ApplicationException("Archive: " + pA.Name + " not found in configuration.");
            }

            // && binds tighter than ||, so the inner group reads (TenantId > 1 and TenantArchive)
            // or Archive. Both outer conditions must also hold: CreateGSR is off and no default
            // archive is set. Example: an Archive component qualifies for any tenant, while a
            // TenantArchive component qualifies only when TenantId is 2 or more.
            if (!loaderImportArguments.CreateGSR && loaderImportArguments.DefaultTenantArchiveId == 0 && (loaderImportArguments.TenantId > 1 && loaderImportArguments.CurrentDefaultComponentId == Nornenia.API.Loader.SystemComponentId.TenantArchive
                || loaderImportArguments.CurrentDefaultComponentId == Nornenia.API.Loader.SystemComponentId.Archive))
            {
                // Written through the caller's transaction, so it commits or rolls back together
                // with the rest of the import.
                Tenant.UpdateDefaultArchiveId(archive.TenantId, archive.Id, con, trans);
            }

            pA.ID = archive.Id;
        }

        /// <summary>
        /// Unlike ImportArchive, the parent archive is found by pAU.ArchiveId, and a missing
        /// archive throws ApplicationException.
        /// </summary>
        public void ImportArchiveUnit(DBConnectionLogger con, IDbTransaction trans, string schema, NorneniaArchiveUnitComponent pAU, LoaderImportArguments loaderImportArguments)
        {
            string phyFile = Nornenia.Archive.Common.NorneniaArchiveConnect.ConfigFile;
            var archives = loaderImportArguments.ConfigurationService.GetArchives();
            Archive archive = null;
            archive = archives.FirstOrDefault(a => a.Id == pAU.ArchiveId);
            if (archive == null)
            {
                throw new ApplicationException(string.Format("Archive not found of archiveid: {0}", pAU.ArchiveId));
            }

            var archUnitList = loaderImportArguments.ConfigurationService.GetUnits(archive.Id);

            var archiveObj = Nornenia.Archive.Common.NorneniaArchiveConnect.GetNorneniaArchiveAnonymous();

            bool exists = false;
            // A null unit list is treated as empty, which sends the unit to creation.
            foreach (var archUnit in archUnitList ?? new Archive.Unit[0])
            {
                if (string.Equals(archUnit.Name, pAU.Name,  StringComparison.InvariantCultureIgnoreCase))
                {
                    // Matching is by case-insensitive name, and the existing unit's id is copied
                    // onto the component.
                    pAU.ID = archUnit.Id;
                    exists = true;
                    break;
                }
            }
            if (exists)
            {
                // An existing unit only gets its tables synchronized, against the archive's
                // DBSchema rather than the schema parameter. The method then returns without
                // creating anything.
                SynchronizeUnitTables(archive, con, trans, archive.DBSchema, pAU, loaderImportArguments);
                return;
            }
            // The result of CreateArchiveUnit is converted to Int16. Convert.ToInt16 throws
            // OverflowException for values outside the short range.
            pAU.Id = Convert.ToInt16(CreateArchiveUnit(archiveObj, loaderImportArguments.ConfigurationService, archive, con, trans, pAU, loaderImportArguments));
        }
        
        /// <summary>
        /// Inserts new repository into database 
        /// </summary>
        /// <param name="Connection">Database connection</param>
        /// <param name="transaction">Database transaction</param>
        /// <param name="schema">schema name that gives in the configuration.xml</param>
        /// <param name="rep">the Repository to insert into the database</param>
        /// <param name="loaderImportArguments">import arguments used to resolve the archive name</param>
        /// <returns>the number of rows affected</returns>
        private int InsertRepository(DBConnectionLogger Connection, IDbTransaction transaction, string schema, Repository rep, LoaderImportArguments loaderImportArguments)
        {
            // Keys are column names in the repository table, and each value becomes an insert
            // parameter.
            Dictionary<string, object> insertValuesRep = new Dictionary<string, object>();
            insertValuesRep.Add("repositoryname", rep.repositoryName);
            insertValuesRep.Add("createdby", rep.owner);
            insertValuesRep.Add("description", rep.description);
            insertValuesRep.Add("tablename", rep.tableName);
            insertValuesRep.Add("repositoryobjecttype", rep.repositoryObjectType.ToString());
            insertValuesRep.Add("archiveunitid", rep.archiveUnitID);
            if (loaderImportArguments != null)
            {
                // When import arguments are given, the archive name is taken from the
                // configuration by archiveID, overwriting rep.archive.
                var archive = loaderImportArguments.ConfigurationService.GetArchiveById(rep.archiveID);
                rep.archive = archive.Name;
            }
            insertValuesRep.Add("archivename", rep.archive);
            insertValuesRep.Add("showclassification", rep.showClassification);
            insertValuesRep.Add("internalid", rep.InternalID);
            insertValuesRep.Add("componentid", rep.ComponentID);
            insertValuesRep.Add("securitymode", rep.SecurityMode);
            insertValuesRep.Add("guid", rep.GUID);
            insertValuesRep.Add("archiveid", rep.archiveID);
            // Empty strings and a zero ancestor id are stored as database NULL, not as empty or
            // zero values.
            if (!string.IsNullOrEmpty(rep.descTableName))
            {
                insertValuesRep.Add("destablename", rep.descTableName);
            }
            else
            {
                insertValuesRep.Add("destablename", DBNull.Value);
            }
            if (!string.IsNullOrEmpty(rep.owner))
            {
                insertValuesRep.Add("owner", rep.owner);
            }
            else
            {
                insertValuesRep.Add("owner", DBNull.Value);
            }
            if (rep.AncestorRepositoryId != 0)
            {
                insertValuesRep.Add("AncestorRepositoryId", rep.AncestorRepositoryId);
            }
            else
            {
                insertValuesRep.Add("AncestorRepositoryId", DBNull.Value);
            }
            insertValuesRep.Add("tenantid", rep.tenantId);


            // The schema is prepended with no separator, so any separator has to be part of schema
            // itself.
            using (DBCommandBuilderLogger.Insert insertIntoRep = Connection.CreateInsertLogger(transaction, string.Format("{0}repository", schema), insertValuesRep))
            {
                // Registers the output parameter for the generated key, which is read back after
                // Execute.
                insertIntoRep.SetAutoKeyParameter("@RepositoryID", DbType.Int32, 10);
                int lines = insertIntoRep.Execute();
                // The generated key, or 0 if none comes back, becomes rep.repositoryID. The
                // extended properties and the permission setup below depend on it.
                rep.repositoryID = Nornenia.DB.DBAccess.ConvertValue<int>(insertIntoRep.AutoKeyValue, 0);

                //Inserting the extended properties
                bool insertexpr = SaveExtendedProperties(Connection, transaction, schema, rep.repositoryID, rep.ExtendedProperty.GetExtendedProperies());            


                // CompleteKeyUnitIsolation repositories skip the translation link and the
                // permission setup. For them the method returns the insert's row count.
                if (rep.repositoryObjectType != RepositoryObjectType.CompleteKeyUnitIsolation)
                {
                    //If this repository is translated inserts the relationship between the repository 
                    if (rep.masterRepositoryID != 0)
                    {
                        lines = UpsertEntryValue(Connection, transaction, schema, rep.tableName, rep.masterRepositoryID, rep.archiveUnitID);
                    }

                    string listPermTable = string.Empty;
                    string listTriggerName = string.Empty;
                    string columnName = string.Empty;
                    string ex = string.Empty;
                    string realPermTableName = null;
                    if (!string.IsNullOrEmpty(rep.permissionTableName))
                    {
                        realPermTableName = rep.permissionTableName;
                    }



                    string destTablename = string.Empty;
                    // The permission target is tableName for tables and views, and descTableName
                    // for the description-based types. Any other type leaves it empty.
                    switch (rep.repositoryObjectType)
                    {
                        case RepositoryObjectType.Table:
                        case RepositoryObjectType.View:
                            destTablename = rep.tableName;
                            break;
                        case RepositoryObjectType.ViewGroup:
                        case RepositoryObjectType.CompleteKeyUnit:
                        case RepositoryObjectType.CompleteKeyUnitIsolation:
                        case RepositoryObjectType.CoreTable:
                            destTablename = rep.descTableName;
                            break;
                    }

                    // Preprocessed security builds its permission table from the repository alone.
                    // Every other mode builds a rule table keyed on the first primary key column,
                    // so rep.PrimaryKeys must hold at least one entry.
                    if (rep.SecurityMode == RepositorySecurityMode.Preprocessed)
                    {
                        lines = CreatePreprocessedPermTable(Connection, transaction, rep, ref ex);
                    }
                    else
                    {
                        lines = CreateRulePermTable(Connection, transaction, schema, rep.owner, destTablename,
                        rep.repositoryObjectType.ToString(), rep.PrimaryKeys[0].ColumnName, rep.IsView,
                        rep.classificationHierarchyID, rep.ComponentID, rep.SecurityMode, realPermTableName,
                        ref listPermTable, ref listTriggerName, ref columnName, ref ex);
                    }

                    //If we create the table, we save in the variable table, the name.
                    if (!string.IsNullOrEmpty(listPermTable))
                        if (!rep.PermTableList.Contains(listPermTable.ToUpper()))
                            rep.PermTableList.Add(listPermTable.ToUpper());

                    //Insert the trigger name in a variable in rep
                    if (!string.IsNullOrEmpty(listTriggerName))
                    {
                        // listTriggerName is treated as comma-terminated: "T1,T2," splits into T1,
                        // T2 and an empty tail, and the loop stops before the tail. Like
                        // permission tables, trigger names are upper-cased and recorded only once.
                        string[] trigNames = listTriggerName.Split(',');
                        for (int i = 0; i < trigNames.Length - 1; i++)
                            if (!rep.PermTriggerList.Contains(trigNames[i].ToUpper()))
                                rep.PermTriggerList.Add(trigNames[i].ToUpper());
                    }

                    //Get the column name in permview
                    if (!string.IsNullOrEmpty(columnName))
                        rep.ACLForeignKey = columnName;

                    // An error returned through ex is raised only after the collected names have
                    // been recorded on rep.
                    if (!string.IsNullOrEmpty(ex))
                        throw new Exception(ex);
                }

                // lines holds whichever step ran last: the permission creation, the translation
                // upsert, or else the insert itself.
                return lines;
            }
        }

        /// <summary>
        /// Rewrites the repository row identified by rep.repositoryID. Localization, the archive
        /// name and the extended properties are refreshed along the way.
        /// </summary>
        public int UpdateRepository(DBConnectionLogger connection, IDbTransaction transaction, string schema, Repository rep, LoaderImportArguments loaderImportArguments = null)
        {
            int rowsAffected = 0;

            // With custom localization on, the name is saved first and the returned GUID replaces
            // rep.GUID before the row is built.
            if (ConfigurationFileManager.CustomLocalization)
                rep.GUID = LocalizationUtilityDB.SaveLocalization(connection, transaction, rep.GUID, rep.repositoryName);

            Dictionary<string, object> insertValuesRep = new Dictionary<string, object>();
            insertValuesRep.Add("repositoryname", rep.repositoryName);
            insertValuesRep.Add("tablename", rep.tableName);
            insertValuesRep.Add("description", rep.description);
            insertValuesRep.Add("repositoryobjecttype", rep.repositoryObjectType.ToString());
            insertValuesRep.Add("archiveunitid", rep.archiveUnitID);
            // Without import arguments the archive name comes from an anonymous archive
            // connection; with them it comes from the configuration service.
            if (loaderImportArguments == null)
            {
                var iArchiveObj = Nornenia.Archive.Common.NorneniaArchiveConnect.GetNorneniaArchiveAnonymous();
                rep.archive = iArchiveObj.GetArchiveName(rep.archiveID);
            }
            else
            {
                var archive = loaderImportArguments.ConfigurationService.GetArchiveById(rep.archiveID);
                rep.archive = archive.Name;
            }

            insertValuesRep.Add("archivename", rep.archive);
            insertValuesRep.Add("showclassification", rep.showClassification);
            insertValuesRep.Add("internalid", rep.InternalID);
            insertValuesRep.Add("componentid", rep.ComponentID);
            insertValuesRep.Add("securitymode", rep.SecurityMode);

            if (rep.AncestorRepositoryId == 0)
            {
                insertValuesRep.Add("AncestorRepositoryId", DBNull.Value);
            }
            else
            {
                insertValuesRep.Add("AncestorRepositoryId", rep.AncestorRepositoryId);
            }
            insertValuesRep.Add("guid", rep.GUID);
            // Unlike the insert, an empty descTableName or owner is left out, so the stored column
            // keeps its value. createdby, tenantid and archiveid are never updated here, and
            // Status is written only by this method.
            if (!string.IsNullOrEmpty(rep.descTableName))
            {
                insertValuesRep.Add("destablename", rep.descTableName);
            }
            if (!string.IsNullOrEmpty(rep.owner))
            {
                insertValuesRep.Add("owner", rep.owner);
            }
            insertValuesRep.Add("Status", rep.Status);


            Dictionary<string, object> whereConditions = new Dictionary<string, object>();
            // Only the row with this repositoryID is updated, so the id must already be set.
            whereConditions.Add("repositoryID", rep.repositoryID);

            using (DBCommandBuilderLogger.Update updateRep = connection.CreateUpdateLogger(transaction, string.Format("{0}repository", schema), insertValuesRep, whereConditions))
            {
                rowsAffected = updateRep.Execute();
            }

            var extendedProperties = rep.ExtendedProperty.GetExtendedProperies();
            // Extended properties are saved only when the collection is non-null.
            if (extendedProperties != null)
                SaveExtendedProperties(connection, transaction, schema, rep.repositoryID, rep.ExtendedProperty.GetExtendedProperies());

            //Inserting the relationship between the repositories regarding translations
            if (rep.repositoryObjectType != RepositoryObjectType.CompleteKeyUnitIsolation)
                if (rep.masterRepositoryID != 0)
                    rowsAffected = UpsertEntryValue(connection, transaction, schema, rep.tableName, rep.masterRepositoryID, rep.archiveUnitID);


            // The update's row count is returned, unless the translation upsert ran; then its
            // result is returned instead.
            return rowsAffected;
        }

    }
}

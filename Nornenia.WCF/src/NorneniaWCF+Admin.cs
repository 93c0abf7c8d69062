using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Common;
using Nornenia.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using wpcommon;
using workplace;
using workplace.server.repository;
using Nornenia.Common.Admin;

namespace Nornenia.WCF
{
    public partial class NorneniaWCF
    {
        #region Lookup Repositories

        #region AdminCreateLookupRepository
        /// <summary>
        /// <para>
        /// Creates a new nornenia_RE lookup repository.
        /// </para>
        /// </summary>
        /// <param name="lookupRepository">The repository to create. Cannot be null, RepositoryName is required. If Owner is null or blank, ConfigurationFileManager.NorneniaDbSchema will be used.</param>
        /// <returns>The ID of the newly created repository. </returns>
        public int AdminCreateLookupRepository( LookupRepository lookupRepository )
        {
            using( new NorneniaStopWatch( sw, nameof(AdminCreateLookupRepository), lookupRepository?.Owner, lookupRepository?.TableName, lookupRepository?.RepositoryName ) )
            {
                try
                {
                    NorneniaUser currentUser = this.CurrentNorneniaUser;

                    // A null repository maps to tenant -1 for the permission check. If that check
                    // passes, the Owner access below fails on the null and the catch block logs
                    // it.
                    int assignedTenantId = lookupRepository?.TenantId ?? -1;
                    EnsureUserIsTenantAdminOrRoot( currentUser, assignedTenantId, $"to create a lookup repository that is owned by tenant {assignedTenantId}"  );

                    INorneniaArchive archive = NorneniaArchiveHelper.ConnectForUser( currentUser, null );
                    string archiveName = archive.GetArchiveName( archive.DefaultArchive );

                    Services repositoryServices = RepositoryModule.GetServices();

                    // An empty or blank Owner is replaced with the configured schema before the
                    // create call. Because the caller's object is changed, the catch block logs
                    // the new Owner.
                    if( string.IsNullOrWhiteSpace( lookupRepository.Owner ) )
                    {
                        lookupRepository.Owner = ConfigurationFileManager.NorneniaDbSchema;
                    }

                    // The internal ID is built from RepositoryName with the "REP-" prefix, so the
                    // name must be present for the ID to be meaningful.
                    int repositoryId = repositoryServices.CreateLookupRepositoryItem( archiveName, 
                                                                                      (int)archive.DefaultArchive, 
                                                                                      lookupRepository.RepositoryName, 
                                                                                      lookupRepository.RepositoryDesc,
                                                                                      lookupRepository.Owner, 
                                                                                      lookupRepository.TableName, 
                                                                                      lookupRepository.TenantId,
                                                                                      Utilities.GenerateInternalID( "REP-", lookupRepository.RepositoryName ),
                                                                                      lookupRepository.ComponentId );

                    // Admin security is granted only after the create call returns an ID. If the
                    // create throws, no grant happens.
                    GrantCurrentUserAdminSecurity( repositoryId, lookupRepository.Owner, true );
                    return repositoryId;
                }
                catch( Exception ex )
                {
                    log.Error( $"{nameof(AdminCreateLookupRepository)} failed: {lookupRepository}", ex );
                    throw;
                }
            }
        }
        #endregion

        #region AdminImportLookupRepository
        /// <summary>
        /// <para>
        /// Links an existing database table to Nornenia.RE as a new lookup repository.
        /// </para>
        /// </summary>
        /// <param name="lookupRepository">The repository to import. Cannot be null, Owner/TableName/RepositoryName are required. A database connection with table owner/name privileges is required.</param>
        /// <returns>The ID of the newly created repository.</returns>
        public int AdminImportLookupRepository( LookupRepository lookupRepository )
        {
            using( new NorneniaStopWatch( sw, nameof( AdminImportLookupRepository ), lookupRepository?.Owner, lookupRepository?.TableName, lookupRepository?.RepositoryName ) )
            {
                try
                {
                    NorneniaUser currentUser = this.CurrentNorneniaUser;

                    int assignedTenantId = lookupRepository?.TenantId ?? -1;
                    EnsureUserIsTenantAdminOrRoot( currentUser, assignedTenantId, $"to create an imported lookup repository that is owned by tenant {assignedTenantId}" );

                    INorneniaArchive archive = NorneniaArchiveHelper.ConnectForUser( currentUser, null );
                    string archiveName = archive.GetArchiveName( archive.DefaultArchive );

                    Services repositoryServices = RepositoryModule.GetServices();
                    // Unlike AdminCreateLookupRepository, no default Owner is filled in here, so
                    // Owner and TableName must name an existing table.
                    int repositoryId = repositoryServices.CreateRepositoryItem( archiveName,
                                                                                (int)archive.DefaultArchive, 
                                                                                lookupRepository.RepositoryName, 
                                                                                lookupRepository.RepositoryDesc, 
                                                                                Utilities.GenerateInternalID( "REP-", lookupRepository.RepositoryName ), 
                                                                                lookupRepository.ComponentId,
                                                                                lookupRepository.Owner,
                                                                                lookupRepository.TableName,
                                                                                HierarchyCommon.RepositoryObjectType.LookupRepository,
                                                                                0, 
                                                                                false, 
                                                                                0, 
                                                                                lookupRepository.TenantId,
                                                                                HierarchyCommon.RepositorySecurityMode.EnforceStrictRepositorySecurity,
                                                                                workplace.AccessControlModule.AccessControlModule.DefaultAclIdInheritedFromParent );

                    // The current user receives admin security on the imported repository, using
                    // the owner the caller supplied.
                    GrantCurrentUserAdminSecurity( repositoryId, lookupRepository.Owner, true );
                    return repositoryId;
                }
                catch( Exception ex )
                {
                    log.Error( $"{nameof( AdminImportLookupRepository )} failed: {lookupRepository}", ex );
                    throw;
                }
            }
        }
        #endregion

        #region AdminGetLookupRepositories
        /// <summary>
        /// <para>
        /// Returns all nornenia_RE lookup repositories owned by the specified tenant.
        /// </para>
        /// </summary>
        /// <param name="tenantId">The tenant to filter on. Required.</param>
        /// <returns></returns>
        public List<LookupRepository> AdminGetLookupRepositories( int tenantId )
        {
            using( new NorneniaStopWatch( sw, nameof( AdminGetLookupRepositories ), tenantId ) )
            {
                try
                {
                    NorneniaUser currentUser = this.CurrentNorneniaUser;
                    // The tenantId from the caller is the one checked, so a tenant admin can list
                    // only their own tenant and the public one.
                    EnsureUserIsTenantAdminOrRoot( currentUser, tenantId, $"to list lookup repositories accessible to tenant {tenantId}" );

                    // The results include repositories of the public tenant as well as the
                    // requested tenant's own.
                    IEnumerable<HierarchyCommon.Repository> dbRepositories = HierarchyModule.HierarchyModule.GetServices()
                                                                                 .GetRepositoriesWithType( HierarchyCommon.RepositoryObjectType.LookupRepository, true )
                                                                                 .Where( r => r.tenantId == tenantId ||
                                                                                              r.tenantId == Nornenia.DB.NorneniaTenancy.PublicTenantId );

                    return dbRepositories.Select( r => new LookupRepository( r ) ).ToList();
                }
                catch( Exception ex )
                {
                    log.Error( $"{nameof( AdminGetLookupRepositories )} failed: {tenantId}", ex );
                    throw;
                }
            }
        }
        #endregion

        #region AdminGetLookupRepository
        /// <summary>
        /// Returns the lookup repository with given ID.
        /// </summary>
        /// <param name="repositoryId">The ID of the repository to fetch.</param>
        /// <returns></returns>
        public LookupRepository AdminGetLookupRepository( int repositoryId )
        {
            using( var _sw = new NorneniaStopWatch( sw, nameof( AdminGetLookupRepository ), repositoryId ) )
            {
                try
                {
                    NorneniaUser currentUser = this.CurrentNorneniaUser;

                    // DemandAccess runs before the repository is loaded. The tenant check needs
                    // repository.tenantId, so it can only happen after the load.
                    DemandAccess( currentUser, $"to view metadata for lookup repository with ID {repositoryId}" );

                    HierarchyCommon.Repository repository = HierarchyModule.HierarchyModule.GetServices()
                                                                  .GetRepository( repositoryId, true );

                    // Access is checked against the tenant that owns the repository, not a tenant
                    // supplied by the caller.
                    EnsureUserIsTenantAdminOrRoot( currentUser, repository.tenantId, $"to view metadata for repository {repository.tenantId}::{repositoryId}" );

                    // The type is checked after the tenant check, so a user from another tenant
                    // gets a permission error rather than a type error.
                    EnsureRepoIsLookupOrDoc( repositoryId, repository.repositoryObjectType );

                    return new LookupRepository( repository );
                }
                catch( Exception ex )
                {
                    log.Error( $"{nameof( AdminGetLookupRepository )} failed for repository {repositoryId}", ex );
                    throw;
                }
            }
        }
        #endregion

        #endregion

        #region AdminGetLookupColumns
        /// <summary>
        /// <para>
        /// Returns a list of all columns in the SQL table backing the repository.
        /// </para>
        /// </summary>
        /// <param name="repositoryId">The ID of the repository.</param>
        /// <returns></returns>
        public ColumnInfo[] AdminGetLookupColumns( int repositoryId )
        {
            using( new NorneniaStopWatch( sw, nameof( AdminGetLookupColumns ), repositoryId ) )
            {
                try
                {
                    NorneniaUser currentUser = this.CurrentNorneniaUser;

                    DemandAccess( currentUser, $"to get columns of repository with ID {repositoryId}" );

                    HierarchyCommon.Repository repository = HierarchyModule.HierarchyModule.GetServices()
                                                                  .GetRepository( repositoryId, true );

                    bool wasAdmin = EnsureUserIsTenantAdminOrRoot( currentUser, repository.tenantId, $"to get columns of repository {repository.tenantId}::{repositoryId}" );

                    EnsureRepoIsLookupOrDoc( repositoryId, repository.repositoryObjectType );

                    // Columns are read straight from the table, including ones not exposed as
                    // repository fields.
                    return this.norneniaDbAccess.Value.GetTableColumns( repository.owner, repository.tableName ).ToArray();
                }
                catch( Exception ex )
                {
                    log.Error( $"{nameof( AdminGetLookupColumns )} failed for repository {repositoryId}", ex );
                    throw;
                }
            }
        }
        #endregion

        #region AdminAddLookupColumns
        /// <summary>
        /// <para>
        /// Adds one or more columns to a table that is owned by a nornenia_RE repository.
        /// </para> 
        /// <para>
        /// You can get a list of valid column types for this method by calling <see cref="AdminListValidColumnTypes"/>.
        /// </para>
        /// </summary>
        /// <param name="repositoryId">The ID of the repository that owns the table being modified.</param>
        /// <param name="columnsToAdd">An array of 1 or more columns to add. Each column type must be acceptable in the table DDL, based on the underlying DB engine.</param>
        public void AdminAddLookupColumns( int repositoryId,
                                           ColumnInfo[] columnsToAdd )
        {
            using( new NorneniaStopWatch( sw, nameof( AdminAddLookupColumns ), repositoryId, columnsToAdd ) )
            {
                try
                {
                    NorneniaUser currentUser = this.CurrentNorneniaUser;

                    DemandAccess( currentUser, $"to add columns to repository {repositoryId}" );

                    HierarchyCommon.Repository repository = HierarchyModule.HierarchyModule.GetServices()
                                                                  .GetRepository( repositoryId, true );

                    bool wasAdmin = EnsureUserIsTenantAdminOrRoot( currentUser, repository.tenantId, $"to add columns to repository {repository.tenantId}::{repositoryId}" );

                    // Adding columns runs DDL on the real table, so it is limited to repositories
                    // whose owner passes EnsureOwnerIsNorneniaDbSchema. This check comes before the
                    // type check.
                    EnsureOwnerIsNorneniaDbSchema( repository, "add columns to" );

                    EnsureRepoIsLookupOrDoc( repositoryId, repository.repositoryObjectType );

                    this.norneniaDbAccess.Value.AddTableColumns( repository.owner, 
                                                                repository.tableName, 
                                                                columnsToAdd );
                }
                catch( Exception ex )
                {
                    log.Error( $"{nameof( AdminAddLookupColumns )} failed for repository {repositoryId}, columnsToAdd={columnsToAdd?.Length}", ex );
                    throw;
                }
            }
        }
        #endregion

        #region AdminDropLookupColumns
        /// <summary>
        /// <para>
        /// Drops one or more columns from a table that is owned by a nornenia_RE repository.
        /// </para>
        /// <para>
        /// Danger: This method drops data! It is not recoverable. If this table 
        /// was linked to an existing SQL table (it was imported) then note that this could 
        /// make data in that table unusable, even outside of Nornenia.RE. Requires 
        /// that this module configuration file reference a database connection with DBA privileges.
        /// </para> 
        /// </summary>
        /// <param name="repositoryId"></param>
        /// <param name="columnsToDrop"></param>
        public void AdminDropLookupColumns( int repositoryId,
                                            string[] columnsToDrop )
        {
            using( new NorneniaStopWatch( sw, nameof( AdminDropLookupColumns ), repositoryId, columnsToDrop ) )
            {
                try
                {
                    NorneniaUser currentUser = this.CurrentNorneniaUser;

                    DemandAccess( currentUser, $"to drop columns from repository {repositoryId}" );

                    HierarchyCommon.Repository repository = HierarchyModule.HierarchyModule.GetServices()
                                                                  .GetRepository( repositoryId, true );

                    bool wasAdmin = EnsureUserIsTenantAdminOrRoot( currentUser, repository.tenantId, $"to drop columns from repository {repository.tenantId}::{repositoryId}" );

                    // Dropping columns is refused unless the owner passes
                    // EnsureOwnerIsNorneniaDbSchema. The dropped data cannot be recovered.
                    EnsureOwnerIsNorneniaDbSchema( repository, "drop columns from" );

                    EnsureRepoIsLookupOrDoc( repositoryId, repository.repositoryObjectType );

                    // Only the table is changed here. Repository fields for the dropped columns
                    // are left in place, and AdminGetLookupColumnVisibility stops reporting them
                    // because it intersects with the table columns.
                    this.norneniaDbAccess.Value.DropTableColumns( repository.owner, 
                                                                 repository.tableName, 
                                                                 columnsToDrop );
                }
                catch( Exception ex )
                {
                    log.Error( $"{nameof( AdminDropLookupColumns )} failed for repository {repositoryId}, columnsToDrop={columnsToDrop?.Length}", ex );
                    throw;
                }
            }
        }
        #endregion

        #region AdminListValidColumnTypes
        /// <summary>
        /// <para>
        /// Returns the types of columns that can be accepted by the underlying SQL engine. You can use the DbType or 
        /// ColumnType properties as the columnType parameter value for <see cref="AdminAddLookupColumns"/>.
        /// </para>
        /// </summary>
        /// <returns></returns>
        public ColumnInfo[] AdminListValidColumnTypes()
        {
            using( new NorneniaStopWatch( sw, nameof( AdminListValidColumnTypes ) ) )
            {
                try
                {
                    // No user or tenant check is done here, so any caller reaches this method,
                    // which lists column types without reading repository data.
                    return this.norneniaDbAccess.Value.ListValidColumnTypes().ToArray();
                }
                catch( Exception ex )
                {
                    log.Error( $"{nameof(AdminListValidColumnTypes)} failed", ex );
                    throw;
                }
            }
        }
        #endregion

        #region AdminGetLookupColumnVisibility
        /// <summary>
        /// Returns the names of the columns in the repository's underlying SQL table that are 
        /// exposed as fields for Nornenia.RE clients.
        /// </summary>
        /// <param name="repositoryId">Required.</param>
        /// <returns></returns>
        public string[] AdminGetLookupColumnVisibility( int repositoryId )
        {
            using( new NorneniaStopWatch( sw, nameof( AdminGetLookupColumnVisibility ), repositoryId ) )
            {
                try
                {
                    NorneniaUser currentUser = this.CurrentNorneniaUser;

                    DemandAccess( currentUser, $"to list columns of table backing repository {repositoryId}" );

                    // The hierarchy and repository services are fetched once and reused for the
                    // lookup, the field read and the intersection.
                    HierarchyModule.Services hm = HierarchyModule.HierarchyModule.GetServices();
                    Services r = RepositoryModule.GetServices();
                    HierarchyCommon.Repository repository = hm.GetRepository( repositoryId, true );

                    bool wasAdmin = EnsureUserIsTenantAdminOrRoot( currentUser, repository.tenantId, $"to list columns of table backing repository {repository.tenantId}::{repositoryId}" );

                    EnsureRepoIsLookupOrDoc( repositoryId, repository.repositoryObjectType );

                    List<ColumnInfo> tableCols = this.norneniaDbAccess.Value.GetTableColumns( repository.owner, repository.tableName );
                    // The names come from the list already fetched, so the DevLogNames call and
                    // the Intersect below do not query the database again.
                    IEnumerable<string> tableColNames = tableCols.Select( c => c.Name );

                    DevLogNames( $"Available columns on {repository.owner}.{repository.tableName}", tableColNames );

                    IEnumerable<string> repoColNames = r.GetRepositoryFields( repository ).Select( f => f.Name );

                    DevLogNames( $"Visible columns on {repository.owner}.{repository.tableName}", repoColNames );

                    // Only names that are both table columns and repository fields are returned,
                    // compared without regard to case. A field whose column was dropped from the
                    // table is left out.
                    return tableColNames.Intersect( repoColNames, StringComparer.OrdinalIgnoreCase ).ToArray();
                }
                catch( Exception ex )
                {
                    log.Error( $"{nameof( AdminGetLookupColumnVisibility )} failed for repository {repositoryId}", ex );
                    throw;
                }
            }
        }
        #endregion

        #region AdminSetLookupColumnVisibility
        /// <summary>
        /// <para>
        /// Sets what data from a repository are visible to Nornenia.RE clients. 
        /// </para>
        /// <para>
        /// Example: A repository is backed by a search subsystem that requires you to configure a set of "index" columns. Not all 
        /// index columns need to be exposed to Nornenia.RE clients. Additionally, you may have added new columns to the underlying table 
        /// with the <see cref="AdminAddLookupColumns"/> method, and those columns might need to be included in the overall visibility.
        /// You can use this method to control which columns are visible regardless of any indexing requirements. 
        /// </para>
        /// <para>
        /// Query methods such as <see cref="ExecuteQuery"/> will return any column that is visible, regardless of how that column is configured
        /// for search or tree-based navigation.
        /// </para>
        /// </summary>
        /// <param name="repositoryId">The ID of the repository being managed. Repository must already be indexed for correct searching/navigation behavior.</param>
        /// <param name="visibleColumnNames">The names of all indexed columns that are to be marked "visible." Additionally, any columns on the underlying table that match 
        /// given names will be exposed for search/browse.</param>
        /// <returns></returns>
        public int AdminSetLookupColumnVisibility( int repositoryId, 
                                                   string[] visibleColumnNames )
        {

            // The count is declared outside the try block so the catch handler can log how many
            // fields were changed before a failure.
            int updatedFieldsCount = 0;

            using( new NorneniaStopWatch( sw, nameof( AdminSetLookupColumnVisibility ), repositoryId, visibleColumnNames ) )
            {
                try
                {
                    NorneniaUser currentUser = this.CurrentNorneniaUser;

                    DemandAccess( currentUser, $"to modify columns from table backing repository {repositoryId}" );

                    HierarchyModule.Services hm = HierarchyModule.HierarchyModule.GetServices();
                    Services r = RepositoryModule.GetServices();
                    HierarchyCommon.Repository repository = hm.GetRepository( repositoryId, true );

                    bool wasAdmin = EnsureUserIsTenantAdminOrRoot( currentUser, repository.tenantId, $"to modify columns of table backing repository {repository.tenantId}::{repositoryId}" );

                    EnsureRepoIsLookupOrDoc( repositoryId, repository.repositoryObjectType );

                    DevLogNames( $"Columns to make visible on {repository.owner}.{repository.tableName}", visibleColumnNames );

                    List<ColumnInfo> tableCols = this.norneniaDbAccess.Value.GetTableColumns( repository.owner, repository.tableName );
                    DevLogNames( $"Available columns on {repository.owner}.{repository.tableName}", tableCols.Select( c => c.Name ) );

                    List<HierarchyCommon.RepositoryField> repoCols = r.GetRepositoryFields( repository );
                    DevLogNames( $"Visible columns on {repository.owner}.{repository.tableName}", repoCols.Select( f => f.Name ) );

                    
                    // Every requested name starts here; a name is removed only when it matches a
                    // table column (ignoring case), so names left over after the loop are ones the
                    // table lacks.
                    List<string> unknownColumnsInCallerList = visibleColumnNames.ToList();

                    foreach( ColumnInfo col in tableCols )
                    {
                        // Matching ignores case, and every duplicate spelling of the same name in
                        // visibleColumnNames is collected so all of them are cleared from the
                        // unknown list below.
                        string[] distinctMatchingVisibleColumns = visibleColumnNames.Where( c => c.IsEqual( col.Name ) ).ToArray();
                        HierarchyCommon.RepositoryField[] matchingRepoFields = repoCols.Where( f => f.Name.IsEqual( col.Name ) ).ToArray();

                        // A requested column that is already a repository field is left alone, so
                        // calling this twice with the same names changes nothing the second time
                        // and returns 0.
                        if( distinctMatchingVisibleColumns.Any() )
                        {
                            if( !matchingRepoFields.Any() )
                            {
                                // A table column that was requested but has no repository field
                                // yet becomes a new field and counts as one update.
                                r.InsertRepositoryField(repository.ID, col.Name, false);
                                updatedFieldsCount++;
                            }
                        }
                        else if( matchingRepoFields.Length > 0 )
                        {
                            bool ok = r.DeleteRepositoryField( matchingRepoFields[ 0 ].ID );
                            updatedFieldsCount++;
                        }

                        // Removing the matched names leaves only caller names that match no table
                        // column, which produces the ArgumentException further down.
                        foreach( string m in distinctMatchingVisibleColumns ) unknownColumnsInCallerList.Remove( m );
                        // Taking matched fields out of repoCols leaves only fields whose column no
                        // longer exists in the table, and those are deleted after the loop.
                        foreach( HierarchyCommon.RepositoryField m in matchingRepoFields ) repoCols.Remove( m );
                    }

                    // Anything left should be deleted
                    if( repoCols.Any() )
                    {
                        // These stale fields are deleted but not added to updatedFieldsCount, so
                        // the returned count covers only inserts and deletes of columns still in
                        // the table.
                        log.Warn( "Ignoring old columns that no longer exist in the table: " + string.Join( ", ", repoCols.Select( f => f.Name ) ) );
                        // The loop works on a copy made with ToList, so repoCols is not changed
                        // while it is being enumerated.
                        foreach( HierarchyCommon.RepositoryField m in repoCols.ToList() )
                        {
                            bool ok = r.DeleteRepositoryField( m.ID );
                        }

                    }



                    // Refresh so that client GetRepo query does a good job of grabbing all fields without them being implicitly marked deleted
                    workplace.searchenginemodule.SearchEngineModule.GetServices().ClearHierarchyAndRepositoryFromCache();

                    // The column metadata for the table is refreshed before the repository is
                    // reloaded, so the reload sees the current set of columns.
                    hm.FillTmpAllTabColumns( repository.owner, repository.tableName );
                    // The reload runs last so it picks up the fields changed above.
                    hm.ReloadRepository( repositoryId, false /*only null db columns*/ );

                    // The exception is thrown only after all inserts and deletes are done and the
                    // cache is cleared and reloaded, so every valid name has already been applied.
                    if( unknownColumnsInCallerList.Count() > 0 )
                    {
                        // Example: with table columns A and B and a request for A and X, field A
                        // is inserted if missing, and the message reports X.
                        throw new ArgumentException( $"{updatedFieldsCount} columns were updated but the table backing repository {repositoryId} does not include these columns: " + string.Join( ", ", unknownColumnsInCallerList.Select( c => c ) ), nameof( visibleColumnNames ) );
                    }

                    return updatedFieldsCount;
                }
                catch( Exception ex )
                {
                    log.Error( $"{nameof( AdminSetLookupColumnVisibility )} failed for repository {repositoryId}, visibleColumnNames={visibleColumnNames?.Length} and updatedFieldsCount={updatedFieldsCount}", ex );
                    throw;
                }
            }
        }
        #endregion

    }
}

/*
 * Declares the WCF service contract for a document-archive server. It covers custom actions,
 * repository, lookup and hierarchy administration, jobs, document and file transfer, localization,
 * notifications, navigation, WebDAV path resolution, security rules, forms, predefined SQL, and
 * user and group management. Each member marked OperationContract is an operation that SOAP
 * callers address by operation name. Members that also carry WebGet or WebInvoke can be reached by
 * URI on a webHttp endpoint. Members without OperationContract are reachable only by in-process
 * code holding the interface. Chunked transfer links several operations: FileUploadStart is the
 * one operation here that returns the handle the other File operations take.
 */
using HierarchyCommon;
using IdentityModel;
using log4net;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Archive.Jobs;
using Nornenia.Archive.Web;
using Nornenia.Common;
using Nornenia.Common.Admin;
using Nornenia.DB;
using Nornenia.Forms;
using Nornenia.Forms.Search;
using Nornenia.Notification;
using Nornenia.Security;
using Nornenia.Unify.Common;
using workplace.AccessControlCommon;
using Nornenia.WCF.DTO.Document;
using Nornenia.WCF.DTO.Hierarchy;
using Nornenia.WCF.DTO.SearchForm;
using Nornenia.WCF.DTO.Shared;
using Nornenia.WCF.DTO.User;
using SearchBoxCommon;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Web;
using Ixvavik.Notification;
using wpcommon;
using workplace.server.docdeskmodule;
using NameValue = Nornenia.API.NameValue;
using Priority = Ixvavik.Notification.Priority;
using DocumentRights = Nornenia.Security.DocumentRights;
using SearchOperator = Nornenia.Forms.Search.SearchOperator;
using SearchOperatorValueCount = SearchBoxCommon.SearchFormControl3.SearchOperatorValueCount;

namespace Nornenia.WCF
{
    /// <summary>
    /// ServiceKnownType on the interface registers these concrete search operator and field types
    /// with the data contract serializer for every operation. That lets parameters typed as an
    /// interface, base class or object, such as HierarchySearchDocuments' IFormSearchField list,
    /// carry them. A runtime type absent from the known types fails to serialize.
    /// SearchOperatorValueCount is a nested type, brought in by the using alias. The Namespace
    /// value qualifies the contract's messages and WSDL elements, so changing it breaks existing
    /// SOAP clients.
    /// </summary>
    [ServiceContract (Namespace = "http://www.vendor.example/webservices/NORNENIA-STORAGE/")]
    [ServiceKnownType(typeof(SearchOperator))]
    [ServiceKnownType(typeof(SearchOperators))]
    [ServiceKnownType(typeof(SearchTextField))]
    [ServiceKnownType(typeof(SearchNumericField))]
    [ServiceKnownType(typeof(SearchDateField))]
    [ServiceKnownType(typeof(SearchOperatorValueCount))]
    public interface INorneniaWCF
    {
        // API - ActionsManager
        [OperationContract, FaultContract(typeof(inPointFault))]
        [WebGet(UriTemplate = "actions/user?pagelet={pagelet}&user={userId}", ResponseFormat = WebMessageFormat.Json)]
        CustomActionList GetActions(string pagelet, int userId);

        /// <summary>
        /// Unlike the GetActions route, this one has a dept query value, which binds to
        /// tenantId. The REST route and the SOAP operation name are separate, so the method name
        /// alone identifies it over SOAP.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        [WebGet(UriTemplate = "actions?pagelet={pagelet}&dept={tenantId}&user={userId}", ResponseFormat = WebMessageFormat.Json)]
        CustomActionList GetActionsByDepartment(string pagelet, int tenantId, int userId);

        /// <summary>
        /// Has no WebGet, so it is SOAP-only. It takes a list of pagelets where GetActions takes
        /// one, and it has no tenant argument.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        CustomActionList GetActionsMultiple(List<string> pagelets, int userId);

        /// <summary>
        /// Returns an int, while the update and delete operations below take the whole CustomAction
        /// and return nothing. Every action operation declares inPointFault, so its typed fault
        /// detail is published in the WSDL.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        int ActionCreate(CustomAction customAction);

        /// <summary>
        /// Takes the complete CustomAction object rather than an id and changed fields.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        void ActionUpdate(CustomAction customAction);

        /// <summary>
        /// Identifies the action through the CustomAction instance itself, like ActionUpdate.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        void ActionDelete(CustomAction customAction);

        /// <summary>
        /// Selects by pagelet and htmlId rather than by a CustomAction. includeDefault is a plain
        /// bool, so a SOAP request that omits it arrives as false.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        void ActionDeleteAll(string pagelet, string htmlId, bool includeDefault);

        /// <summary>
        /// Scoped by pagelet and tenant id, the same pair GetActionsByDepartment uses for reading.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        void ActionReset(string pagelet, int tenantId);

        // Administration

        [OperationContract]
        [WebGet(UriTemplate = "repossummary")]
        List<KeyValuePair<int, string>> AdminGetLookupTableRepositoriesSummary();

        /// <summary>
        /// Takes no arguments, so any caller-specific answer comes from the call's context rather
        /// than from the request. None of the administration operations, from the repository
        /// summary through AdminReloadHierarchy, declare a FaultContract.
        /// </summary>
        [OperationContract]
        bool IsRoot();

        /// <summary>
        /// Like IsRoot, has no parameters and returns a bool.
        /// </summary>
        [OperationContract]
        bool IsTenantAdmin();

        /// <summary>
        /// archiveUnitId is nullable while archiveId is not, so a caller can name an archive
        /// without a unit. Over SOAP, an omitted archiveUnitId arrives as null.
        /// </summary>
        [OperationContract]
        void AdminUpdateRepositories(short archiveId, short? archiveUnitId);

        /// <summary>
        /// Each of the three repository kinds (AU, document and folder) has its own create,
        /// list-by-tenant and get-by-id operation. Every create takes the whole repository object
        /// and returns an int.
        /// </summary>
        [OperationContract]
        int AdminCreateAURepository(AURepository aURepository);

        /// <summary>
        /// Same shape as AdminCreateAURepository, for DocumentRepository objects.
        /// </summary>
        [OperationContract]
        int AdminCreateDocumentRepository(DocumentRepository documentRepository);

        /// <summary>
        /// Same shape again, for FolderRepository objects.
        /// </summary>
        [OperationContract]
        int AdminCreateFolderRepository(FolderRepository folderRepository);

        /// <summary>
        /// Takes the editable fields as separate arguments instead of a repository object, so a
        /// caller must supply every one of them on each call.
        /// </summary>
        [OperationContract]
        void AdminModifyRepository (int repositoryId, string repositoryName, string repositoryDesc, string componentId, 
            int tenantId, int defaultAclId, ComponentStatus status);

        /// <summary>
        /// One delete operation serves every repository kind by id, unlike the typed create and get
        /// operations.
        /// </summary>
        [OperationContract]
        void AdminDeleteRepository(int repositoryId);

        [OperationContract]
        List<AURepository> AdminGetAURepositories(int tenantId);

        /// <summary>
        /// Adds a siteName argument to the tenant id that the other list operations take alone.
        /// </summary>
        [OperationContract]
        List<GsrRepository> AdminListGSRs(int tenantId, string siteName);

        [OperationContract]
        List<DocumentRepository> AdminGetDocumentRepositories(int tenantId);

        [OperationContract]
        List<FolderRepository> AdminGetFolderRepositories(int tenantId);

        [OperationContract]
        AURepository AdminGetAURepository(int repositoryId);

        [OperationContract]
        DocumentRepository AdminGetDocumentRepository(int repositoryId);

        [OperationContract]
        FolderRepository AdminGetFolderRepository(int repositoryId);

        [OperationContract]
        int AdminCreateRepositoryFields(int repositoryId);

        /// <summary>
        /// Both arguments can be absent: archiveId is nullable and archiveUnitIds is an array. An
        /// array of results comes back for the requested units in one call.
        /// </summary>
        [OperationContract]
        SecurityInfoForArchiveUnit[] AdminGetUsedSecurityForArchiveUnit(short? archiveId, short[] archiveUnitIds);

        /// <summary>
        /// Identifies the folder by owner and table name strings rather than by a repository id.
        /// </summary>
        [OperationContract]
        RepositorySecurityMode AdminUsedSecurityForFolder(string owner, string tableName);

        /// <summary>
        /// Returns TableDetails entries, a different type from the LookupRepository objects the
        /// create and import operations below take.
        /// </summary>
        [OperationContract]
        TableDetails[] AdminGetLookupCandidates();

        /// <summary>
        /// Create and import take the same LookupRepository and both return an int, so the
        /// operation name alone decides which path the server takes.
        /// </summary>
        [OperationContract]
        int AdminCreateLookupRepository(LookupRepository lookupRepository);

        [OperationContract]
        int AdminImportLookupRepository(LookupRepository lookupRepository);

        [OperationContract]
        List<LookupRepository> AdminGetLookupRepositories(int tenantId);

        [OperationContract]
        LookupRepository AdminGetLookupRepository(int repositoryId);

        [OperationContract]
        ColumnInfo[] AdminGetLookupColumns(int repositoryId);
        
        /// <summary>
        /// Columns are added as ColumnInfo descriptions but dropped by name only.
        /// AdminListValidColumnTypes returns the same ColumnInfo type, which gives a caller values
        /// of the shape this operation accepts.
        /// </summary>
        [OperationContract]
        void AdminAddLookupColumns(int repositoryId, ColumnInfo[] columnsToAdd);
        
        /// <summary>
        /// Takes column names as a string array, so no type information is needed to drop a column.
        /// </summary>
        [OperationContract]
        void AdminDropLookupColumns(int repositoryId, string[] columnsToDrop);

        /// <summary>
        /// Parameterless, and shares its element type with AdminGetLookupColumns.
        /// </summary>
        [OperationContract]
        ColumnInfo[] AdminListValidColumnTypes();

        /// <summary>
        /// Visibility is read as an array of column names, the same shape
        /// AdminSetLookupColumnVisibility takes.
        /// </summary>
        [OperationContract]
        string[] AdminGetLookupColumnVisibility (int repositoryId);
        
        /// <summary>
        /// Returns an int, unlike the void add and drop column operations.
        /// </summary>
        [OperationContract]
        int AdminSetLookupColumnVisibility (int repositoryId, string[] visibleColumnNames);

        /// <summary>
        /// dropTableOrView is a required bool in C#. Over SOAP, leaving it out yields false.
        /// </summary>
        [OperationContract]
        void AdminDeleteLookup (int repositoryId, bool dropTableOrView);

        /// <summary>
        /// Creates from a whole HierarchyInfo and returns an int, mirroring the repository creates.
        /// </summary>
        [OperationContract]
        int AdminCreateHierarchy (HierarchyInfo hierarchyInfo);

        /// <summary>
        /// Unlike AdminModifyRepository, this takes a fulltext flag and no default ACL id. As
        /// there, every field must be supplied on each call.
        /// </summary>
        [OperationContract]
        void AdminModifyHierarchy (int hierarchyId, string hierarchyName, string description, string componentId,
    int tenantId, bool fulltext, ComponentStatus status);

        [OperationContract]
        void AdminDeleteHierarchy(int hierarchyId);

        [OperationContract]
        HierarchyInfo AdminGetHierarchy(int hierarchyId);

        /// <summary>
        /// error is true, so C# code calling this through the interface fails to compile. The
        /// OperationContract keeps it in the service contract, so the implementing class must still
        /// provide it and SOAP clients can still invoke it by name.
        /// </summary>
        [Obsolete("Replaced by AdminGetAllHierarchies(tenantId?, repositoryId?)", true)]
        [OperationContract]
        List<HierarchyInfo> AdminGetHierarchies(int tenantId);

        /// <summary>
        /// The null defaults are C# compile-time values only and are not carried by WCF. A SOAP
        /// request omitting either element also delivers null, so both kinds of caller see the same
        /// result.
        /// </summary>
        [OperationContract]
        List<HierarchyInfo> AdminGetAllHierarchies(int? tenantId = null, int? repositoryId = null);

        /// <summary>
        /// rights travels with the ACL in a single call. AdminModifyACL takes the same list but no
        /// aclType, so this contract offers no way to change an ACL's type after creation.
        /// </summary>
        [OperationContract]
        int AdminCreateACL(
            string aclName,
            string aclDescription,
            workplace.AccessControlCommon.AclObjectType aclType,
            string componentId,
            int tenantId,
            List<AssignedRights> rights);

        /// <summary>
        /// Every descriptive field and the full rights list are sent together, as in
        /// AdminCreateACL.
        /// </summary>
        [OperationContract]
        void AdminModifyACL(
            int aclId,
            string aclName,
            string aclDescription,
            string componentId,
            int tenantId,
            List<AssignedRights> rights);

        [OperationContract]
        void AdminDeleteACL(int aclId);

        [OperationContract]
        AccessControlList AdminGetACL(int aclId);

        /// <summary>
        /// Filters by both tenant and ACL object type. AclObjectType is written with its full
        /// namespace here as in AdminCreateACL.
        /// </summary>
        [OperationContract]
        List<AccessControlList> AdminGetACLs(
            int tenantId, 
            workplace.AccessControlCommon.AclObjectType aclType);

        /// <summary>
        /// Parameterless and returns the access-control library's Tenant type directly.
        /// </summary>
        [OperationContract]
        List<workplace.AccessControlCommon.Tenant> AdminGetTenants();

        /// <summary>
        /// Both reload operations take only an id and return nothing.
        /// </summary>
        [OperationContract]
        void AdminReloadRepository(int repositoryId);

        [OperationContract]
        void AdminReloadHierarchy(int hierarchyId);

        //
        // API - AdInterface
        //
        [OperationContract, FaultContract(typeof(inPointFault))]
        int AdSyncImportOrUpdateUser(Guid userGuid);

        /// <summary>
        /// Users and groups are imported by Guid and return an int. Every AdSync operation declares
        /// inPointFault.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        int AdSyncImportOrUpdateGroup(Guid groupGuid);

        /// <summary>
        /// Returns a string, whereas the repository and hierarchy creates return int. The settings
        /// type is written with its full namespace.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        string AdSyncCreateJob(JobDescription jobDesc, Nornenia.API.AdSyncJobSettings jobSettings);

        /// <summary>
        /// Takes the same pair of arguments as AdSyncCreateJob.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        void AdSyncUpdateJob(JobDescription jobDesc, Nornenia.API.AdSyncJobSettings jobSettings);

        /// <summary>
        /// The out jobSettings travels in the same response message as the returned JobDescription.
        /// SOAP proxies expose it as an extra output, and nothing for it is sent in the request.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        JobDescription AdSyncGetJob(string jobId, out Nornenia.API.AdSyncJobSettings jobSettings);

        // API - Archive
        [OperationContract, FaultContract(typeof(inPointFault))]
        void JobsClearLog(string jobId);

        /// <summary>
        /// Every job operation declares inPointFault. JobsCreate returns a string, and the other
        /// job operations take jobId as a string.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        string JobsCreate(JobDescription job);

        /// <summary>
        /// Returns bool, as JobsStop does, while JobsStart returns nothing.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        bool JobsDelete(string jobId);

        [OperationContract, FaultContract(typeof(inPointFault))]
        JobDescription JobsGetJob(string jobId);

        [OperationContract, FaultContract(typeof(inPointFault))]
        List<LogEntry> JobsGetLog(string jobId);

        /// <summary>
        /// Both list operations filter by a Product value. The running-jobs variant returns a
        /// subset by name only; no other argument distinguishes them.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        List<JobDescription> JobsListAllJobs(Product norneniaProduct);

        [OperationContract, FaultContract(typeof(inPointFault))]
        List<JobDescription> JobsListRunningJobs(Product norneniaProduct);

        /// <summary>
        /// active is a plain bool, so an omitted value over SOAP means false.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        void JobsSetStatus(string jobId, bool active);

        [OperationContract, FaultContract(typeof(inPointFault))]
        void JobsStart(string jobId);

        /// <summary>
        /// Returns a bool where JobsStart returns void.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        bool JobsStop(string jobId);

        /// <summary>
        /// Takes the whole JobDescription, as JobsCreate does.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        void JobsUpdate(JobDescription job);

        //
        // API - DocDesk
        //
        [OperationContract]
        [WebGet(UriTemplate = "doc?uri={norneniaUriText}")]
        DocumentFolderDTO GetDocumentFolder(string norneniaUriText);

        /// <summary>
        /// This operation and GetDocumentFolder above are reachable by GET at doc_contents and doc.
        /// The eid and uri query values bind to the parameters by name. No ResponseFormat is set,
        /// so the endpoint behavior's default format applies, unlike the JSON action routes.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "doc_contents?eid={eid}")]
        DocumentContentFolderDTO GetDocumentContents(string eid);

        //
        // Document operations
        //

        [OperationContract]
        bool IsDocumentOperationAllowed(string user, DocumentRights right, 
                                        string docUri, List<NameValue> properties);

        /// <summary>
        /// This operation and the two after it refuse compiled C# calls. The first two return a
        /// string; DocumentIsNameUnique returns a NameUniqueResult.
        /// </summary>
        [Obsolete("This method was replaced with UnifyWCF.ValidateDocumentNameForCreate! Will be removed after 2020.2!", error: true)]
        [OperationContract]
        string DocumentIsNameUniqueForCreate(string textUri, string newDocName);

        [OperationContract]
        [Obsolete("This method was replaced with UnifyWCF.ValidateElementNameForCreate! Will be removed after 2020.2!", error: true)]
        string DocumentIsNameUniqueForUpdate(string textUri, string docName);

        [OperationContract]
        [Obsolete("This method was replaced with UnifyWCF.ValidateNameForUpdate and UnifyWCF.ValidateDocumentNameForCreate! Will be removed after 2020.4!", error: true)]
        NameUniqueResult DocumentIsNameUnique(string textUri, string webDavName);

        /// <summary>
        /// Returns IList of the IDocument interface, so the runtime element type must be one the
        /// serializer knows.
        /// </summary>
        [OperationContract]
        IList<IDocument> DocumentVersions(string textUri, bool excludeContentInfo);

        /// <summary>
        /// keepVersions is a list of ints. The result type is nested inside DocumentDeleteResult.
        /// </summary>
        [OperationContract]
        DocumentDeleteResult.FailedPurgedItem DocumentCleanupVersion(string documentItemUri, List<int> keepVersions);

        /// <summary>
        /// Returns the thumbnail as a raw byte array in the message body.
        /// </summary>
        [OperationContract]
        byte[] GetDocumentThumbnail(string textUri);

        // Cloud
        [OperationContract, FaultContract(typeof(inPointFault))]
        Dictionary<string, string> CloudItemFind(string itemUri);

        /// <summary>
        /// With no UriTemplate, WebGet uses the operation name as the path and one query value per
        /// parameter, for example
        /// IsFileAllowed?archive=1&amp;unit=2&amp;fileName=a.pdf&amp;fileSize=1024. The short and
        /// long values are parsed from text, and the bool result is written as JSON. CloudItemFind
        /// above declares inPointFault.
        /// </summary>
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        bool IsFileAllowed(short archive, short unit, string fileName, long fileSize);

        /// <summary>
        /// A method named DocumentRights does not clash with the DocumentRights alias used as a
        /// parameter type in IsDocumentOperationAllowed, because a type position looks up only
        /// types and namespaces.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        DocumentRightList DocumentRights(string itemUri);

        //File

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool IsFileAllowedRepositoryName(string repositoryName, string fileName, long fileSize);

        /// <summary>
        /// Three IsFileAllowed variants identify the repository by archive and unit, by name, or by
        /// id. All three also take the file name and size.
        /// </summary>
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        bool IsFileAllowedRepositoryId(int repositoryId, string fileName, long fileSize);

        /// <summary>
        /// purge is a plain bool. The result is a DocumentDeleteResult rather than void.
        /// </summary>
        [OperationContract]
        DocumentDeleteResult DocumentDelete(List<string> docTextUris, bool purge);

        /// <summary>
        /// Takes one item uri and returns a string.
        /// </summary>
        [OperationContract]
        string MarkItemForDeleteDefinite(string itemUri);

        //
        // Desk containers
        //
        [OperationContract]
        void DeleteDocumentsFromDesk(List<string> docTextUris);


        //
        // API - DocDesk - Logical delete/restore
        //

        [OperationContract]
        void DocumentRestoreLogical(List<string> docTextUris);

        /// <summary>
        /// Logical delete and restore both take a list of document uris and return nothing.
        /// </summary>
        [OperationContract]
        void DocumentDeleteLogical(List<string> docTextUris);

        //
        // API - FileBuffer
        //
        [OperationContract]
        NorneniaFileHandle FileUploadStart(byte[] data);

        /// <summary>
        /// Carries no offset, so where a chunk lands is decided by the server's state for that
        /// handle, not by the request. FileUploadPartOffset names the position explicitly.
        /// </summary>
        [OperationContract]
        void FileUploadPart(NorneniaFileHandle id, byte[] data);

        /// <summary>
        /// offset is a long, so positions beyond the int range can be addressed.
        /// </summary>
        [OperationContract]
        void FileUploadPartOffset(NorneniaFileHandle id, long offset, byte[] data);

        /// <summary>
        /// Takes only the handle, like FileDownloadGetCheckSum.
        /// </summary>
        [OperationContract]
        void FileDeletePart(NorneniaFileHandle id);

        /// <summary>
        /// A caller reading 1000 bytes in 400-byte parts asks for (0, 400), (400, 400) and (800,
        /// 200). The offset is a long but the length an int.
        /// </summary>
        [OperationContract]
        byte[] FileDownloadPart(NorneniaFileHandle id, long offset, int length);

        /// <summary>
        /// Returns the checksum as a string for the whole handle, not per part.
        /// </summary>
        [OperationContract]
        string FileDownloadGetCheckSum(NorneniaFileHandle id);

        /// <summary>
        /// Combines FileDownloadPart and FileDownloadGetCheckSum in one round trip. checkSum comes
        /// back in the same response message as the bytes.
        /// </summary>
        [OperationContract]
        byte[] FileDownloadPartAndCheckSum(NorneniaFileHandle id, long offset, int length, out string checkSum);

        //
        // API - DocLib
        //

        [OperationContract]
        NorneniaDocument DocumentRetrieve(string itemTextUri, string textEid,
                                                bool includeContentInfo, RetrieveOptions options = null);

        /// <summary>
        /// searchValue is typed object, so the serializer writes its runtime type into the message.
        /// Primitives round-trip; other types must be known to the contract. options defaults to
        /// null only for C# callers, though SOAP omission also yields null.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        NorneniaDocument DocumentRetrieveBySearch(int hierarchyId, string searchField, object searchValue,
                                                    RetrieveOptions options = null);

        /// <summary>
        /// Returns a bool and declares no FaultContract, unlike DocumentRetrieveAsPdf below.
        /// </summary>
        [OperationContract]
        bool DocumentEnsurePdf(string textItemUri);

        /// <summary>
        /// Takes a continueId string alongside the item uri and declares inPointFault.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        RetrieveAsPdfResult DocumentRetrieveAsPdf(string textItemUri, string continueId);

        /// <summary>
        /// Returns a string, while DocumentModify with the same arguments returns nothing.
        /// </summary>
        [OperationContract]
        string DocumentCreate(string itemTextUri, NorneniaDocument webDoc, ArchiveOptions options = null);

        [OperationContract]
        void DocumentModify(string itemTextUri, NorneniaDocument webDoc, ArchiveOptions options = null);

        /// <summary>
        /// Only locking takes userMachineName; DocumentUnlock needs just the uri. Both declare
        /// inPointFault.
        /// </summary>
        [OperationContract, FaultContract(typeof(inPointFault))]
        void DocumentLock(string itemTextUri, string userMachineName);

        [OperationContract, FaultContract(typeof(inPointFault))]
        void DocumentUnlock(string itemTextUri);

        /// <summary>
        /// Takes a single uri string and options, and returns a bool.
        /// </summary>
        [OperationContract]
        bool DocumentRestoreVersion(string documentItemUriWithVersion, ArchiveOptions options = null);

        /// <summary>
        /// Single copy and move take a replacement NorneniaDocument and return a string. The
        /// Multiple variants below take no document and return bool.
        /// </summary>
        [OperationContract]
        string DocumentCopy(string sourceDocumentItemURI, string targetFolderItemURI,
                                   NorneniaDocument newWebDoc, ArchiveOptions options = null);

        [OperationContract]
        string DocumentMove(string sourceDocumentItemURI, string targetFolderItemURI,
                                   NorneniaDocument newWebDoc, ArchiveOptions options = null);

        /// <summary>
        /// Takes a list of source uris and one target folder.
        /// </summary>
        [OperationContract]
        bool DocumentCopyMultiple(List<string> sourceDocumentItemURIs, string targetFolderItemURI,
                                         ArchiveOptions options = null);

        [OperationContract]
        bool DocumentMoveMultiple(List<string> sourceDocumentItemURIs, string targetFolderItemURI,
                                         ArchiveOptions options = null);

        /// <summary>
        /// Returns NameValueEx entries rather than the NameValue type used for input elsewhere.
        /// </summary>
        [OperationContract]
        List<NameValueEx> DocumentListProperties(string itemTextUri);

        /// <summary>
        /// Lists storage schemes for one item uri.
        /// </summary>
        [OperationContract]
        List<StorageSchemeInfo> DocumentListStorageSchemes(string itemTextUri);

        //
        // API - DocDesk - Notes
        //

        ItemNotes ItemGetNotes(ItemURI uri);
        /// <summary>
        /// None of the four notes members carry OperationContract, so WCF does not expose them.
        /// Only in-process code holding the interface can call them.
        /// </summary>
        bool ItemInsertNotes(ItemURI itemUri, ItemNotes itemNotes);
        bool ItemUpdateNotes(ItemURI itemUri, ItemNotes itemNotes);
        bool ItemSaveNotes(ItemURI uri, ItemNotes itemNotes);

        //
        // API - Localization
        //
        [OperationContract]
        int LocalizationSet(int id, string area, string language, string value);

        /// <summary>
        /// Takes and returns lists of LocalizationValue, while LocalizationSet above returns a
        /// single int.
        /// </summary>
        [OperationContract]
        List<LocalizationValue> LocalizationSetAll(string area, string language, List<LocalizationValue> localizations);

        /// <summary>
        /// allowDefault is a required bool. Over SOAP an omitted value means false.
        /// </summary>
        [OperationContract]
        string LocalizationGet(int id, string language, bool allowDefault);

        /// <summary>
        /// Reads a whole area for one language, with the same allowDefault switch as
        /// LocalizationGet.
        /// </summary>
        [OperationContract]
        List<LocalizationValue> LocalizationGetAll(string area, string language, bool allowDefault);

        /// <summary>
        /// Deletes by area and language only, with no per-value id.
        /// </summary>
        [OperationContract]
        void LocalizationDelete(string area, string language);

        /// <summary>
        /// Returns a list of LocalizationCopy entries for the copied area.
        /// </summary>
        [OperationContract]
        List<LocalizationCopy> LocalizationCopyArea (string sourceArea, string targetArea);

        //
        // API - Lookup
        //
        [OperationContract]
        List<Dictionary<string, object>> LookupGetMasterLinkRows(int masterRepId, int linkRepId, string linkRepValue,
            SearchOptions searchOptions);

        /// <summary>
        /// The Filtered variants take LookupOptions where the others take SearchOptions. Each row
        /// is a dictionary whose object values are serialized with their runtime types.
        /// </summary>
        [OperationContract]
        List<Dictionary<string, object>> LookupGetFilteredMasterLinkRows(int masterRepId, int linkRepId, string linkRepValue,
            LookupOptions lookupOptions);

        /// <summary>
        /// Same row shape as the master-link queries, for a single repository.
        /// </summary>
        [OperationContract]
        List<Dictionary<string, object>> LookupGetRows(int repositoryId, string value, SearchOptions searchOptions);

        [OperationContract]
        List<Dictionary<string, object>> LookupGetFilteredRows(int repositoryId, string value, LookupOptions lookupOptions);

        /// <summary>
        /// Takes the owning item uri with the repository id and returns an int.
        /// </summary>
        [OperationContract]
        int LookupUpdateRows(string itemUriText, int repositoryId, List<Dictionary<string, object>> values);

        /// <summary>
        /// Deletes rows by seqIds and returns a bool.
        /// </summary>
        [OperationContract]
        bool LookupDeleteRows(string itemUriText, int repositoryId, List<int> seqIds);

        [OperationContract]
        List<RepositoryField> LookupGetFields(int repositoryId);

        //
        //  API - HierarchyClient
        //
        [OperationContract]
        [WebGet(UriTemplate = "hie?uri={norneniaUri}", ResponseFormat = WebMessageFormat.Json)]
        HierarchyFolderDTO GetHierarchyFolder(string norneniaUri);

        /// <summary>
        /// GetHierarchyFolder above is a JSON GET at hie, with the uri query value bound to
        /// norneniaUri. RepositoryCreateItem returns a string.
        /// </summary>
        [OperationContract]
        string RepositoryCreateItem ( string itemUriParent, List<NameValue> masterItemFields );

        /// <summary>
        /// getNextFolderLevelInfo is a required bool. Over SOAP, omission means false.
        /// </summary>
        [OperationContract]
        List<NameValueEx> RepositoryGetItemInfo(string itemUri, bool getNextFolderLevelInfo);

        [OperationContract]
        string RepositoryModifyItem ( string itemUri, List<NameValue> masterItemFields );

        [OperationContract]
        bool RepositoryDeleteItem ( string itemUri );

        /// <summary>
        /// Takes the fields to apply at the target along with the source and target uris.
        /// </summary>
        [OperationContract]
        string RepositoryMoveItem ( string sourceItemUri, string targetItemUri, List<NameValue> masterItemFields );

        /// <summary>
        /// Counts by uri and returns an int.
        /// </summary>
        [OperationContract]
        int RepositoryLevelCountItem ( string itemUri );

        /// <summary>
        /// Takes the target uri first and a list of document uris.
        /// </summary>
        [OperationContract]
        void RepositoryPublishDocuments(string targetItemUri, List<string> sourceDocTextUris);

        //
        //  API - Desk
        //
        [OperationContract]
        void RepositoryLogicalDeleteItem(string itemUri);

        /// <summary>
        /// Logical delete and restore each take one item uri and return nothing.
        /// </summary>
        [OperationContract]
        void RepositoryLogicalRestoreItem(string itemUri);

    /// <summary>
    /// expiration is a DateTime value type, so it is always present. A SOAP request that omits it
    /// delivers DateTime's default value.
    /// </summary>
    [OperationContract]
        string HierarchyShareItem (
            int hierarchyId,
            string shareName,
            string uri,
            List<AssignedRights> rights,
            DateTime expiration);

        /// <summary>
        /// Same arguments as HierarchyShareItem and also returns a string.
        /// </summary>
        [OperationContract]
        string HierarchyShareDocument(
            int hierarchyId,
            string shareName,
            string uri,
            List<AssignedRights> rights,
            DateTime expiration);

        /// <summary>
        /// Removes a share by its uri and returns a bool.
        /// </summary>
        [OperationContract]
        bool HierarchyRemoveShare(string shareUri);

        /// <summary>
        /// This operation and the next two refuse compiled C# calls but stay in the service
        /// contract.
        /// </summary>
        [Obsolete("This method was replaced with ItemIsNameUnique! Will be removed after 2020.2!", error: true)]
        [OperationContract]
        string ItemIsNameUniqueForCreate(string parentUri, string newItemName);

        [OperationContract]
        [Obsolete("This method was replaced with ItemIsNameUnique! Will be removed after 2020.2!", error: true)]
        string ItemIsNameUniqueForUpdate(string itemUri, string itemName);

        [OperationContract]
        [Obsolete("This method was replaced with UnifyWCF.ElementIsNameUnique! Will be removed after 2020.4!", error: true)]
        NameUniqueResult ItemIsNameUnique(string parentUri, string webDavName);

        /// <summary>
        /// Looks up by repository field id; GetColumnLevelReferences looks up by column name across
        /// tables.
        /// </summary>
        [OperationContract]
        List<string> GetFieldLevelReferences(int repositoryFieldId);

        /// <summary>
        /// fullTableNames is a list, so several tables are checked in one call.
        /// </summary>
        [OperationContract]
        List<string> GetColumnLevelReferences(string columnName, List<string> fullTableNames);

        /// <summary>
        /// Both recycle-bin operations are parameterless and return the same entry type.
        /// </summary>
        [OperationContract]
        List<RecycleBinEntry> RecycleBinListAll();

        [OperationContract]
        List<RecycleBinEntry> RecycleBinList();

        //
        // Item operations
        //

        [OperationContract]
        bool IsItemOperationAllowed(string user, FolderRights right, string itemUri,
                                    List<NameValue> properties);

        /// <summary>
        /// Returns FolderDocumentRights for one item. IsItemOperationAllowed above checks a single
        /// FolderRights value for a named user.
        /// </summary>
        [OperationContract]
        FolderDocumentRights HierarchyFolderRights(string itemUri);

        /// <summary>
        /// Returns a list of int ids.
        /// </summary>
        [OperationContract]
        List<int> HierarchyAclsListAllowed();
        /// <summary>
        /// Also returns a list of ints; HierarchyShareListAllowed returns ElementLink objects.
        /// </summary>
        [OperationContract]
        List<int> HierarchyShareListAllowedId();

        [OperationContract]
        List<ElementLink> HierarchyShareListAllowed();

        /// <summary>
        /// Refuses compiled C# calls.
        /// </summary>
        [OperationContract]
        [Obsolete("This method was replaced with UnifyWCF.HierarchyShareIsNameUnique! Will be removed after 2020.4!", error: true)]
        NameUniqueResult HierarchyShareIsNameUnique(string webDavName);

        /// <summary>
        /// Returns a single string rather than a list.
        /// </summary>
        [OperationContract]
        string HierarchyPreprocessedIdList();

        /// <summary>
        /// Takes only a hierarchy id and returns nothing.
        /// </summary>
        [OperationContract]
        void HierarchyCreateDefaultResultFormat (int hierarchyId);

        //
        //  API - HierarchyClient
        //

        // For inPoint.Admin only. Clears the hierarchy item's content (aka folder syncs).
        [OperationContract]
        void ItemClearContents(string textUri);

        /// <summary>
        /// resolveLink is a required bool; SOAP omission means false. NotificationGetReport below
        /// is SOAP-only.
        /// </summary>
        [OperationContract]
        string ItemResolveSimpleUri (string simpleItemuri, bool resolveLink);

        //
        // API - Notification
        //
        [OperationContract]
        Report NotificationGetReport();

     

        /// <summary>
        /// WebInvoke defaults to POST. Wrapped lets the body carry all fifteen arguments as members
        /// named after the parameters, such as a JSON object with senderName and title members; a
        /// bare body could hold only one. Priority resolves through the using alias to the
        /// notification library's type.
        /// </summary>
        [WebInvoke(
            BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        Guid NotificationSendEmail(string senderName, string senderAddress, string source,
       string[] objectIds,
       string recipientId, string recipientName, string recipientAddress, AddressType recipientType,
       string title, string body,
       MessageFormat format, Priority priority,
       DateTime delivery, Reoccurrence reoccurrence, DateTime expiration);

    /// <summary>
    /// recipients is a single string here, not an array, while attachments is a string array.
    /// </summary>
    [WebInvoke(
            BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        Guid NotificationSendEmailWithAttachment(string senderName, string senderAddress, string source,
            string recipients, string title, string body,
            string[] attachments);

        /// <summary>
        /// Takes document uris instead of attachment strings, plus the sendPdfExtension flag.
        /// </summary>
        [WebInvoke(
            BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        Guid NotificationSendEmailWithAttachmentDocument(string senderName, string senderAddress, string source,
            string recipients, string title, string body,
            string[] textItemUris, bool sendPdfExtension);

        /// <summary>
        /// Has the same parameters as NotificationSendEmailAsText, so the message format is chosen
        /// by which operation is called, not by an argument.
        /// </summary>
        [WebInvoke(
            BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        Guid NotificationSendEmailAsHtml(
            string senderName, string senderAddress, string source,
            string recipientId, string recipientName, string recipientAddress,
            string title, string body,
            Priority priority, DateTime delivery);

        /// <summary>
        /// Same wrapped POST shape as the HTML variant.
        /// </summary>
        [WebInvoke(
            BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        Guid NotificationSendEmailAsText(
            string senderName, string senderAddress, string source,
            string recipientId, string recipientName, string recipientAddress,
            string title, string body,
            Priority priority, DateTime delivery);

        /// <summary>
        /// Takes a Recipient array instead of one recipient's id, name and address.
        /// </summary>
        [WebInvoke(
            BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        Guid NotificationSendEmailsAsHtml(
            string senderName, string senderAddress, string source,
            Recipient[] recipients,
            string title, string body,
            Priority priority,
            DateTime delivery);

        /// <summary>
        /// Adds a Reoccurrence to NotificationSendEmailsAsHtml.
        /// </summary>
        [WebInvoke(
            BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        Guid NotificationSendEmailsAsHtmlReoccurring(
            string senderName, string senderAddress, string source,
            Recipient[] recipients,
            string title, string body,
            Priority priority,
            DateTime delivery,
            Reoccurrence reoccurrence);

        /// <summary>
        /// The text variants take EmailRecipient arrays, whereas the HTML variants take Recipient
        /// arrays.
        /// </summary>
        [WebInvoke(
           BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        Guid NotificationSendEmailsAsText(
            string senderName, string senderAddress, string source,
            EmailRecipient[] recipients,
            string title, string body,
            Priority priority,
            DateTime delivery);

        /// <summary>
        /// Adds a Reoccurrence to NotificationSendEmailsAsText.
        /// </summary>
        [WebInvoke(
           BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        Guid NotificationSendEmailsAsTextReoccurring(
            string senderName, string senderAddress, string source,
            EmailRecipient[] recipients,
            string title, string body,
            Priority priority,
            DateTime delivery,
            Reoccurrence reoccurrence);       

        /// <summary>
        /// Uses RecipientById entries, still in the wrapped POST form.
        /// </summary>
        [WebInvoke(
            BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        Guid NotificationSendEmailsByIdAsHtml(
            string senderName, string senderAddress, string source,
            RecipientById[] recipients,
            string title, string body,
            Priority priority,
            DateTime delivery);

        /// <summary>
        /// A plain WebGet with no template answers GET on the operation name path, here with no
        /// query values.
        /// </summary>
        [WebGet]
        [OperationContract]
        List<Delivery> NotificationGetErrors();
    

        [OperationContract]
        [WebGet]
        List<Delivery> NotificationGetUnDeliverable();

        /// <summary>
        /// userId is a string, so it is taken from the query as text without conversion.
        /// </summary>
        [OperationContract]
        [WebGet]
        List<Delivery> NotificationGetDeliveryByUserId(string userId);

        /// <summary>
        /// Filters by an object id string.
        /// </summary>
        [WebGet]
        [OperationContract]
        List<Delivery> NotificationGetDeliveriesByObjectId(string objectId);

        /// <summary>
        /// timespanInMinutes arrives as a query value, as in
        /// NotificationGetDeliveriesUpcoming?userId=u1&amp;timespanInMinutes=60. A non-integer
        /// value makes the request fail before it reaches the implementation.
        /// </summary>
        [OperationContract]
        [WebGet]
        List<Delivery> NotificationGetDeliveriesUpcoming(string userId, int timespanInMinutes); 

        /// <summary>
        /// Takes only the user id.
        /// </summary>
        [OperationContract]
        [WebGet]
        List<Delivery> NotificationGetDeliveriesReoccurring(string userId);
      

        /// <summary>
        /// Returns a single User for the user id string.
        /// </summary>
        [WebGet]
        [OperationContract]
        User NotificationGetUser(string userId);

        /// <summary>
        /// Wrapped so its four arguments can travel together in the POST body.
        /// </summary>
        [WebInvoke(
           BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        void NotificationSetUserIntervalConfig(
            string userId,
            string source,
            Priority priority,
            Interval interval);

        /// <summary>
        /// Parameterless list of all notification users.
        /// </summary>
        [OperationContract]
        [WebGet]
        List<User> NotificationGetUsers();

        /// <summary>
        /// This operation and the three after it are exposed through WebGet, so a GET on their
        /// operation-name path invokes them with no body.
        /// </summary>
        [OperationContract]
        [WebGet]
        void NotificationCleanUp();

        [OperationContract]
        [WebGet]
        void NotificationDeleteUndeliverable();

        [WebGet]
        [OperationContract]
        void NotificationResetRetry();

        [WebGet]
        [OperationContract]
        void NotificationDeliverAll();

        /// <summary>
        /// The single argument comes from the interval query value, which WCF must be able to
        /// convert from text.
        /// </summary>
        [WebGet]
        [OperationContract]
        void NotificationDeliverInterval(Interval interval);

        /// <summary>
        /// WebInvoke with the default bare body style allows one body parameter, so the IntervalDB
        /// object is the whole POST body.
        /// </summary>
        [OperationContract]
        [WebInvoke]
        void NotificationDeliverIntervalDB(IntervalDB interval);

        /// <summary>
        /// Returns the IntervalDB entries accepted by NotificationDeliverIntervalDB.
        /// </summary>
        [OperationContract]
        [WebGet]
        List<IntervalDB> NotificationGetIntervals();

        /// <summary>
        /// TestException returns nothing; TestEx returns a string.
        /// </summary>
        [OperationContract]
        void TestException(string message);

        [OperationContract]
        string TestEx(string message);

        /// <summary>
        /// delivery and expires are strings here, not DateTime as in the send operations. Because
        /// the body is wrapped, the member for the third argument is named reoccurance, as spelled
        /// in the parameter.
        /// </summary>
        [WebInvoke(
            BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        Guid NotificationTestSend(string email, string delivery, Reoccurrence reoccurance, string expires);

        /// <summary>
        /// Wrapped, even with a single argument.
        /// </summary>
        [WebInvoke(
            BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        void NotificationTest(string email);

        /// <summary>
        /// Returns a FixInterval value for a GET with no query values.
        /// </summary>
        [OperationContract]
        [WebGet]
        FixInterval NotificationGetImmediateIntervalId();

        /// <summary>
        /// Parameterless and SOAP-only.
        /// </summary>
        [OperationContract]
        void NotificationDeleteErrors();

        /// <summary>
        /// NotificationDelete takes a Guid; NotificationDeleteByMessageId takes the id as a string.
        /// </summary>
        [OperationContract]       
        void NotificationDelete(Guid messageId);

        [OperationContract]
        void NotificationDeleteByMessageId(string messageId);

        //
        // Navigation
        //

        [OperationContract]
        [WebGet(UriTemplate = "item?uri={textUri}")]
        Nornenia.API.Result.ItemResult GetItem(string textUri);

        /// <summary>
        /// GetItem above answers GET at item with the uri query value. Here page is parsed from the
        /// query as an int, and orderBy and sortOrder stay strings.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "folderItems?uri={itemTextUri}&page={page}&orderBy={orderBy}&sortOrder={sortOrder}")]
        Nornenia.API.Result.FolderResult GetFolderItems(string itemTextUri, int page, string orderBy, string sortOrder);

        /// <summary>
        /// Filtered variant of GetFolderItems: instead of page and sort arguments, it takes a
        /// SearchParam list and SearchOptions.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "folderItems?uri={itemTextUri}")]
        Nornenia.API.Result.FolderResult GetFilteredFolderItems(string itemTextUri, List<SearchParam> searchParams, SearchOptions searchOptions);

        /// <summary>
        /// Same paging and sorting parameters as GetFolderItems, at the documents path.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "documents?uri={itemTextUri}&page={page}&orderBy={orderBy}&sortOrder={sortOrder}")]
        Nornenia.API.Result.DocumentResult GetDocuments(string itemTextUri, int page, string orderBy, string sortOrder);

        /// <summary>
        /// Declares its own documents/filter template.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "documents/filter?uri={itemTextUri}")]
        Nornenia.API.Result.DocumentResult GetFilteredDocuments(string itemTextUri, List<SearchParam> searchParams, SearchOptions searchOptions);

        /// <summary>
        /// The count operations are SOAP-only and take the same search parameters as the filtered
        /// queries.
        /// </summary>
        [OperationContract]
        int HierarchyGetElementCount(string itemTextUri, List<SearchParam> searchParams);

        /// <summary>
        /// Takes two SearchParam lists: one for the element set, one for locating the element.
        /// </summary>
        [OperationContract]
        Nornenia.API.Result.ObjectPosition HierarchyGetElementPosition(string itemTextUri, List<SearchParam> searchParams, List<SearchParam> elementPositionSearchParams, SearchOptions searchOptions);        

        /// <summary>
        /// Document counterpart of HierarchyGetElementCount.
        /// </summary>
        [OperationContract]
        int HierarchyGetDocumentCount(string itemTextUri, List<SearchParam> searchParams);

        /// <summary>
        /// Declares its own documents/search template. The search fields are declared as
        /// the IFormSearchField interface, so their concrete types must be among the service known
        /// types.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "documents/search?uri={itemTextUri}")]
        Nornenia.API.Result.DocumentResult HierarchySearchDocuments(string itemTextUri, List<IFormSearchField> searchFields, SearchOptions searchOptions);

        /// <summary>
        /// Declares its own documents/position template.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "documents/position?uri={itemTextUri}")]
        Nornenia.API.Result.ObjectPosition HierarchyGetDocumentPosition(string itemTextUri, List<SearchParam> searchParams, List<SearchParam> docPositionSearchParams, SearchOptions searchOptions);

        //
        //  WebDAV API
        //

        [OperationContract]
        [WebGet]
        IList<Nornenia.API.Result.DavHierarchyItem> WebDavListHierarchyItemsByUri(string uri);

        /// <summary>
        /// The ByUri and ByPath variants return the same item type, so only the addressing of the
        /// request differs.
        /// </summary>
        [OperationContract]
        [WebGet]
        IList<Nornenia.API.Result.DavHierarchyItem> WebDavListHierarchyItemsByPath(string path);

        /// <summary>
        /// Maps a path to a string result.
        /// </summary>
        [OperationContract]
        [WebGet]
        string WebDavResolveHierarchyPath(string path);

        /// <summary>
        /// Maps the other way, from a uri to a path.
        /// </summary>
        [OperationContract]
        [WebGet]
        string WebDavResolveUriToPath(string uri);

        /// <summary>
        /// Has no WebGet, so it is SOAP-only. The tuple-returning WebDavResolveUriToFullPathEx
        /// after it has no OperationContract and is reachable only by in-process callers.
        /// </summary>
        [OperationContract]
        string WebDavResolveUriToFullPath(string uri);

        (string path, bool isChild) WebDavResolveUriToFullPathEx(string uri);

        /// <summary>
        /// Reverse of WebDavResolveUriToFullPath, also SOAP-only.
        /// </summary>
        [OperationContract]
        string WebDavResolveFullPathToUri(string path);

        /// <summary>
        /// GET path derives from the operation name.
        /// </summary>
        [OperationContract]
        [WebGet]
        IList<Nornenia.API.Result.WebDavDocument> WebDavGetDocuments(string uri);

        /// <summary>
        /// The overload needs its own operation name because a contract cannot hold two operations
        /// both called WebDavGetDocuments. Without Name, loading the contract fails.
        /// </summary>
        [OperationContract(Name="WebDavGetDocumentsEx")]
        [WebGet]
        IList<Nornenia.API.Result.WebDavDocument> WebDavGetDocuments(string uri, string docProperty, string docPropertyValue);

        //
        // API - AccessControl - Element
        //
        [OperationContract]
        List<AssignedRights> RepositoryGetAssignedRights(int aclId);

        /// <summary>
        /// RepositoryGetAssignedRights above reads an ACL's rights by id; this resets one item's
        /// security by uri.
        /// </summary>
        [OperationContract]
        void RepositoryResetSecurity(string itemUri);

        /// <summary>
        /// Format rules are keyed by formatId, and item rules below by itemUri. Both create
        /// operations return an int.
        /// </summary>
        [OperationContract]
        int RepositoryCreateElementFormatSecurityRule(
            int formatId,
            string itemUri,
            string name,
            string description);

        /// <summary>
        /// Needs both formatId and ruleId.
        /// </summary>
        [OperationContract]
        void RepositoryDeleteElementFormatSecurityRule(int formatId, int ruleId);

        /// <summary>
        /// Takes the SecurityRule object and rights but, unlike RepositorySetSecurityRule, no
        /// itemUri.
        /// </summary>
        [OperationContract]
        void RepositorySetElementFormatSecurityRule(
            SecurityRule rule,
            List<AssignedRights> rights);

        /// <summary>
        /// Parameters are set per ruleId as a list.
        /// </summary>
        [OperationContract]
        void RepositoryDefineElementFormatSecurityRuleParameters(
            int ruleId,
            List<SecurityRuleParam> securityRuleParams);

        /// <summary>
        /// Lists all rules of one format.
        /// </summary>
        [OperationContract]
        List<SecurityRule> RepositoryGetElementFormatSecurityRules(
            int formatId);

        /// <summary>
        /// Fetches one rule by format and rule id.
        /// </summary>
        [OperationContract]
        SecurityRule RepositoryGetElementFormatSecurityRule(
            int formatId, int ruleId);

        /// <summary>
        /// Returns AclInfo for one item.
        /// </summary>
        [OperationContract]
        AclInfo RepositoryGetSecurity(string itemUri);

        /// <summary>
        /// overwriteDifferentChildAcls is a required bool. Over SOAP, omission means false.
        /// </summary>
        [OperationContract]
        void RepositorySetSecurity(
            string itemUri,
            List<AssignedRights> rights,
            bool overwriteDifferentChildAcls);

        /// <summary>
        /// Takes only the item uri.
        /// </summary>
        [OperationContract]
        void RepositoryReevaluateSecurity(string itemUri);

        /// <summary>
        /// For C# callers aclId defaults to 0. A SOAP request omitting it also yields 0, the int
        /// default, so both paths agree.
        /// </summary>
        [OperationContract]
        void RepositorySetPreprocessedSecurity(
            string itemUri,
            List<NameValue> preprocessedProperties,
            List<AssignedRights> rights,
            int aclId = 0);

        /// <summary>
        /// The parameter names Name and Description are capitalized, so wrapped SOAP elements carry
        /// those exact names.
        /// </summary>
        [OperationContract]
        int RepositoryCreateItemSecurityRule(
            string itemUri,
            string Name,
            string Description);

        /// <summary>
        /// Deletes an item rule by uri and rule id.
        /// </summary>
        [OperationContract]
        void RepositoryDeleteItemSecurityRule(
            string itemUri,
            int ruleId);

        /// <summary>
        /// Item counterpart of RepositorySetElementFormatSecurityRule.
        /// </summary>
        [OperationContract]
        void RepositorySetSecurityRule(
            string itemUri,
            SecurityRule rule,
            List<AssignedRights> rights);

        /// <summary>
        /// Item counterpart of RepositoryDefineElementFormatSecurityRuleParameters.
        /// </summary>
        [OperationContract]
        void RepositoryDefineSecurityRuleParameters(
            string itemUri,
            int ruleId,
            List<SecurityRuleParam> securityRuleParams);

        /// <summary>
        /// Lists every rule of one item.
        /// </summary>
        [OperationContract]
        List<SecurityRule> RepositoryGetItemSecurityRules(
            string itemUri);

        /// <summary>
        /// Fetches one item rule.
        /// </summary>
        [OperationContract]
        SecurityRule RepositoryGetItemSecurityRule(
            string itemUri,
            int ruleId);

        /// <summary>
        /// Takes the rule ids as an int array and returns a bool.
        /// </summary>
        [OperationContract]
        bool RepositorySetRulesOrder(
            string itemUri,
            int[] ruleIdsInOrder);

        // API - SearchBox
        //

        [OperationContract]
        [WebGet(UriTemplate = "searchforms/all", ResponseFormat = WebMessageFormat.Json)]
        AllSearchFormsSummariesDTO GetAllSearchFormsSummaries();

        /// <summary>
        /// GetAllSearchFormsSummaries above is a JSON GET at searchforms/all. This route binds its
        /// uri query value to textUri.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "searchform?uri={textUri}", ResponseFormat = WebMessageFormat.Json)]
        SearchFormData GetSearchForm(string textUri);

        /// <summary>
        /// Same route shape as GetSearchForm but returns BaseFormData.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "itemform?uri={textUri}", ResponseFormat = WebMessageFormat.Json)]
        BaseFormData GetItemForm(string textUri);

        /// <summary>
        /// A request of lookup?id=12&amp;kw=ab binds 12 to lookupRepositoryID and ab to keyword. An
        /// absent pkw leaves parentKeyword null, while a non-numeric id fails conversion.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "lookup?id={lookupRepositoryID}&kw={keyword}&pkw={parentKeyword}", ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<IDictionary<string, string>> GetLookupValues(int lookupRepositoryID, string keyword, string parentKeyword);

        /// <summary>
        /// Forms are read and deleted by int id, and created from a whole BasicForm.
        /// </summary>
        [OperationContract]
        BasicForm GetForm(int formID);

        /// <summary>
        /// Returns an int for the created form.
        /// </summary>
        [OperationContract]
        int CreateForm(BasicForm form);

        /// <summary>
        /// Takes the whole BasicForm.
        /// </summary>
        [OperationContract]
        void UpdateForm(BasicForm form);

        /// <summary>
        /// Deletes by id and returns nothing.
        /// </summary>
        [OperationContract]
        void DeleteForm(int formID);

        /// <summary>
        /// The WithXml variant below returns the same BasicForm type.
        /// </summary>
        [OperationContract]
        List<BasicForm> ListFormsInfo();

        /// <summary>
        /// Parameterless, like ListFormsInfo.
        /// </summary>
        [OperationContract]
        List<BasicForm> ListFormsInfoWithXml();

        //
        // API - SQL
        //
        [OperationContract]
        object SqlExecutePredefinedScalar ( string statementId, Nornenia.Archive.Web.NameValue[] arguments );

        /// <summary>
        /// The SQL operations write Nornenia.Archive.Web.NameValue in full, because the NameValue
        /// using alias names the Nornenia.API type used elsewhere. The scalar variant returns
        /// object, whose runtime type travels in the message.
        /// </summary>
        [OperationContract]
        int SqlExecutePredefinedNonQuery(string statementId, Nornenia.Archive.Web.NameValue[] arguments);

        /// <summary>
        /// Returns rows as a NorneniaResultTable.
        /// </summary>
        [OperationContract]
        NorneniaResultTable SqlExecutePredefinedReader(string statementId, Nornenia.Archive.Web.NameValue[] arguments);

        //
        // API - UserGroupClient
        //
        [OperationContract]
        int UserAdminCreateGroup(
            string groupName,
            string description,
            string emailAddress,
            List<int> groupIds,
            List<int> userIds,
            string componentId,
            bool createPublic);

            /// <summary>
            /// UserAdminCreateGroup above takes its fields as arguments, with member lists and
            /// createPublic. This operation takes a list of user ids.
            /// </summary>
            [OperationContract]
        List<int> UserAdminSearchGroupByContains(List<int> userIDs);

        /// <summary>
        /// Searches users by a pattern string.
        /// </summary>
        [OperationContract]
        List<UserInfo> UserAdminSearchUsers(string searchPattern);

        /// <summary>
        /// The "%" default applies only to C# callers of the interface. A SOAP request that omits
        /// searchCriteria delivers null, not "%".
        /// </summary>
        [OperationContract]
        TenantUserDetails UserAdminListUsers(int tenantId, string searchCriteria = @"%");

        /// <summary>
        /// Private and public groups are searched by separate operations with the same signature.
        /// </summary>
        [OperationContract]
        List<GroupInfo> UserAdminSearchPrivateGroups(string searchPattern);

        [OperationContract]
        List<GroupInfo> UserAdminSearchPublicGroups(string searchPattern);

        /// <summary>
        /// Obsolete without error, so C# callers get a warning but still compile. Its "%" and false
        /// defaults are again C# compile-time values only.
        /// </summary>
        [OperationContract]
        [Obsolete("This is an old method, used by inPoint.Admin pre 2019.1., Replaced with UserAdminListPrincipals()")]
        TenantGroupDetails UserAdminListGroups(int tenantId, string searchCriteria = "%", bool includePrivateGroups = false);

        /// <summary>
        /// Also a warning-only Obsolete. UserListPrincipals below returns the same type without a
        /// tenant argument.
        /// </summary>
        [OperationContract]
        [Obsolete("This method should now be called from inPoint.Core via AdminAPI.Users.FindPrincipals()")]
        PrincipalSearchResult UserAdminListPrincipals(
            int tenantId,
            PrincipalSearchOptions searchOption);

        [OperationContract]
        PrincipalSearchResult UserListPrincipals(PrincipalSearchOptions searchOptions);

        /// <summary>
        /// Both create and update return UserDetails.
        /// </summary>
        [OperationContract]
        UserDetails UserAdminCreateUser(UserDetails newUser);

        [OperationContract]
        UserDetails UserAdminUpdateUser(UserDetails existingUser);

        /// <summary>
        /// Takes a GroupDetails object and returns one, whereas UserAdminCreateGroup takes separate
        /// fields and returns an int.
        /// </summary>
        [OperationContract]
        GroupDetails UserAdminCreateGroup2(GroupDetails newGroup);

        /// <summary>
        /// Public and private data are stored as byte arrays under string keys, each with set,
        /// clear and get operations.
        /// </summary>
        [OperationContract]
        void UserSetPublicData(string key, byte[] userData);

        [OperationContract]
        void UserClearPublicData(string key);

        /// <summary>
        /// Returns the stored bytes for the key.
        /// </summary>
        [OperationContract]
        byte[] UserGetPublicData(string key);

        /// <summary>
        /// Private counterpart of UserSetPublicData.
        /// </summary>
        [OperationContract]
        void UserSetPrivateData(string key, byte[] userData);

        [OperationContract]
        void UserClearPrivateData(string key);

        /// <summary>
        /// Private counterpart of UserGetPublicData.
        /// </summary>
        [OperationContract]
        byte[] UserGetPrivateData(string key);

        /// <summary>
        /// Reads by key without naming public or private.
        /// </summary>
        [OperationContract]
        byte[] UserGetAnyData(string key);

        /// <summary>
        /// Clears every private key that begins with keyPrefix.
        /// </summary>
        [OperationContract]
        void UserClearPrivateDataWithPrefix(string keyPrefix);

        /// <summary>
        /// Public counterpart of the prefix clear above.
        /// </summary>
        [OperationContract]
        void UserClearPublicDataWithPrefix(string keyPrefix);


        /// <summary>
        /// Clears by prefix without naming public or private.
        /// </summary>
        [OperationContract]
        void UserClearAllDataWithPrefix(string keyPrefix);
        /// <summary>
        /// Remove the data from cache and cleans "inPointOnly" setting
        /// </summary>
        [OperationContract]
        void UserClearAllData(string key);

        /// <summary>
        /// Parameterless and SOAP-only.
        /// </summary>
        [OperationContract]
        void UserClearElementLinks();

        /// <summary>
        /// Deletes a user by int id.
        /// </summary>
        [OperationContract]
        void UserDelete(int userId);

        /// <summary>
        /// Disable and enable each come in an int-id and a Guid form, and all return bool.
        /// </summary>
        [OperationContract]
        bool UserDisableById(int userId);

        [OperationContract]
        bool UserDisableByGuid(Guid userGuid);

        /// <summary>
        /// Id form of enabling.
        /// </summary>
        [OperationContract]
        bool UserEnableById(int userId);

        [OperationContract]
        bool UserEnableByGuid(Guid userGuid);

        /// <summary>
        /// Membership changes take user and group ids and return nothing.
        /// </summary>
        [OperationContract]
        void UserAddToGroup(int userId, int groupId);

        [OperationContract]
        void UserRemoveFromGroup(int userId, int groupId);

        /// <summary>
        /// Nests childGroupId inside targetGroupId.
        /// </summary>
        [OperationContract]
        void GroupAddToGroup(int childGroupId, int targetGroupId);

        /// <summary>
        /// Takes subgroup and user id lists for one group.
        /// </summary>
        [OperationContract]
        void GroupUpdateMembers(int groupId, List<int> subGroupIds, List<int> userIds);
        
        /// <summary>
        /// Returns GroupInfo, not an int id.
        /// </summary>
        [OperationContract]
        GroupInfo GroupCreate(int tenantId, string userGroupName, string userGroupDescription, string email);

        /// <summary>
        /// Takes GroupDetails and returns a bool.
        /// </summary>
        [OperationContract]
        bool GroupUpdate(GroupDetails groupDetails);

        /// <summary>
        /// Deletes by group id.
        /// </summary>
        [OperationContract]
        void GroupDelete(int groupId);

        [OperationContract]
        GroupInfo GroupGetById(int groupId);
        //
        // API - User Element Link
        //
        [OperationContract]
        bool UserRemoveElementLink(int linkId);
    
        /// <summary>
        /// Removes by uri and LinkType, where UserRemoveElementLink above removes by link id.
        /// </summary>
        [OperationContract]
        bool UserRemoveElementLinkByUri(string itemUri, LinkType linkType);

        /// <summary>
        /// Returns a bool for the added link.
        /// </summary>
        [OperationContract]
        bool UserAddElementLink(string itemUri, string name, LinkType linkType);

        /// <summary>
        /// Parameterless; GlobalGetAllLinks and GlobalGetDocumentLinks also take no arguments.
        /// </summary>
        [OperationContract]
        List<ElementLink> UserGetElementLinks();

        [OperationContract]
        List<ElementLink> GlobalGetAllLinks();

        [OperationContract]
        List<ElementLink> GlobalGetDocumentLinks();

        /// <summary>
        /// Removes by uri alone, with no LinkType.
        /// </summary>
        [OperationContract]
        bool GlobalRemoveElementLinkByUri(string itemUri);

        /// <summary>
        /// Removes all of the caller's links of one LinkType.
        /// </summary>
        [OperationContract]
        void UserDeleteAllElementLink(LinkType linkType);
        
        /// <summary>
        /// Takes both a targetUserId and a targetGroupId as ints.
        /// </summary>
        [OperationContract]
        bool UserAddSubscription(string itemUri, string name, int targetUserId, int targetGroupId);

        /// <summary>
        /// Removes a subscription by link id.
        /// </summary>
        [OperationContract]
        bool UserRemoveSubscription(int linkId);

        /// <summary>
        /// Subscriptions come back as ElementLink objects, like links.
        /// </summary>
        [OperationContract]
        List<ElementLink> UserGetSubscriptions();

        /// <summary>
        /// Parameterless global counterpart of UserGetSubscriptions.
        /// </summary>
        [OperationContract]
        List<ElementLink> GlobalGetAllSubscriptions();

        //
        // API - User
        //
        [OperationContract]
        UserInfo UserGetById(int userId);

        /// <summary>
        /// Looks up by name where UserGetById above looks up by id.
        /// </summary>
        [OperationContract]
        UserInfo UserGetByName(string userName);

        /// <summary>
        /// Takes pageSize and pageNumber as ints along with the search pattern and SearchUserType.
        /// </summary>
        [OperationContract]
        List<UserGroupDTO> ListUsersGroups(string pattern, workplace.AccessControlCommon.SearchUserType type, int pageSize, int pageNumber);

        /// <summary>
        /// Adding and removing members both take a group PrincipalInfo and a member list, and
        /// return an int.
        /// </summary>
        [OperationContract]
        int UserAdminAddMembers(PrincipalInfo group, List<PrincipalInfo> members);

        [OperationContract]
        int UserAdminRemoveMembers(PrincipalInfo group, List<PrincipalInfo> members);

        /// <summary>
        /// Takes a list of user ids and returns their details.
        /// </summary>
        [OperationContract]
        List<UserDetails> UserAdminGetUserDetails(List<int> userIds);

        /// <summary>
        /// Group counterpart of UserAdminGetUserDetails.
        /// </summary>
        [OperationContract]
        List<GroupDetails> UserAdminGetGroupDetails(List<int> groupIds);

        /// <summary>
        /// Takes a tenant id and returns DefaultArchiveUnitInfo.
        /// </summary>
        [OperationContract]
        DefaultArchiveUnitInfo GetDefaultInfo(int tenantId);

        /// <summary>
        /// Takes an item uri, email and name, and returns an int.
        /// </summary>
        [OperationContract]
        int UserAddExternal(string itemUri, string email, string name);

        /// <summary>
        /// Checks an email against an item uri.
        /// </summary>
        [OperationContract]
        bool UserIsEmailUniqueForCreate(string itemUri, string email);

        /// <summary>
        /// Cancels by process id.
        /// </summary>
        [OperationContract]
        void CancelWorkflowProcess(int processId);

        /// <summary>
        /// Returns NameId entries with string ids.
        /// </summary>
        [OperationContract]
        List<NameId<string>> WorkflowListForUser();

        /// <summary>
        /// Takes int user and task ids plus a string workflow id.
        /// </summary>
        [OperationContract]
        bool IsTaskAssignedToUser(int userId, int taskId, string wfInternalId);

        /// <summary>
        /// extendedProperties is a single string, while workflow and document properties are
        /// NameValue lists.
        /// </summary>
        [OperationContract]
        int WorflowStart(string wfInternalId, List<NameValue> workflowProperties, List<string> documents,
            List<NameValue> documentProperties, string extendedProperties, string masterItemUri);

        /// <summary>
        /// Lists field names for one workflow id.
        /// </summary>
        [OperationContract]
        List<string> WorflowListVisibleFields(string wfInternalId);

        /// <summary>
        /// WhoAmI returns a string, whereas WhoAmIEx below returns a UserInfo.
        /// </summary>
        [OperationContract]
        string WhoAmI();

        /// <summary>
        /// Parameterless, like WhoAmI.
        /// </summary>
        [OperationContract]
        UserInfo WhoAmIEx();

        /// <summary>
        /// Parameterless and returns a string.
        /// </summary>
        [OperationContract]
        string NorneniaVersion();

    }
}

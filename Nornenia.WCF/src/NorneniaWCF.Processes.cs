using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using log4net;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Archive.Common;
using Nornenia.Archive.Jobs;
using Nornenia.Common;
using Nornenia.Conversion.Service.Contract;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Forms;
using Nornenia.Unify.Common;
using SameBusinessLogicLayer;
using WPCommon;
using static System.String;

namespace Nornenia.WCF
{
    public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal
    {
        /// <summary>
        /// Passes the version filter straight to the business layer and returns its array
        /// unchanged, with no context opened here.
        /// </summary>
        public NorneniaRepository28MinimalResponse[] GetNorneniaRepositories(string distinctVersion)
        {
            return bl.Get_FilteredRepositories(distinctVersion);
        }

        public NorneniaRepository28Response[] GetNorneniaRepositories_V28()
        {
            return bl.Get_FilteredRepositories_V28();
        }

        /// <summary>
        /// Differs from GetNorneniaRepositories_V28 only by passing true to the same business-layer
        /// call.
        /// </summary>
        public NorneniaRepository28Response[] GetNorneniaRepositories_V28_Beta()
        {
            return bl.Get_FilteredRepositories_V28(true);
        }

        /// <summary>
        /// The context exists only inside the using block, so the response is built from data
        /// already fetched while it is still open; the same pattern repeats in the read calls
        /// below.
        /// </summary>
        public NorneniaResponseDTO GetVersionInformation(int userId) {
            using (var db = new DBContext()) {
                return new NorneniaResponseDTO(Util.GetNorneniaInformation(db, userId));
            }
        }

        public NorneniaUserResponse GetAllUsers() {
            using (var db = new DBContext()) {
                return new NorneniaUserResponse(NorneniaUser.GetAllUsers(db));
            }
        }

        public NorneniaRoleResponse GetAllRoles() {
            using (var db = new DBContext()) {
                return new NorneniaRoleResponse(NorneniaRoleList.GetAllRoles(db));
            }
        }

        public NorneniaTenantResponse GetAllTenants() {
            using (var db = new DBContext()) {
                return new NorneniaTenantResponse(NorneniaTenant.GetAllTenants(db));
            }
        }

        public NorneniaUserResponse GetUsersForRole(int roleId) {
            using (var db = new DBContext()) {
                return new NorneniaUserResponse(NorneniaUser.GetUsersForRole(db, roleId));
            }
        }

        /// <summary>
        /// The business layer returns the number of changed documents plus an optional message; for
        /// example 3 documents and message "x" give "3 documents was changed, x", and a null or
        /// empty message drops the comma part.
        /// </summary>
        public string TransferOwnershipForUser(int fromUserId, int toUserId) {
            using (var db = new DBContext()) {
                string msg;
                int documents = bl.TransferOwnershipForUser(db, fromUserId, toUserId, out msg);
                return documents + " documents was changed" + (Util.IsNullOrEmpty(msg) ? "" : ", " + msg);
            }
        }

        public string RemoveUserFromRole(int userId, int roleId) {
            using (var db = new DBContext()) {
                string msg;
                bl.RemoveUserFromRole(db, userId, roleId, out msg);
                // The role-change reply is a fixed sentence with ", message" appended only when
                // the business layer set a non-empty message.
                return string.Format("User was removed from role{0}", Util.IsNullOrEmpty(msg) ? "" : (", " + msg));
            }
        }

        public string AddUserToRole(int userId, int roleId) {
            using (var db = new DBContext()) {
                string msg;
                int queueAlerts;
                // The queued-alert count filled by the business layer is not part of the reply.
                bl.AddUserToRole(db, userId, roleId, out queueAlerts, out msg);
                return string.Format("User was added to role{0}", Util.IsNullOrEmpty(msg) ? "" : (", " + msg));
            }
        }

        public NorneniaProcessResponse CopyProcessFromTo(int processId, int fromUserId, int toUserId) {
            using (var db = new DBContext()) {
                // The copy is made by the business layer, then reloaded under the target user's ID
                // so the response shows the new process as that user sees it.
                var process = bl.CopyProcessFromTo(processId, fromUserId, toUserId);
                return new NorneniaProcessResponse(bl.Get_Process_V27(db, toUserId, process.ProcessID));
            }
        }

        public string GetDatabaseVersion() {
            using (var db = new DBContext()) {
                // Returns the first string the helper reads from this one-column query.
                return Util.GetFirstStringFromDataReader(db, "select patchversion from versiontable");
            }
        }

        /// <summary>
        /// Creation runs in stages: the business layer creates the process and sets the out flag,
        /// then the archive copy is checked, the process is reloaded and a cross-component sync
        /// runs; every stage after creation is skipped when the create returns errors.
        /// </summary>
        public NorneniaProcessResponse CreateProcess (NorneniaProcess process) {
            bool entityProcessGuidFlag = false;
            using (var db = new DBContext()) {
                // The archive is fetched before the create, so the lookup below sees whichever
                // instance Get returned at this point.
                var archive = NorneniaArchive.Get("CreateProcess");

                var result = new NorneniaProcessResponse(bl.CreateProcess(process, out entityProcessGuidFlag));
                var errorMsg = new List<string>();
                // Processes[0] is read below without a length check, so a successful create is
                // expected to return at least one process.
                if (result._errors.IsNullOrEmpty()) {
                    // An empty EntityFolderPath setting turns off archive synchronization for
                    // creates, edits and repository deletes alike.
                    if (!Util.GetSetting("EntityFolderPath").IsEmpty()) {
                        var p = archive.Processes.GetByID(result.Processes[0].Id.ToString());
                        if (p == null) {
                            errorMsg.Add("Could not sync procss");
                        }
                        else
                        {
                            // The response is rebuilt from the stored record under the owner's
                            // user link, replacing the object returned by the create call.
                            result = new NorneniaProcessResponse(bl.Get_Process_V27(db, result.Processes[0].UserLinkId, result.Processes[0].Id));
                        }
                    }
                    // When the business layer sets the flag and a referenced GUID is present, the
                    // response switches to the process that GUID resolves to; an ID of 0 or less
                    // leaves the response as it was.
                    if (entityProcessGuidFlag && !string.IsNullOrEmpty(result.Processes[0].RefProcessGuid))
                    {
                        int intProcessId = bl.GetIntProcessID(result.Processes[0].RefProcessGuid);
                        if (intProcessId > 0)
                        {
                            result = new NorneniaProcessResponse(bl.Get_Process_V27(db, result.Processes[0].UserLinkId, intProcessId));
                        }
                    }
                    // A failure in the cross-component sync is logged and swallowed, so the caller
                    // still receives the successful create response.
                    try
                    {
                        var processesToSync = new List<NorneniaProcess>
                        {
                            result.Processes[0]
                        };
                        bl.SyncCrossComponent(db, processesToSync);
                    }
                    catch (Exception ex)
                    {
                        Log(ex);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Editing follows the same stages as creation but also writes the edited values onto the
        /// archive model's process; any failure there or while reloading replaces the whole
        /// response with a single error message.
        /// </summary>
        public NorneniaProcessResponse EditProcess(NorneniaProcess process)
        {
            bool entityProcessGuidFlag = false;
            using (var db = new DBContext())
            {
                var archive = NorneniaArchive.Get("EditProcess");

                var result = new NorneniaProcessResponse(bl.EditProcess(process, true, out entityProcessGuidFlag));
                if (result._errors.IsNullOrEmpty())
                {
                    if (!Util.GetSetting("EntityFolderPath").IsEmpty())
                    {
                        var p = archive.Processes.GetByID(result.Processes[0].Id.ToString());
                        // If the process cannot be found in the archive, the method returns an
                        // error without reloading or running the cross-component sync.
                        if (p == null)
                            return new NorneniaProcessResponse(new NorneniaErrorsAndLogs("Could not sync process"));

                        try
                        {
                            // Boolean settings are stored as parameter values 1 or 0; numeric and
                            // enum-like settings are copied as they are.
                            p.Name = result.Processes[0].Name;
                            p.Position = result.Processes[0].Position;
                            p.parameters.Set(p.parameters.ArchiveActiveEnabledParamId, result.Processes[0].UseArchiving ? 1 : 0);
                            p.parameters.Set(p.parameters.ArchiveFileStore, result.Processes[0].ArchiveFileStore);
                            p.parameters.Set(p.parameters.ArchiveDefaultFileGroup, result.Processes[0].ArchiveDefaultFileGroup);
                            p.parameters.Set(p.parameters.CheckInAllowTaskProcessesParameterId, result.Processes[0].AllowCheckInDocumentsInActivatedTasks ? 1 : 0);
                            p.parameters.Set(p.parameters.CheckInDeleteTemporaryFilesParameterId, result.Processes[0].AllowCheckInDeletingTemporaryFile ? 1 : 0);
                            // Hiding configuration values yields 0 when off, and when on yields 1
                            // unless UseConfiguration equals 1, which yields 2; for example
                            // HideConfValues true with UseConfiguration 1 stores 2.
                            p.parameters.Set(p.parameters.HideConfValuesAndNotesParameterId, result.Processes[0].HideConfValues ? If.Get(result.Processes[0].UseConfiguration != 1, () => 1, () => 2) : 0);
                            p.parameters.Set(p.parameters.ShowOnlyLatestDataVersionParameterId, result.Processes[0].ShowOnlyLatestDataVersion ? 1 : 0);
                            p.parameters.Set(p.parameters.FTSNumLicenserParameterId, result.Processes[0].FTSMaximumSearchThreads);
                            p.parameters.Set(p.parameters.NumOfKeywords, result.Processes[0].NoOfSentIn);
                            p.parameters.Set(p.parameters.FTSSearchTimeOutParameterId, result.Processes[0].FTSSearchTimeOut);
                            p.parameters.Set(p.parameters.AllowSearchOnCVParameterId, result.Processes[0].AllowSearchOnCV);
                            p.parameters.Set(p.parameters.SearchStringMode, result.Processes[0].SearchStringMode);
                            p.parameters.Set(p.parameters.NumHitsPrPageParameterId, result.Processes[0].NumResultPerPage);
                            p.parameters.Set(p.parameters.ShowOnlyLatestDocParameterId, result.Processes[0].ShowOnlyLatestDoc);
                            p.parameters.Set(p.parameters.SortingOnKeywordParameterId, result.Processes[0].PreferKeywords);
                            p.parameters.Set(p.parameters.SortingOnKeywordTypeParameterId, result.Processes[0].PreferKeywordType);
                            // This parameter is written as 1 on every edit, whatever the request
                            // contains.
                            p.parameters.Set(p.parameters.AllowSearchOnConfParameterId, 1);
                            p.parameters.Set(p.parameters.CompactTreeViewParameterId, result.Processes[0].CompactFolderTreeView ? 1 : 0);
                            p.parameters.Set(p.parameters.EnableFolderBasedSecurityParameterId, result.Processes[0].FolderSecurityOn ? 1 : 0);
                            p.parameters.Set(p.parameters.UseArchiveActiveDurationParamId, result.Processes[0].UseActiveTimeArchiveDuration ? 1 : 0);
                            p.parameters.Set(p.parameters.ArchiveDurationDaysParamId, result.Processes[0].ArchiveDurationDays);
                            p.parameters.Set(p.parameters.ArchiveDurationHoursParamId, result.Processes[0].ArchiveDurationHours);
                            p.parameters.Set(p.parameters.UseArchiveActiveMonthsParamId, result.Processes[0].UseActiveTimeArchiveMonths);
                            p.parameters.Set(p.parameters.ArchiveMonthsOptionParamId, result.Processes[0].ArchiveMonthOption);
                            p.parameters.Set(p.parameters.ArchiveMonthsParamId, result.Processes[0].ArchiveMonthIterator);
                            p.parameters.Set(p.parameters.UseArchiveActiveTimeParamId, result.Processes[0].UseActiveTimeArchive ? 1 : 0);
                            // The parameter set is saved through its own Save before the process
                            // object's Save.
                            p.parameters.Save();

                            p.Save();
                        }
                        catch (Exception ex)
                        {
                            // The business-layer edit has already run by this point and is not
                            // undone here; the caller only gets the generic error.
                            return new NorneniaProcessResponse(new NorneniaErrorsAndLogs("Could not sync process"));
                        }

                        try
                        {
                            // Reloading turns any values changed while saving into the response; a
                            // failure here returns a separate error message.
                            result = new NorneniaProcessResponse( bl.Get_Process_V27(db, result.Processes[0].UserLinkId, result.Processes[0].Id));
                        }
                        catch (Exception ex)
                        {
                            return new NorneniaProcessResponse(new NorneniaErrorsAndLogs("Could not get updated process"));
                        }
                    }
                    // As in creation, a set flag with a referenced GUID switches the response to
                    // the resolved process when its ID is positive.
                    if (entityProcessGuidFlag && !string.IsNullOrEmpty(result.Processes[0].RefProcessGuid))
                    {
                        int intProcessId = bl.GetIntProcessID(result.Processes[0].RefProcessGuid);
                        if (intProcessId > 0)
                        {
                            result = new NorneniaProcessResponse(bl.Get_Process_V27(db, result.Processes[0].UserLinkId, intProcessId));
                        }
                    }
                    // Sync errors are logged only, so a completed edit is reported as successful
                    // even when the cross-component sync fails.
                    try
                    {
                        var processesToSync = new List<NorneniaProcess>
                        {
                            result.Processes[0]
                        };
                        bl.SyncCrossComponent(db, processesToSync);
                    }
                    catch (Exception ex)
                    {
                        Log(ex);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Only the innermost exception is logged and sent back, as a fault with code "0" whose
        /// reason is that exception's message.
        /// </summary>
        public void DeleteProcess(NorneniaProcess process) {
            try {
                bl.DeleteProcess(process);
            }
            catch (Exception e) {
                Log(e.GetBaseException());
                throw new FaultException(new FaultReason(e.GetBaseException().Message), new FaultCode("0"));
            }
        }

        public NorneniaRepository28Response GetRepository(int id)
        {
            return bl.Get_Repository_V28(id);
        }

        public NorneniaRepository28Response CreateRepository(NorneniaRepository repo) {
            // Creation is passed straight to the business layer; unlike processes, no
            // archive-model sync happens here.
            return bl.CreateRepository(repo);
        }

        /// <summary>
        /// The convert-original handling runs before the edit itself; the document and folder
        /// counts from the edit are not returned to the caller.
        /// </summary>
        public NorneniaRepository28Response EditRepository(NorneniaRepository repo, bool isNorneniaClient) {
            using (var db = new DBContext()) {
                long documents, folders;

                if (repo.ConvertOriginal)
                {
                    bl.HandleConvertOriginal(db, repo, false);
                }
                var result = new NorneniaRepository28Response(bl.EditRepository(db, repo, out documents, out folders));

                if (result._errors.IsNullOrEmpty()) {
                    // The archive is fetched only after a successful edit, so failed edits never
                    // touch the archive model.
                    var archive = NorneniaArchive.Get("EditRepository");
                    if (!Util.GetSetting("EntityFolderPath").IsEmpty())
                    {
                        var r = archive.Repositories.GetByID(result.Repositories[0].Id.ToString());
                        // A repository missing from the archive model ends the call with an error
                        // before the reload and the sync.
                        if (r==null)
                            return new NorneniaRepository28Response(new NorneniaErrorsAndLogs("Could not sync repository"));

                        if (r != null)
                        {
                            // Archive fields are copied only for client calls; other callers skip
                            // to the reload without changing the archive repository.
                            if (isNorneniaClient)
                            {
                                r.Name = result.Repositories[0].Name;
                                r.Checksum = result.Repositories[0].CheckSumForInsert;
                                r.Type = result.Repositories[0].TypeNo;
                                r.Description = result.Repositories[0].Description;

                                r.UseArchiveActiveDuration = result.Repositories[0].UseActiveTimeArchiveDuration;
                                r.ArchiveDurationDays = result.Repositories[0].ArchiveDurationDays;
                                r.ArchiveDurationHours = result.Repositories[0].ArchiveDurationHours;
                                r.UseArchiveActiveMonths = result.Repositories[0].UseActiveTimeArchiveMonths;
                                r.ArchiveMonthIterator = result.Repositories[0].ArchiveMonthIterator;
                                r.ArchiveMonthOption = result.Repositories[0].ArchiveMonthOption;
                                // The thumbnail count becomes true for any positive value, so 2
                                // and 1 both enable it.
                                r.GenerateThumbNails = result.Repositories[0].GenerateThumbNail > 0;
                                r.UseArchiveActiveTime = result.Repositories[0].UseActiveTimeArchive;
                                r.ArchiveFileStoreId = result.Repositories[0].ArchiveFileStore;
                                r.Shownextid = result.Repositories[0].ShowNextId;
                                r.MaxVersions = result.Repositories[0].MaxVersions;
                                r.NewVersionAtCheckin = result.Repositories[0].NewVersionAtCheckin;
                                r.Versioning = result.Repositories[0].VersioningFlag;
                                r.AutoVersioning = result.Repositories[0].AutoVersioning;

                                r.SearchIndexFolderId = result.Repositories[0].SearchIndexFolderId;
                                r.SearchIndexStatus = result.Repositories[0].SearchIndexStatusInsert;
                                r.SavedChecksumProcessor = result.Repositories[0].SavedChecksumProcessor;
                                r.SavedChecksumTime = result.Repositories[0].SavedChecksumTime;

                                r.QuotaHardDocuments = result.Repositories[0].QuotaHardDocuments;
                                r.QuotaHardFolders = result.Repositories[0].QuotaHardFolders;
                                r.QuotaSoftDocuments = result.Repositories[0].QuotaSoftDocuments;
                                r.QuotaSoftFolders = result.Repositories[0].QuotaSoftFolders;
                                r.ConvertOriginal = result.Repositories[0].ConvertOriginal;
                                r.AnalyzeDocFlag = result.Repositories[0].AnalyzeDocFlag;
                                r.AnalyzeBytesPeriodicity = result.Repositories[0].AnalyzeBytesPeriodicity;
                                r.AnalyzeMinutesPeriodicity = result.Repositories[0].AnalyzeMinutesPeriodicity;
                                r.AnalyzeDaysPeriodicity = result.Repositories[0].AnalyzeDaysPeriodicity;
                                r.AntivirusActivated = result.Repositories[0].AntivirusActivated;
                                r.Textpages = result.Repositories[0].Textpages;
                                // These integer flags become true only for exactly 1; 0, 2 or
                                // negative values all give false.
                                r.ShowRepositoryRootFolder = result.Repositories[0].ShowRepositoryRootFolder == 1;

                                r.PreventWriteOperation = result.Repositories[0].PreventWriteOperation == 1;
                                r.PreventEdit = result.Repositories[0].PreventEdit == 1;
                                r.PreventApprove = result.Repositories[0].PreventApprove == 1;
                                r.PreventDelete = result.Repositories[0].PreventDelete == 1;
                                r.PreventFileExport = result.Repositories[0].PreventFileExport == 1;
                                r.PreventMail = result.Repositories[0].PreventMail == 1;
                                r.PreventPrint = result.Repositories[0].PreventPrint == 1;
                                r.PreventCheckIn = result.Repositories[0].PreventCheckIn == 1;
                                r.PreventCheckOut = result.Repositories[0].PreventCheckOut == 1;
                                r.DisableCreateAttachment = result.Repositories[0].DisableCreateAttachment == 1;
                                r.PreventRead = result.Repositories[0].PreventRead == 1;

                                // The two convert-related values go through the parameter set
                                // rather than properties, before the single Save below.
                                r.Parameters.Set(ArchiveRepository.Parameters.ConvertShowButtons, result.Repositories[0].BtnConvertShow);
                                r.Parameters.Set(ArchiveRepository.Parameters.DefaultCheckMfo, result.Repositories[0].DefaultCheckMFO);

                                r.Save();
                            }
                        }
                        try
                        {
                            // The reload runs whether or not the archive repository was updated,
                            // so the response shows the stored state after the edit.
                            result = new NorneniaRepository28Response(bl.Get_Repository_V28(result.Repositories[0].Id));
                        }
                        catch (Exception e)
                        {
                            return new NorneniaRepository28Response( new NorneniaErrorsAndLogs("Could not retrieve edited repository"));
                        }
                    }
                    // Cross-component sync for the repository works like the process case: errors
                    // are logged and the edit response is still returned.
                    try {
                        var reposToSync = new List<NorneniaRepository>();
                        reposToSync.Add(result.Repositories[0]);
                        bl.SyncCrossComponent(db, reposToSync);
                    }
                    catch (Exception ex) {
                        Log(ex);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// The business-layer delete runs first; the archive repository is removed only when that
        /// succeeds, the archive sync is configured, the ID resolves to an ArchiveRepository and
        /// the caller is a client.
        /// </summary>
        public void DeleteRepository(NorneniaRepository repo, bool isNorneniaClient) {

            NorneniaRepository28Response result = bl.DeleteRepository(repo);
            if (result._errors.IsNullOrEmpty()) {
                if (!Util.GetSetting("EntityFolderPath").IsEmpty()) {
                    var archive = NorneniaArchive.Get("DeleteRepository");
                    // The `as` cast gives null for any other repository type, in which case
                    // nothing is deleted from the archive model.
                    var r = archive.Repositories.GetByID(repo.Id.ToString()) as ArchiveRepository;
                    if (r != null) {
                        if (isNorneniaClient) {

                            //If this is during a auto convert, we need to modify the convert parameter to the values set in NORNENIA
                            if(repo.ConvertOriginal)
                            {
                                // convert settings for the specific repo
                                r.Parameters.Set(ArchiveRepository.Parameters.ConvertingOption, repo.ConvertReposOption);
                                // These values come from the incoming request object, not from the
                                // stored repository.
                                r.Parameters.Set(ArchiveRepository.Parameters.AutoConvert, repo.ConvertAutoOption);
                                r.Parameters.Set(ArchiveRepository.Parameters.ConvertingRoleId, repo.ConvertRepoIDRolesOption);
                                r.Parameters.Set(ArchiveRepository.Parameters.ConvertingStatusId, repo.ConvertRepoIDStatusOption);
                                r.Parameters.Set(ArchiveRepository.Parameters.ConvertingRuleId, repo.ConvertRepoIDRulesOption);
                                r.Parameters.Set(ArchiveRepository.Parameters.ConvertFileTypes, repo.ConvertFileTypes);
                                r.Parameters.Set(ArchiveRepository.Parameters.PDFConvertMode, repo.PDFConvertMode);
                            }
                            // The repository's "r_objid" sequence object is deleted before the
                            // repository itself.
                            r.SequenceObjects["r_objid"].Delete();
                            r.Delete();
                        }
                    }
                }
            }
            else {
                // The fault carries the business layer's information text, and its code falls back
                // to "0" when ExceptionCode is null or empty.
                throw new FaultException(new FaultReason(result._errors.InformationText), new FaultCode(IsNullOrEmpty(result._errors.ExceptionCode) ? "0" : result._errors.ExceptionCode));
            }
        }

        public int counter = 0;


        /// <summary>
        /// This is an iterator, so the log entry, the document check and the link query run only
        /// when enumeration starts; the connection and transaction must stay open until enumeration
        /// finishes.
        /// </summary>
        public IEnumerable<ItemURI> GetTreeChain(ItemUriUtil item, bool inclROOT, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            Debug("GetTreeChain:{0},{1}", item.ItemUri(), inclROOT);
            // The check on the "DV" form of the item runs before anything is yielded, so a failing
            // item throws on the first MoveNext rather than at the call.
            item.VerifyDocument("DV");
            if (inclROOT)
            {
                // With inclROOT the item itself comes first, followed by its owner-parent-children
                // links.
                yield return item.OriginalItemURI("DV");
            }
            // Only links whose Link value is 0 are kept; each one's target URI string becomes a
            // new item URI.
            foreach (var il in ItemLink_GetLinksFromSource(item.OriginalItemURI("DV"), connection, transaction, ItemLinkType.OwnerParentChildren).Where(l => l.Link == 0))
            { 
                yield return new ItemURI(il.LinkItemUri);
            }
        }

        /// <summary>
        /// Same walk as the connection overload, but over a context; that context must not be
        /// disposed before the caller finishes enumerating.
        /// </summary>
        public IEnumerable<ItemURI> GetTreeChain(DBContext db, ItemUriUtil item, bool inclROOT)
        {
            Debug("GetTreeChain:{0},{1}", item.ItemUri(), inclROOT);
            item.VerifyDocument("DV");
            if (inclROOT)
            {
                yield return item.OriginalItemURI("DV");
            }

            foreach (var il in ItemLink_GetLinksFromSource(db, item.OriginalItemURI("DV"), ItemLinkType.OwnerParentChildren).Where(l => l.Link == 0))
            {
                yield return new ItemURI(il.LinkItemUri);
            }
        }


        /// <summary>
        /// The context is disposed as soon as the deletion helper returns its result.
        /// </summary>
        public DocumentDeleteResult DeleteDocuments_v2(string[] itemUris)
        {
            using (var db = new DBContext())
            {
                return DeleteDocumentsByUris(db, itemUris);
            }
        }

        /// <summary>
        /// File repositories take the name from the repository file name without its extension, for
        /// example "report.pdf" gives "report"; other repositories look up a document by its
        /// version, or by its document ID when the version is null.
        /// </summary>
        public string GetWebDavNameOfDocument(ItemUriUtil item, Nornenia.Unify.Common.IRepository repo)
        {
            string webDavName = "";
            if (repo.Type == RepositoryType.File)
            {
                webDavName = Path.GetFileNameWithoutExtension(item.RepositoryName);
            }
            else
            {
                var docIDorVersion = item.Version??item.DocumentId;
                var version = docIDorVersion == null ? null : docIDorVersion.ToString();
                // A failed lookup leaves the name null, which the return below passes through
                // without cleaning.
                webDavName = repo.Documents.GetByName(version)==null ?null:repo.Documents.GetByName(version)?.Name;
            }
            // document webdav name
            return !(Util.IsNullOrEmpty(webDavName)) ? Re.RemoveHtmlChars(webDavName) : webDavName;
        }

        public string GetWebDavNameOfFolder(Nornenia.Unify.Common.IArchiveFolder folder)
        {
            // A root folder keeps its own name; other folders use the last path segment without
            // its extension, so "a\b\v1.final" gives "v1".
            string webDavName = folder.IsRoot() ? folder.Name : Path.GetFileNameWithoutExtension(folder.RelativeToRootFolderPath);
            return !Util.IsNullOrEmpty(webDavName) ? Re.RemoveHtmlChars(webDavName) : webDavName;
        }

        private static DateTime checksumLogTime = DateTime.MinValue;

        /// <summary>
        /// When the external scheduler is enabled the request is rejected with a count of 0 and no
        /// work is done; otherwise the count of processed documents is returned.
        /// </summary>
        public int RecalculateChecksum(string itemUri)
        {
            Debug("RecalculateChecksum: {0})", itemUri);
            DateTime start = DateTime.Now;
            if (ExternalSchedulerEnabled())
            {
                Trace("RecalculateChecksum: rejecting because Scheduler is managing folder checksum", Data.NorneniaArchive.Parameters, LogLevels.WCF_Main);
                return 0;
            }
            var result = _RecalculateChecksumV27(itemUri);
            Debug("RecalculateChecksum: {0}) {1} doc(s) Done", itemUri, result.ProcessedDocuments);
            return result.ProcessedDocuments;
        }

        /// <summary>
        /// Folders go to the fast folder checksum and return -1, a value a document count cannot
        /// take; only the non-folder path goes through the scheduler check in RecalculateChecksum.
        /// </summary>
        public int RecalculateChecksumV27(string itemUri)
        {
            if (new ItemUriUtil(itemUri).Type == ItemType.Folder)
            {
                RecalculateFolderChecksumFast(itemUri);
                return -1;
            }
            return RecalculateChecksum(itemUri);
        }

        /// <summary>
        /// Folder requests return the internal folder result directly, and other items wrap the
        /// document count from RecalculateChecksum.
        /// </summary>
        public RecalculateChecksumReturnValueV31 RecalculateChecksumV31(string itemUri)
        {
            if (new ItemUriUtil(itemUri).Type == ItemType.Folder)
            {
                return RecalculateChecksumFolderInternal(itemUri);
            }
            return new RecalculateChecksumReturnValueV31(RecalculateChecksum(itemUri));
        }

        NorneniaProcessResponse INorneniaWCFinternal.GetProcessByIntID(int userId, int processId)
        {
            // This internal overload loads the process without a context opened in this method.
            return new NorneniaProcessResponse(bl.Get_Process_V27(userId, processId));
        }

        NorneniaUserResponse INorneniaWCFinternal.GetAllUsers() {
            // Unlike the public GetAllUsers, this internal version calls the data-layer user list
            // without opening a context here.
            return new NorneniaUserResponse(Data.NorneniaUser.GetAllUsers());
        }

        DocumentRestoreResponse INorneniaWCFinternal.RestoreDocument(string[] uris, DateTime time, string comment)
        {
            // The first URI decides the tenant, so uris must contain at least one entry, and every
            // document in the call is restored with that tenant's time offset.
            Debug("RestoreDocument. {0},{1}", A.JsonIndent(uris), uris[0]);
            var tenant = NorneniaArchive.Get("WCFInternal.RestoreDocument").Tenants.GetByID(uris[0].GetTenantId().ToString());
            var tenantTimeOffset = tenant.Parameters.TimeOffset;

            return bl.RestoreDocuments(uris, time, comment, "", tenantTimeOffset);
        }

        FolderRestoreResponse INorneniaWCFinternal.RestoreFolder(string uri, DateTime time, string comment, DateRange dateRange)
        {
            return bl.RestoreFolder(uri, time, comment, "", dateRange);
        }

        DocumentRestoreMultipleResponse INorneniaWCFinternal.RestoreDocuments(string[] uris, RestoreRequestItem[] restoreRequestItems)
        {
            return bl.RestoreDocuments(uris, restoreRequestItems, "");
        }

        FolderRestoreMultipleResponse INorneniaWCFinternal.RestoreFolders(DateTime restoreTime, string comment, DateRange dateRange, string[] folderUris)
        {
            // Restore time, comment and date range are passed first and the folder list last,
            // matching the business layer's order.
            return bl.RestoreFolders_v39(restoreTime, comment, dateRange, folderUris);
        }

        /// <summary>
        /// The latest version is the one with the highest VersionNumber; First throws
        /// InvalidOperationException when the query returns no documents.
        /// </summary>
        private string GetLatestVersionFolderNameForDocument(ItemURI sourceCategory, string document) {
            ArchiveDocument latestVersion;
            var archiveQuery = new ArchiveQuery(sourceCategory.UserId, sourceCategory.TenantId);

            latestVersion = archiveQuery.GetDocumentIDs(document).OrderByDescending(d => d.VersionNumber).First();

            return latestVersion.FolderName;
        }

        /// <summary>
        /// The input URI is copied field by field, and only a user or tenant ID of 0 triggers
        /// database lookups; all other values carry over to the new URI unchanged.
        /// </summary>
        private ItemURI CorrectFolderURIUserTenant(ItemURI currentURI) {
            int userId = currentURI.UserId;
            int tenantId = currentURI.TenantId;
            int dataVersionNumber = currentURI.DataVersionNumber;
            int versionNumber = currentURI.VersionNumber;
            int documentId = currentURI.DocumentId;
            int repositoryId = currentURI.RepositoryId;
            string documentName = currentURI.DocumentName;
            string folderName = currentURI.FolderName;
            int processId = currentURI.ProcessId;

            if (userId == 0 || tenantId == 0) {
                using (var conn = NorneniaDB.GetConnection()) {
                    if (userId == 0) {
                        // When the query returns several rows the last one wins, and with no rows
                        // the user ID stays 0; values are read as doubles and truncated to int.
                        using (var reader = conn.ExecuteReader("select userlinkid from folders where id = " + currentURI.FolderId)) {
                            Log("load userlinkid for folder");
                            while (reader.Read()) {
                                userId = (int)reader.GetDouble(0);
                            }

                            reader.Close();
                            Log("Loaded userlinkid");
                        }

                    }
                    // The tenant is found in two steps: the folder's process ID, then that
                    // process's tenant link; for example folder 12 in process 7 takes the tenant
                    // stored for process 7.
                    if (tenantId == 0) {
                        using (
                            var reader = conn.ExecuteReader($"select distinct processid from folders where id = {currentURI.FolderId}")) {
                            Log("load processid for folder");
                            while (reader.Read()) {
                                // This replaces the process ID from the input URI whenever the
                                // tenant has to be looked up.
                                processId = (int)reader.GetDouble(0);
                            }
                            Log("Loaded processid");
                            reader.Close();
                        }

                        using (var reader = conn.ExecuteReader($"select distinct tenantlinkid from processes where id = {processId}")) {
                            Log("load tenantlinkid from processes");
                            while (reader.Read()) {
                                tenantId = (int)reader.GetDouble(0);
                            }
                            reader.Close();
                            Log("Loaded tenantlinkid");

                        }
                    }
                }

            }
            // The rebuilt URI receives the folder name, not the folder ID, together with the
            // corrected user, tenant and process IDs.
            return new ItemURI(folderName, userId, tenantId, processId, repositoryId, documentId, documentName, versionNumber,
                dataVersionNumber);
        }

        public int MoveDocument(string source, string target) {
            Debug("MoveDocument. {0},{1}", A.JsonIndent(source), target);
            return bl.MoveDocument(source, target);
        }

        /// <summary>
        /// Both the listing and the long value in the tuple come unchanged from the archive search.
        /// </summary>
        public Tuple<IFileListingElement[], long> GetDocumentOrFolderItemList(string fromURI, int repositoryId,
            int processId, int userId, int tenantId, string pipeDividedFolderList)
        {
            Debug("GetDocumentOrFolderItemList. {0},{1}", fromURI, pipeDividedFolderList);
            return ArchiveSearch.GetDocumentOrFolderItemList(fromURI, repositoryId, processId, userId, tenantId,
                pipeDividedFolderList);
        }

        IFileListingElement[] INorneniaWCFinternal.GetDocumentList(DBContext db, int userId, int tenantId, string folderURI, string repositoryName)
        {
            Debug("GetDocumentList. {0},{1}", folderURI, repositoryName);
            return bl.GetDocumentList(db, userId, tenantId, folderURI, repositoryName);
        }

        string INorneniaWCFinternal.GetSetting(string name)
        {
            return Util.GetSetting(name);
        }

        IFileListingElement[] INorneniaWCFinternal.GetDocumentList(int userId, int tenantId, string folderURI, string repositoryName)
        {
            Debug("GetDocumentList. {0},{1}", folderURI, repositoryName);
            return bl.GetDocumentList(userId, tenantId, folderURI, repositoryName);
        }

        FindVersionResponse INorneniaWCFinternal.FindVersions(string uriVersionQuery)
        {
            return bl.FindVersions(uriVersionQuery);
        }

        /// <summary>
        /// The document deletion runs as a job built on a new SQL Server context and the caller's
        /// user info, and Job.Run's integer result is returned; the stopwatch only feeds the
        /// duration log.
        /// </summary>
        public int DeleteProcessDataDocuments(int usrId, int tenantId, int processId, DocumentURIOrderInfo[] documentsToDelete, UserInfoV33 userInfo)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            DBContext db = null;
            var res = 0;

            try
            {
                // A null documentsToDelete throws here, and the catch below turns that into a
                // fault like any other error.
                Log("WCF-NorneniaAPi-Ext: DeleteProcessDataDocuments for " + processId + ". " + documentsToDelete.Length + " Documents!");
                var archive = NorneniaArchive.Get("NorneniaWCF:DeleteProcessDataDocument");
                // A process ID the archive does not know gives null, and the ProcessID read below
                // then throws into the catch.
                var process = archive.Processes.GetByID(processId.ToString());

                db = new SqlServerDBContext();
                string itemUri = new ItemURI("", usrId, tenantId, process.ProcessID, 0, 0, "", 0, 0).ItemUri();

                var j = new Job<DocumentDeleteWithProcessUri_Result, DocumentURIOrderInfo[]>(db, userInfo);
                // The job must be initialized with its work item and document list before Job.Run
                // is called with its job and lock IDs.
                j.Initalize(new DocumentDeleteWithProcessUri(userInfo.ProgressReportInfo), documentsToDelete);
                res = Job.Run(j.JobID, j.LockID);
                Debug("NorneniaWCF----DeleteProcessDataDocuments. Duration " + sw.Elapsed);
                return res;
            }
            catch (Exception e)
            {
                Log(e.GetBaseException());
                // Faults already meant for the client are rethrown unchanged; any other exception
                // becomes a fault with code "0" and the help text appended.
                if (e is FaultException)
                {
                    throw;
                }
                throw new FaultExcep(AppendHelpMessage(e), "0");
            }
            finally
            {
                sw.Stop();
            }
        }

        /// <summary>
        /// Folder deletion mirrors document deletion with a folder job; the result is returned
        /// after the finally block instead of inside the try.
        /// </summary>
        public int DeleteProcessDataFolders(int usrId, int tenantId, int processId, string[] foldersToDelete, UserInfoV33 userInfo) {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            DBContext db = null;
            var res = 0;

            try {
                Log("WCF-NorneniaAPi-Ext: DeleteProcessDataFolders for " + processId + ". " + foldersToDelete.Length + " Folders!");
                var archive = NorneniaArchive.Get("NorneniaWCF:DeleteProcessDataFolders");
                var process = archive.Processes.GetByID(processId.ToString());
                string itemUri = new ItemURI("", usrId, tenantId, process.ProcessID, 0, 0, "", 0, 0).ItemUri();

                db = new SqlServerDBContext();
                var j = new Job<DeleteFolders_Result, string[]>(db, userInfo);
                j.Initalize(new FolderDeleteWithProcessUri(userInfo.ProgressReportInfo), foldersToDelete);
                res = Job.Run(j.JobID, j.LockID);
                Debug("NorneniaWCF---DeleteProcessDataFolders. Duration " + sw.Elapsed);
            }
            catch (Exception e) {
                Log(e.GetBaseException());
                if (e is FaultException) {
                    throw;
                }
                throw new FaultExcep(AppendHelpMessage(e), "0");
            } finally {
                sw.Stop();
            }

            return res;
        }

        /// <summary>
        /// The export handler is set to a new instance tied to this service on each call, replacing
        /// whatever the returned archive held before.
        /// </summary>
        NorneniaArchive GetNorneniaArchive(string who) {
            var archive = NorneniaArchive.Get(who);
            archive.Export = new MyNorneniaExport(this);
            return archive;
        }

        public int CreateFolder(string folderPath, string repositoryName, int repositoryID, int processID, int userID, int tenantID)
        {
            // A new check-in helper bound to this service is created for each call.
            return new NorneniaWCF.CheckIn(this).CreateFolder(folderPath, repositoryName, repositoryID, processID, userID, tenantID);
        }

        /// <summary>
        /// Creates the temporary, temporary-data, mail, zip and archive folders for a repository,
        /// each named by combining a base path with the repository name, all under the folder ID of
        /// the repository's archive folder URI.
        /// </summary>
        public void CreateDefaultPaths(string repoName, int processId, int userId, int tenantId)
        {
            string tmp = NorneniaArchive.TemporaryFilePath;
            string temp = NorneniaArchive.TemporaryDatafilePath;
            string mail = NorneniaArchive.MailPath;
            string zip = NorneniaArchive.ZipPath;
            string archive = NorneniaArchive.ArchivePath;
            ItemURI folderURI = new ItemURI(Util.SmartCombine(archive, repoName, ""), userId, tenantId, processId, -1, 0, "", 0,
                0);
            Debug("CreateDefaulPahts for repository {0},  used folderURI {1}.", repoName, folderURI);
            string temporaryFolderURI = new ItemURI(Util.SmartCombine(tmp, repoName), userId, tenantId, processId, -1, 0, "", 0, 0).ItemUri();
            int temporaryFolderParentFolderId = folderURI.FolderId;
            // A creation error is only traced; the remaining folders are still attempted and the
            // method does not report failure.
            ArchiveService.CreateFolderV31(_sqlsa, temporaryFolderURI, temporaryFolderParentFolderId, out var error);

            if (error)
                trace("Creating temporaryFolder for  repository: {0}, used folderURI: {1}, url: {2}. FolderID {3}", repoName, folderURI, temporaryFolderURI, temporaryFolderParentFolderId);

            string temporaryFolderURIData = new ItemURI(Util.SmartCombine(temp, repoName), userId, tenantId, processId, -1, 0, "", 0, 0).ItemUri();
            int temporaryFolderDataParentFolderId = folderURI.FolderId;
            ArchiveService.CreateFolderV31(_sqlsa, temporaryFolderURIData, temporaryFolderDataParentFolderId, out error);

            if (error)
                trace("Creating temporaryFolderData for  repository: {0}, used folderURI: {1}, url: {2}. FolderID {3}", repoName, folderURI, temporaryFolderURIData, temporaryFolderDataParentFolderId);


            string mailURI = new ItemURI(Util.SmartCombine(mail, repoName), userId, tenantId, processId, -1, 0, "", 0, 0)
                .ItemUri();
            int mailParentFolder = folderURI.FolderId;
            ArchiveService.CreateFolderV31(_sqlsa, mailURI, mailParentFolder, out error);

            if (error)
                trace("Creating mailFolder for  repository: {0}, used folderURI: {1}, url: {2}. FolderID {3}", repoName, folderURI, mailURI, mailParentFolder);

            string zipURI = new ItemURI(Util.SmartCombine(zip, repoName), userId, tenantId, processId, -1, 0, "", 0, 0)
                .ItemUri();
            int zipParrentFolder = folderURI.FolderId;
            ArchiveService.CreateFolderV31(_sqlsa, zipURI, zipParrentFolder, out error);

            if (error)
                trace("Creating zipFolder for  repository: {0}, used folderURI: {1}, url: {2}", repoName, folderURI, zipURI);

            ItemURI repoURI;
            // With the shared-ID setting on, the archive folder uses the caller's user and tenant;
            // otherwise it is created under user 1 and tenant 1.
            if (Util.GetSetting(NorneniaArchive.SettingUseSameUserTenantIDForShadowFolders, false) == true)
            {
                repoURI = new ItemURI(Util.SmartCombine(archive, repoName), userId, tenantId, processId, -1, 0, "", 0, 0);
            }
            else
            {
                repoURI = new ItemURI(Util.SmartCombine(archive, repoName), 1, 1, processId, -1, 0, "", 0, 0);
            }
            int archiveParrentFolder = folderURI.FolderId;
            ArchiveService.CreateFolderV31(_sqlsa, repoURI.ItemUri(), archiveParrentFolder, out error);

            if (error)
                trace("Creating archiveFolder for  repository: {0}, used folderURI: {1}, url: {2}", repoName, folderURI, repoURI);

        }
        /// <summary>
        /// Static, so the log setup below runs on the first call in the process and later calls
        /// skip it.
        /// </summary>
        static bool flag = false;
        public INorneniaArchiveCollection GetSynchronizeChecksumArchiveList(INorneniaCollection coll) {
            if (!flag) {
                flag = true;
                CommonServer.Code.StartupCommon.setLog4Net(false, !ExternalSchedulerEnabled());
            }
            // The known-document cache is replaced with an empty dictionary on every call,
            // dropping rows cached by earlier runs.
            API.SynchronizeChecksums.SynchronizeChecksumFolder.knownCacheDocIDs = new ConcurrentDictionary<int, ArchiveDocument.KnownDocRow>();
            INorneniaArchiveCollection archiveCollection = new NorneniaArchiveCollection();
            // Each element's file store selects an archive, and archives whose path is already in
            // the result are skipped; three elements whose stores share one archive path add one
            // archive.
            foreach (var z in coll) {
                string fileStoreName = z.FileStoreName;
                var archive = NorneniaArchive.Get("GetSynchronizeChecksumArchiveList", "default", fileStoreName);
                if (archiveCollection.All(s => s.ArchivePath != archive.ArchivePath)) // no duplicates
                    archiveCollection.Add(archive);
            }

            return archiveCollection;
        }

        /// <summary>
        /// Polls about every five seconds, for at most timeInSeconds, until no jobs are active,
        /// then suspends the tenant's jobs and returns 0; if time runs out it returns 1. With 12
        /// seconds the check runs at about 0, 5 and 10 seconds.
        /// </summary>
        public int SuspendJobsAndWait(int tenantId, int timeInSeconds)
        {
            int ret = 0;
            try
            {
                Log($"WCF/SuspendJobsAndWait. Tenant: {tenantId}, {timeInSeconds}/s");
                using (DBContext db = new DBContext())
                {
                    DateTime ts = DateTime.Now.AddSeconds(timeInSeconds);
                    while (DateTime.Now < ts)
                    {
                        DateTime to = DateTime.Now.AddSeconds(5);
                        int ctn = Job.HowManyActiveJob(db);
                        if (ctn == 0)
                        {
                            // The reply is 0 once the idle check passes, whatever Suspend returns;
                            // Suspend's result only decides whether the finally block starts the
                            // background task.
                            ret=Job.Suspend(tenantId);
                            Log("WCF/SuspendJobsAndWait. All jobs stop");
                            return 0;
                        }
                        else
                        {
                            Log($"WCF/SuspendJobsAndWait. {ctn} Job active");
                            while (DateTime.Now < to) Task.Delay(25).Wait();
                        }
                    }
                }
                Log("WCF/SuspendJobsAndWait. not all jobs stop");
                return 1;
            }
            finally
            {
                // ret stays 0 on the timeout path too, so the background task also starts when the
                // method returns 1 or throws before Suspend runs.
                if (ret == 0)
                {
                    // The task polls every 200 ms until no active jobs remain, then stops the
                    // full-text suspend phase, after the method has returned.
                    Task.Factory.StartNew(() => {
                        while(Job.HowManyActiveJobCount())
                        {
                            Task.Delay(200).Wait();
                        }
                        FullTextReservedConnection.SuspendPhase.Stop();
                    });
                }
            }
        }

        public bool ResumeJobs(int tenantId)
        {
            Log($"WCF/ResumeJobs. Tenant: {tenantId}");
            // Jobs are resumed before the full-text suspend phase is reset; the method returns
            // true unless one of these calls throws.
            Job.Resume(tenantId);
            FullTextReservedConnection.SuspendPhase.Reset();
            return true;
        }

        public NorneniaProcess[] GetProcessesRelatedToRepositoryV27(int repositoryId)
        {
            try
            {
                var archive = GetNorneniaArchive("GetProcessesRelatedToRepositoryV27");
                var repo = archive.Repositories.GetByID(repositoryId.ToString());
                // Process IDs come from the repository's processes in the archive model and are
                // loaded with user -1.
                int[] processesIds = repo.Processes.ToArray().Select(p => p.ProcessID).ToArray();
                return bl.Get_Processes_V27(-1, processesIds);
            }
            catch (Exception e)
            {
                Log(e.GetBaseException());
                // The fault carries the innermost exception's message, its type name and the text
                // of the InternalServerError status.
                throw new FaultExcep(e.GetBaseException().Message, e.GetBaseException().GetType().Name,
                    System.Net.HttpStatusCode.InternalServerError.ToString());
            }
        }

        public NorneniaArchive GetArchive(DBContext db, int userId, int tenantId)
        {

            NorneniaArchive archive;

            // An archive already in Current is reused as it is; only otherwise is a new one
            // fetched under the key "user_tenant", for example "5_2", with this service's export
            // handler attached.
            var currentArchives = NorneniaArchive.Current;
            if (currentArchives.Count > 0)
            {
                archive = currentArchives.First();
            }
            else
            {
                archive = GetNorneniaArchive(string.Concat(userId, "_", tenantId));
            }

            return archive;
        }

        /// <summary>
        /// Public and static, so the code it holds is shared by all instances and returned for both
        /// same-name and name-clash renames.
        /// </summary>
        public static int RenameOnlyAllowedForFileRepoToInt = 1;

        /// <summary>
        /// The result code goes in the response Guid: "0" renamed, the value of
        /// RenameOnlyAllowedForFileRepoToInt for a name clash, "2" for a matching active entity,
        /// "3" when the new name exists, "9" when the old repository is not found, the lock code
        /// when a lock message exists, and "91" with the message on any exception.
        /// </summary>
        public ActionResponse RenameRepository(string itemUri, string repositoryNewName, int processId, int userId, int tenantId, string oldRepoName)
        {
            var useFlag = false;
            // Both names are lower-cased before comparing, so a rename that only changes case,
            // such as "Sales" to "sales", returns at once with the code in the constructor rather
            // than in Guid.
            var newN = Util.FixURLName(repositoryNewName).ToLower();
            var oldN = oldRepoName?.ToLower();
            string response;
            if (newN == oldN)
            {
                return new ActionResponse(RenameOnlyAllowedForFileRepoToInt);   
            }
            var res = new ActionResponse(0);
            using (var db = new SqlServerDBContext())
            {
                if (bl.ExistRepoWithSameExactName(db, ArchiveService.CasingAlteredRenameAllowedBool, oldN, newN, itemUri, processId, tenantId, userId, oldRepoName))
                {
                    res.Guid = RenameOnlyAllowedForFileRepoToInt.ToString();
                    return res;
                }

                // An entity row whose e_criteria4 equals the new name and whose status is not 4
                // blocks the rename with code "2".
                if (db.ExecuteScalar<long>("select 1 from otherentity_table where e_criteria4 = @newN and e_status != 4", System.Data.CommandType.Text, new ParameterCol("newN", newN)) > 0)
                {
                    res.Guid = "2";
                    return res;
                }

            }
            // Two path fragments mark a public repository: the user-tenant-process prefix, for
            // example "\\5-2\7\" for user 5, tenant 2 and process 7, and the archive prefix.
            var publicRepo = new List<string>(new string[] { @"\\" + userId + @"-" + tenantId + @"\" + processId + @"\", @"\\archive\" });
            var uri = new ItemURI(itemUri.ToLower());
            var archive = NorneniaArchive.Get("WCF+RenameRepository");
            var repository = archive.Repositories.GetByID(uri.RepositoryId.ToString());


            Data.Scheduler.Jobs.JobLockBase lockId = null;
            try
            {
                if (Nornenia.API.Data.RepositoryModule.Repository.Get(repository.Name, uri.TenantId, uri.ProcessId) != null)
                {

                    string aPath;
                    // For a public path the user-tenant segment becomes tenant-tenant and the name
                    // is replaced, so "\\5-2\7\sales" renamed to "Orders" gives "\\2-2\7\orders";
                    // Replace changes every occurrence of the old name in the path.
                    if (
                        publicRepo.FirstOrDefault(
                            x => (repository as ArchiveRepository).ArchivePath.ToLower().Contains(x.ToLower())) !=
                        null)
                    {

                        aPath = (repository as ArchiveRepository).ArchivePath.ToLower()
                            .Replace($@"\\{userId}-{tenantId}\{processId}\",
                                $@"\\{tenantId}-{tenantId}\{processId}\").Replace(
                                repository.Name.ToLower(), repositoryNewName.ToLower());
                    }
                    else
                    {
                        // Non-public repositories only get the name replaced, and useFlag selects
                        // locking and unlocking under the root folder's own IDs.
                        aPath = (repository as ArchiveRepository).ArchivePath.ToLower().Replace(repository.Name.ToLower(),
                            repositoryNewName.ToLower());
                        useFlag = true;
                    }

                    if (Nornenia.API.Data.RepositoryModule.Repository.Get(repositoryNewName, uri.TenantId, uri.ProcessId) ==
                        null)
                    {
                        LockType lockType = new LockType(LockType.GROUP_REPO, LockType.LOCK_MESSAGING);
                        int returned = -1;
                        try
                        {
                            var lId = new Data.Scheduler.Jobs.JobLockBase("Repo_Rename", Thread.CurrentThread.ManagedThreadId, Environment.MachineName, "-1").ToString();
                            // With the cache setting on, the repository is flagged as pending
                            // before the lock and again after the rename.
                            if (Util.GetSetting(PropertyKeys.UseDatabase.EnableArchiveMartCacheKey, false))
                                repository.setRepositoryFlag(ArchiveRepository.RepositoryFlag.ArchiveMart_pending, uri.UserId,
                                    uri.TenantId, processId);
                            // The lock key must match the one used by every unlock below: the root
                            // folder's user, tenant and process, or tenant, tenant and URI process
                            // for public repositories.
                            if (useFlag)
                            {
                                returned = ArchiveService.LockObject(this.DatabaseConnection,
                                    repository.RootFolder.User.ID, repository.RootFolder.Tenant.ID,
                                    repository.RootFolder.Process.ProcessID,
                                    repository.ID, out response, lockType, newN);
                            }
                            else
                            {
                                returned = ArchiveService.LockObject(this.DatabaseConnection, tenantId, tenantId,
                                   uri.ProcessId,
                                   repository.ID, out response, lockType, newN);
                            }

                            // A return of 0 means the lock was taken and the rename proceeds;
                            // other codes skip the rename.
                            if (returned == 0)
                            {
                                if (useFlag)
                                {
                                    // The non-public path only sets the lock-server marker and
                                    // runs no SQL here.
                                    Util.ActOnLockServer = 99;
                                }
                                else
                                {
                                    using (var conn = NorneniaDB.GetConnection(this.DatabaseConnection, this.Transaction))
                                    {
                                        // The stored procedure moves public server objects from
                                        // the source user and tenant to the tenant-tenant location
                                        // before the name columns are updated.
                                        conn.ExecuteNonQuery("sp_FixPublicTenantServerObjects",
                                            System.Data.CommandType.StoredProcedure,
                                            new ParameterCol("sourceuserid", uri.UserId),
                                            new ParameterCol("sourcetenantid", uri.TenantId),
                                            new ParameterCol("destinationtenatntid", tenantId),
                                            new ParameterCol("processid", processId),
                                            new ParameterCol("oldreponame", oldRepoName),
                                            new ParameterCol("newreponame", newN),
                                            new ParameterCol("repoentityid", repository.ID));
                                        if (oldRepoName.ToLower() != newN.ToLower())
                                        {

                                            // The entity row is matched by the lower-cased old
                                            // name and the repository row by the old name as
                                            // given, both under a case-sensitive,
                                            // accent-insensitive collation; both receive the new
                                            // name in the caller's casing.
                                            conn.ExecuteScalar<int>("update otherentity_table set e_name = @newN, e_status = 1  where e_criteria4 = @oldN COLLATE Latin1_General_CS_AI and e_status != 4", System.Data.CommandType.Text, 
                                                new ParameterCol("newN", repositoryNewName),
                                                new ParameterCol("oldN", oldN));
                                            conn.ExecuteScalar<int>("update repository_table set r_name = @newN where r_name = @oldN COLLATE Latin1_General_CS_AI", 
                                                System.Data.CommandType.Text, new ParameterCol("newN", repositoryNewName), new ParameterCol("oldN", oldRepoName));
                                        }

                                    }
                                    Util.ActOnLockServer = 1;
                                }

                                // The name column is set to the lower-cased new name on both
                                // paths, using the root folder's IDs.
                                ArchiveService.SetFieldValue(this.DatabaseConnection, repository.RootFolder.User.ID,
                                    repository.RootFolder.Tenant.ID, repository.RootFolder.Process.ProcessID,
                                    "RepositoryTable", RepositoryField.RepositoryName.ColumnName,
                                    uri.RepositoryId.ToString(), newN, oldRepoName);
                                if (Util.GetSetting(PropertyKeys.UseDatabase.EnableArchiveMartCacheKey, false))
                                    repository.setRepositoryFlag(ArchiveRepository.RepositoryFlag.ArchiveMart_pending, uri.UserId,
                                        uri.TenantId, processId);

                                // The non-public path reports the repository's current archive
                                // path, while the public path reports the rewritten path.
                                var ucnameArchivePath = useFlag ? repository.ArchivePath : aPath;

                                // change paths on all documents
                                var db = DatabaseConnection ?? new SqlServerDBContext();

                                using (var archiveQuery = new ArchiveQuery(uri.UserId, uri.TenantId, public_user_lock_override_flag: GetUseArchivePublicAccessFlag(db))
                                         {
                                             DatabaseConnection = db
                                         })
                                {
                                    // Paths are passed lower-cased and the new name is the fixed
                                    // lower-case form.
                                    archiveQuery.ChangeCasingForRepository(oldRepoName.ToLower(), newN, ucnameArchivePath.ToLower());
                                }
                                ArchiveService.UnlockObject(this.DatabaseConnection, useFlag ? repository.RootFolder.User.ID : tenantId,
                                    useFlag ? repository.RootFolder.Tenant.ID : tenantId, useFlag ? repository.RootFolder.Process.ProcessID : uri.ProcessId,
                                    repository.ID, lockType);
                                res.Guid = "0";
                                // Backslashes are doubled to make the path a JSON string, so
                                // \\2-2\7\orders is written as \\\\2-2\\7\\orders.
                                res.Response =
                                    $"{{\"NewShadowPath\":\"{ucnameArchivePath.Replace(@"\", @"\\")}\"}}";
                                return res;
                            }

                            // When the lock returns the lock-message code, the object is unlocked
                            // under the same key and that code is returned as the Guid.
                            if (returned == LockReturnCode.ObjectHasLockMessage)
                            {

                                if (useFlag)
                                {
                                    ArchiveService.UnlockObject(this.DatabaseConnection, repository.RootFolder.User.ID,
                                        repository.RootFolder.Tenant.ID, repository.RootFolder.Process.ProcessID,
                                        repository.ID, lockType);
                                }
                                else
                                {
                                    ArchiveService.UnlockObject(this.DatabaseConnection, tenantId, tenantId,
                                        processId,
                                        repository.ID, lockType);
                                }

                                res.Guid = returned.ToString();
                            }
                        }
                        catch (Exception e)
                        {

                            Debug(e);
                            // The lock is released only if it was taken, then the exception is
                            // rethrown to the outer catch, which turns it into code "91".
                            if (returned == 0)
                                ArchiveService.UnlockObject(this.DatabaseConnection, useFlag ? repository.RootFolder.User.ID : tenantId,
                                    useFlag ? repository.RootFolder.Tenant.ID : tenantId, useFlag ? repository.RootFolder.Process.ProcessID : uri.ProcessId,
                                    repository.ID, lockType);
                            throw;
                        }
                    }
                    else
                    {
                        res.Guid = "3";
                    }
                }
                else
                {
                    res.Guid = "9";
                }
            }
            catch (Exception e)
            {
                res.ErrorResponse = e.Message;
                res.Guid = "91";
            }


            return res;
        }


        public string GetProcessNameFromPath(string jobname)
        {
            // The lock-object marker is removed from the lower-cased job name, and what is left is
            // matched against the monitored-table list.
            var proc = jobname.ToLower().Replace(NorneniaRepository.RenameStatusLockObject.ToLower(), "");
            if (Util.GetSetting(PropertyKeys.UseDatabase.EnableArchiveMartCacheKey, false))
            {
                var arr = proc.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                // With the cache setting on and a name that splits on '.' into exactly two
                // non-empty parts, each known prefix is stripped from the first part and a leading
                // "table_0_" becomes "table_" before the parts are joined again.
                if (arr.Length == 2)
                {
                    string[] prefixes = new string[] { NorneniaRepository.RenameStatusLockObject_cachepreffix, NorneniaRepository.RenameStatusLockObject_datapreffix, NorneniaRepository.RenameStatusLockObject_rootpreffix };
                    var obj = arr[0];
                    foreach (var pref in prefixes)
                    {
                        obj = obj.Replace(pref.ToLower(), "");
                        if (obj.StartsWith("table_0_"))
                        {
                            obj = obj.Replace("table_0_", "table_");
                        }
                    }
                    proc = obj + "." + arr[1];

                }
            }
            // Column 0 of the monitored-table list holds names compared ordinally with the result,
            // and column 1 holds the matching process ID as text.
            var matches = Enumerable.Range(0, ArchiveMartCache.TABLES_TO_MONITOR.GetLength(0))
                                    .Where(i => 0 == String.CompareOrdinal(ArchiveMartCache.TABLES_TO_MONITOR[i, 0],
                                            proc))
                                    .Select(i => ArchiveMartCache.TABLES_TO_MONITOR[i, 1])
                                    .ToList();
            // Only a single match resolves to a process name; no match, several matches or a
            // process that fails to load all give an empty string, and a non-numeric ID makes
            // Int32.Parse throw.
            if (matches.Count == 1)
            {
                var found = NorneniaProcess.Load(Int32.Parse(matches[0]));
                if (found != null)
                {
                    return found.Name;
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        public string GetProcessStateOfRename(string procname)
        {
            var process = GetProcessNameFromPath(procname);
            return Util.ExistsJobObject(process);
        }

        public string GetProcessStateOfRename_v2(string procname, int processId)
        {
            // The process name argument is not used here; the job object key is the process ID
            // with "_RA" appended, so process 7 gives "7_RA".
            return Util.ExistsJobObject(processId + "_RA");
        }

        public NorneniaWCF WCF {
            get { return this; }
        }

        public NorneniaContent GetContent(ItemURI uri) {
            using (var db = new DBContext()) {
                return bl.GetContent(db, uri);
            }
        }

        public void ReplaceDocument_v2(ItemURI iUri, NorneniaContent cont, NorneniaContentOfUser contUserInfo, string bindKnowledge, CommonServer.LockServer.LockObject lockObj, bool saveHistory) {
            using (var db = new DBContext()) {
                bl.ReplaceDocument_v2(db, iUri, cont, contUserInfo, bindKnowledge, lockObj, saveHistory);
            }
        }

        public void CheckinDocument_v2(ItemURI iUri, NorneniaContent cont, NorneniaContentOfUser contUserInfo, CommonServer.LockServer.LockObject lockObj, bool saveHistory) {
            using (var db = new DBContext()) {
                bl.CheckinDocument_v2(db, iUri, cont, contUserInfo, lockObj, saveHistory);
            }
        }

        public NorneniaFileHandleServer GetContentsForDataDocument(string itemUri, out byte[] contentFile, out string formXml) {
            // The form XML starts empty, so callers get a value even when no process or form
            // definition is found.
            formXml = Empty;
            using (var db = new DBContext()) {
                string iSource = string.Empty;

                var fileHandle = new NorneniaFileHandleServer();

                // Besides the content bytes, this call fills the file handle and the source URI
                // through the ref arguments; the source URI then selects the process.
                contentFile = bl.Get_Document(db, ref fileHandle, itemUri, ref iSource);

                ItemURI uri = new ItemURI(iSource);
                // A process ID of -1 means the source has no process, so no form definition is
                // requested.
                if (uri.ProcessId != -1) {
                    var process = Process.Get(uri.ProcessId);
                    if (process != null) {
                        Debug("GetContentsForDataDocument: requesting FormDefinition");
                        FormDefinitionInfo fdi = FormDefinitionHelper.GetFormDefinition(process.Name);
                        if (fdi != null) {
                            formXml = fdi.FormDefinitionXml;
                        }
                        Debug("GetContentsForDataDocument: loaded FormDefinition");
                    }
                    else {
                        Debug($"GetContentsForDataDocument: requesting FormDefinition - process not found");
                    }
                }

                return fileHandle;
            }
        }

        bool INorneniaWCFinternal.DocumentExists(ItemURI uri) {
            using (var db = new DBContext()) {
                return bl.Document_Exists(db, uri);
            }
        }

        void INorneniaWCFinternal.RenameConvertedDocument(ItemURI itemUri, string examineText)
        {
            using (var db = new DBContext()) {
                // The examine text is passed as the new name to the same business-layer call the
                // _v28 variant uses.
                bl.RenameConvertedDocument_v28(db, itemUri, examineText);
            }
        }

        void INorneniaWCFinternal.RenameConvertedDocument_v28(ItemURI itemUri, string newName) {
            using (var db = new DBContext()) {
                bl.RenameConvertedDocument_v28(db, itemUri, newName);
            }
        }

        void INorneniaWCFinternal.CheckBackConvertedDocument(ItemURI itemUri, FileInfo[] filepathDBInfos, string examineText) {
            using (var db = new DBContext()) {
                bl.CheckBackConvertedDocument_v30(db, itemUri, filepathDBInfos, examineText);
            }
        }

        public DocumentDeleteResult RestoreVersionConvert_v2(ItemURI itemUri, string source) {
            using (var db = new DBContext()) {
                // The source path is wrapped in a FileInfo before the restore is initialized.
                return bl.Initialize_DV_RestoreConverted_v30_v40(db, itemUri, new FileInfo(source));
            }
        }

        DocumentDeleteResult INorneniaWCFinternal.RestoreConvertedWithVersionNumber(ItemURI uri, int versionNumber, FileInfo[] filepathDBInfos, string conversionProfileName) {
            // Unlike the neighbouring calls, no context is opened here; the business layer is
            // called with the URI, version number, file information and profile name alone.
            return bl.Initialize_DV_Converted_V30(uri, versionNumber, filepathDBInfos, conversionProfileName);
        }
    }
}

/*
 * Service operations that let a workflow client start a workflow on a remote engine, read document
 * details with optional preview links, upload file content in pieces into a shared file cache, and
 * turn that content into a document. Upload and creation work in sequence: Workflow_UploadFile
 * returns a prefixed upload id on its first call and takes further chunks under that id. The id,
 * or a path inside the cache folder, is then passed to Workflow_CreateOrUpdateDocument, which
 * calls CreateDocument to store the content in one database transaction. Each public operation
 * logs its input and turns any exception into a fault through BuildFaultException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using Nornenia.Archive;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF.AxonivyHSService;
using Nornenia.Utils;
using Nornenia.WCF;
using workplace;
using workplace.AccessControlModule;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf
    {
        #region private functions

        /// <summary>
        /// Stores the content of an upload or of a cache-folder file as a document under
        /// folderItemUri and returns the short URL of that item. The URL now carries the new
        /// document's eid. The document save, the link removal, the link writes and the status
        /// changes all share one transaction. relationItemUris is only read when isArchive is true.
        /// </summary>
        string CreateDocument(string folderItemUri, List<string> relationItemUris, string documentDisplayName, string documentFilePath, bool isArchive, bool createArchive = false, string impersonationUser = null)
        {
            Extensions.Debug(log,() => $"{GetType().Name}.{MethodBase.GetCurrentMethod().Name}: folderItemUri='{folderItemUri}', relationItemUris='{relationItemUris.ToStringEx()}', documentDisplayName='{documentDisplayName}', documentFilePath='{documentFilePath}', isArchive='{isArchive}'");
            Nornenia.API.NorneniaUser norneniaUser = new AuthHelper().GetNorneniaUser(norneniaWcf.CurrentNorneniaUser.DownLevelLogonName, impersonationUser);
            Nornenia.API.ItemURI hFolderItemUri = new Nornenia.API.ItemURI(folderItemUri);
            // A URI that already carries an eid points at an existing document, so this call
            // updates it instead of creating one. The flag is used later to drop that document's
            // old relation links.
            bool isLink = hFolderItemUri.HasEid;
            // A value that starts with the in-memory prefix is an upload id, which ExtractUploadId
            // checks and strips. Any other value is treated as a file path. Path.GetFullPath
            // resolves relative segments before the prefix test. The trailing separator on the
            // cache folder stops a sibling folder whose name merely starts with the same text from
            // matching.
            string dataId = (!documentFilePath.StartsWith(NorneniaWCF._fileCache.InMemoryPrefix)) ? null : ExtractUploadId(documentFilePath);
            // A file path (not an upload id) is read only from inside the file cache folder.
            if (dataId == null && !Path.GetFullPath(documentFilePath).StartsWith(Path.GetFullPath(NorneniaWCF._fileCache.Directory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new Common.inPointException(inPointStatus.AccessDenied, $"documentFilePath must lie in the file cache folder: '{documentFilePath}'");
            // A file is opened read-only and shares read, write and delete access, so other
            // holders of the file do not block it. The stream stays open until after Commit
            // because its length and content are read while the document is built.
            using (Stream ms = (dataId == null ? (Stream)new FileStream(documentFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete) : NorneniaWCF._fileCache.GetFileStream(dataId, true)))
            {
                using (NorneniaDBConnection dbConn = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
                {
                    // If an exception escapes before the Commit below, Commit is never reached.
                    // The document and any link changes are then not committed.
                    using (var dbTr = dbConn.BeginTransaction())
                    {
                        using (var securityManager = new SecurityManager(dbConn, dbTr))
                        {
                            NorneniaDocument norneniaDocument = new NorneniaDocument();
                            // isArchive false gives a plain file. isArchive true gives an archive
                            // file when createArchive is also true, and a checked-in document
                            // otherwise. Workflow_CreateOrUpdateDocument passes false for both, so
                            // it always yields a plain file.
                            norneniaDocument.DocumentType = isArchive ? (createArchive ? DocumentType.archiveFile : DocumentType.checkedInDocument) : DocumentType.file;
                            norneniaDocument.Name = documentDisplayName;
                            // The stream length is recorded twice: once as the size value in Desc
                            // and once as Size in the file info.
                            norneniaDocument.Desc = new List<API.NameValue> { new Nornenia.API.NameValue(MY_SIZE, ms.Length) };
                            norneniaDocument.Contents = new List<NorneniaContent>() { new NorneniaContent() { File = new NorneniaFile { Action = NorneniaFile.ActionFlag.Add, CheckSum = Md5Value.CreateMD5(ms, true), FileName = documentDisplayName, ExternalId = new NorneniaFile.NorneniaFileInfo { Size = ms.Length, InlineData = ms } } } };
                            // The returned eid is put on the folder URI, so hFolderItemUri then
                            // addresses the new or modified document. It serves both as the link
                            // target below and as the return value.
                            var eid = norneniaWcf.DocumentCreateOrModify(dbConn, dbTr, norneniaUser, hFolderItemUri, norneniaDocument, true, null, true, false, false);
                            hFolderItemUri.Eid = eid;
                            if (isArchive)
                            {
                                // A single link object is reused for every relation. Its target is
                                // the new document, resolved to the item it links to. Only the
                                // source fields change in the loop.
                                Common.ItemLink itemLink = new Common.ItemLink()
                                {
                                    TenantId = norneniaUser.TenantId,
                                    CreatedBy = norneniaUser.Id.Value,
                                    TargetItemUri = hFolderItemUri.GetLinkedItemUri().ShortItemUrl,
                                    TargetEid = hFolderItemUri.TextEid,
                                    Created = DateTime.UtcNow,
                                    LinkType = Common.ItemLinkType.AfterCreateDocumentRelation
                                };
                                var dataAccess = new HierarchyModule.ItemLinks.ItemLinkDataAccess();
                                
                                //delete old links
                                if (isLink)
                                {
                                    // When an existing document is updated, its earlier links of
                                    // this type are removed first. The given list then replaces
                                    // the old relations instead of adding to them.
                                    var count = dataAccess.DeleteForTarget(norneniaUser.TenantId, itemLink.TargetItemUri, itemLink.TargetEid, Common.ItemLinkType.AfterCreateDocumentRelation, dbConn, dbTr);
                                }
                                
                                //set new links
                                if (relationItemUris != null)
                                {
                                    foreach (var targetItemUri in relationItemUris)
                                    {
                                        // Each related URI is resolved to the item it links to.
                                        // The user's access to that item is applied before the
                                        // link is written, and the related item is then marked
                                        // Pending.
                                        var normalTargetItemUri = new Nornenia.API.ItemURI(targetItemUri).GetLinkedItemUri();
                                        itemLink.SourceItemUri = normalTargetItemUri.ShortItemUrl;
                                        itemLink.SourceEid = normalTargetItemUri.TextEid;
                                        ApplyItemAccess(norneniaUser, normalTargetItemUri, null, securityManager, false);
                                        var count = dataAccess.SetLink(itemLink, dbConn, dbTr);
                                        HierarchyModule.HierarchyModule.Instance.ItemStatus_SetItemStatus(dbConn, dbTr, normalTargetItemUri, Common.ItemStatuses.Pending, true);
                                    }
                                }
                                
                            }

                            dbTr.Commit();
                            return hFolderItemUri.ShortUrl;
                        }
                    }
                }
            }
        }
        #endregion private functions

        #region workflow axon

        /// <summary>
        /// The checks run in this order. An empty wfName fails with Bad_Syntax. An empty startUser
        /// becomes the caller's name. A different startUser, compared ignoring case, is allowed
        /// only for a root caller, and that caller skips the visibility check. Everyone else must
        /// pass Workflow_VisibleForUser.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string Workflow_StartNew(string wfName, string startUser = null, List<string> itemUris = null, List<Nornenia.Unify.CommonItemURI.NameValue> properties = null, string extendedProperties = null)
        {
            Extensions.MyInfo(log,MethodBase.GetCurrentMethod().Name, Environment.NewLine);
            Extensions.Debug(log,() => $"{GetType().Name}.{MethodBase.GetCurrentMethod().Name}:  wfName='{wfName}', startUser='{startUser}', properties='{properties.ToStringEx()}', extendedProperties='{extendedProperties.ToStringEx()}'");
            try
            {
                var curUser = norneniaWcf.CurrentNorneniaUser;
                var rootStart = false;
                if (string.IsNullOrEmpty(wfName)) 
                    throw new Common.inPointException(inPointStatus.Bad_Syntax,"wfName is empty");
                if (string.IsNullOrEmpty(startUser))
                    startUser = curUser.Name;
                else if (!string.Equals(startUser, curUser.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!norneniaWcf.IsRoot(curUser))
                        throw new Common.inPointException(inPointStatus.Unauthorized, $"Simulate user not avaible for User: '{curUser.Name}'.");
                    rootStart = true;
                }
                if (!rootStart)
                {
                    if (!Workflow_VisibleForUser())
                        throw new Common.inPointException(inPointStatus.Unauthorized, $"Starting not avaible for User: '{curUser.Name}'.");
                }

                // The engine URL comes from the tenant's settings. When it is empty, nothing is
                // called and the Bad_Syntax fault at the end is thrown.
                var url = GetSettingsProvider(curUser.TenantId)[SettingsName.AxonivyEnterpriseWorkflowEngineUrl];
                if (!string.IsNullOrEmpty(url))
                {
                    Extensions.Debug(log,() => $"{GetType().Name}.{MethodBase.GetCurrentMethod().Name}: url='{url}'");
                    // One trailing slash is removed, and the next line adds a slash only if none
                    // is left. So "base/" becomes "base" and then "base/" followed by
                    // InPointHsUrl.
                    url = url.EndsWith("/") ? url.Substring(0, url.Length - 1) : url;
                    var hsUrl = $"{url}{(url.EndsWith("/") ? "" : "/")}{InPointHsUrl}";
                    
                    Extensions.Debug(log,() => $"{GetType().Name}.{MethodBase.GetCurrentMethod().Name}: hsUrl='{hsUrl}'");
                    // The engine's reply is not read, and a call that does not throw yields an
                    // empty string. A null itemUris list is passed on as null.
                    CreateServiceClient<HSServiceClient, HSService>(hsUrl, (binding, endpoint) => new HSServiceClient(binding, endpoint)).startWorkflow(wfName, startUser, null, itemUris?.ToArray(), properties.ConvertAxonNVType(), extendedProperties);

                    return String.Empty;
                }
                throw new Common.inPointException(inPointStatus.Bad_Syntax, "path expression is wrong.");
            }
            catch (Exception ex)
            {
                // All exceptions go through here, including the inPointExceptions thrown above,
                // with the inputs added as context.
                throw BuildFaultException(ex, $"UnifyWcf.Workflow_StartNew: wfName='{wfName}', startUser='{startUser}', itemUris='{itemUris.ToStringEx()}', properties='{properties.ToStringEx()}', extendedProperties='{extendedProperties.ToStringEx()}'", MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Returns one entry per input URI, in input order. A null or empty list returns an empty
        /// list at once. A URI whose lookup fails is logged and yields a placeholder: its name is
        /// "...", its dates are DateTime.MinValue, its numbers are zero and its texts are empty.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<WFDocument> Workflow_GetDocuments(List<string> itemUris, string userName = null, string ipAddress = null)
        {
            Extensions.MyInfo(log,MethodBase.GetCurrentMethod().Name, Environment.NewLine);
            Extensions.Debug(log,() => $"{GetType().Name}.{MethodBase.GetCurrentMethod().Name}: itemUris='{itemUris.ToStringEx()}', userName='{userName}', ipAddress='{ipAddress}'");
            var result = new List<WFDocument>();
            if (null == itemUris || 0 == itemUris.Count)
                return result;
            try
            {
                string secureParams = null;
                // Preview links are built only when userName, ipAddress and the configured secret
                // are all present. ipAddress is used only in this presence check and in the log.
                if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(ipAddress) && !string.IsNullOrEmpty(wpcommon.ConfigurationFileManager.SecureParamsSecret))
                {
                    // A name ending in the workflow user postfix is replaced by the name of the
                    // user this service call runs as.
                    userName = string.IsNullOrEmpty(userName) || userName.EndsWith(Common.Constants.AXON_USER_POSTFIX, StringComparison.InvariantCultureIgnoreCase) ? norneniaWcf.CurrentNorneniaUser.Name : userName;
                    // A name without "@" is looked up, and the stored name is used when a user is
                    // found. If no user is found, a warning is logged and the name stays as given.
                    // Preview parameters are created only for a name that contains "@" after this
                    // step.
                    if (!userName.Contains("@"))
                    {
                        var user = workplace.server.usermodule.Manager.GetUserByName(userName, null, null);
                        if (null != user)
                            userName = user.Name;
                        else
                        {
                            Extensions.Warn(log, () => $"Web-Fetch Anmeldung: User '{userName}' im ConfigurationFile nicht gefunden.");
                        }
                    }

                    if (userName.Contains("@"))
                    {
                        var secureparams = new inPoint.Web.Secure.SecureParams { User = userName };
                        if (wpcommon.ConfigurationFileManager.WebImpersonate)
                            secureparams.Impersonate = userName;
                        var secureCrypto = new inPoint.Web.Secure.Crypto(wpcommon.ConfigurationFileManager.SecureParamsSecret);
                        // These encrypted user parameters are built once and shared by every
                        // item's preview URL. Only the item URI is encrypted separately for each
                        // item.
                        secureParams = inPoint.Web.Secure.Crypto.EncryptQuerySecureParams(secureparams);
                    }
                }
                foreach (var itemUri in itemUris)
                {
                    var webFetchResult = new WFDocument();
                    try
                    {
                        var currentDocument = GetDocument(itemUri, false);
                        webFetchResult.ItemUri = currentDocument.ItemUri;
                        webFetchResult.Name = currentDocument.WebDavName;
                        webFetchResult.Breadcrumb = GetBreadcrumb(itemUri);
                        webFetchResult.CreatedBy = currentDocument.CreatorName;
                        webFetchResult.CreationDate = currentDocument.CreationDate;
                        webFetchResult.ModifiedBy = currentDocument.ModifiedName;
                        webFetchResult.ModifiedDate = currentDocument.ModifiedDate;
                        webFetchResult.FileSize = currentDocument.FileSize;
                        webFetchResult.Version = currentDocument.Version;
                        // Without secure parameters the preview URL is empty rather than an
                        // unsigned link.
                        webFetchResult.PreviewURL = (secureParams != null) ? $"{wpcommon.ConfigurationFileManager.WebUrl}getdata.aspx?a=item&{secureParams}&{inPoint.Web.Secure.Crypto.EncryptQueryItemUri(itemUri)}" : string.Empty;
                    }
                    catch (Exception ex)
                    {
                        Extensions.Exception(log,ex, $"GetDocument exception. '{itemUri.ToStringEx()}'");
                        webFetchResult.ItemUri = itemUri;
                        webFetchResult.Name = "...";
                        webFetchResult.CreatedBy = string.Empty;
                        webFetchResult.CreationDate = DateTime.MinValue;
                        webFetchResult.ModifiedBy = string.Empty;
                        webFetchResult.ModifiedDate = DateTime.MinValue;
                        webFetchResult.FileSize = 0;
                        webFetchResult.Version = 0;
                        webFetchResult.Breadcrumb = string.Empty;
                        webFetchResult.PreviewURL = string.Empty;
                    }
                    result.Add(webFetchResult);
                }
                Extensions.MyInfo(log,MethodBase.GetCurrentMethod().Name, Environment.NewLine);
                Extensions.Debug(log,() => $"{GetType().Name}.{MethodBase.GetCurrentMethod().Name}: '{result.ToStringEx()}'");
                return result;
            }
            catch (Exception ex)
            {
                throw BuildFaultException(ex, $"UnifyWcf.GetWebfetchResponse: itemUris='{itemUris.ToStringEx()}'", MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Creates a plain, non-archive document with no relation links. documentFilePath may be an
        /// upload id returned by Workflow_UploadFile, or a file path inside the cache folder.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string Workflow_CreateOrUpdateDocument(string folderItemUri, string documentDisplayName, string documentFilePath, string impersonationUser = null)
        {
            Extensions.MyInfo(log,MethodBase.GetCurrentMethod().Name, Environment.NewLine);
            Extensions.Debug(log,() => $"{GetType().Name}.{MethodBase.GetCurrentMethod().Name}: folderItemUri='{folderItemUri.ToStringEx()}', documentDisplayName='{documentDisplayName.ToStringEx()}', documentFilePath='{documentFilePath.ToStringEx()}'");
            try
            {
                var r =  CreateDocument(folderItemUri, null, documentDisplayName, documentFilePath, false, false, impersonationUser);
                Extensions.MyInfo(log,MethodBase.GetCurrentMethod().Name, Environment.NewLine);
                Extensions.Debug(log,() => $"{GetType().Name}.{MethodBase.GetCurrentMethod().Name}: '{r}'");
                return r;
            }
            catch (Exception ex)
            {
                throw BuildFaultException(ex, $"UnifyWcf.Workflow_CreateOrUpdateDocument: folderItemUri='{folderItemUri.ToStringEx()}', documentDisplayName='{documentDisplayName.ToStringEx()}', documentFilePath='{documentFilePath.ToStringEx()}', impersonationUser='{impersonationUser.ToStringEx()}'", MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Returns null for null or empty input. Input without the in-memory prefix fails with
        /// Bad_Syntax. The rest may hold only hex digits and '-', so separators and dots are
        /// refused. For example, the prefix followed by "1a2B-3c" returns "1a2B-3c", while the
        /// prefix followed by "1a/.." fails at '/'.
        /// </summary>
        string ExtractUploadId(string guidString)
        {
            if (string.IsNullOrEmpty(guidString))
                return null;
           
            if (!guidString.StartsWith(NorneniaWCF._fileCache.InMemoryPrefix)) 
                throw new Common.inPointException(inPointStatus.Bad_Syntax, $"valid format: guidString='{NorneniaWCF._fileCache.InMemoryPrefix}*', '{guidString}'");
            var g = guidString.Substring(NorneniaWCF._fileCache.InMemoryPrefix.Length);
            foreach (var c in g)
            {
                if (!(c >= '0' && c <= '9' || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F') || c == '-'))
                    throw new Common.inPointException(inPointStatus.Bad_Syntax, $"valid format: guidString='{NorneniaWCF._fileCache.InMemoryPrefix}*', in '{guidString}' -> error char='{c}', hex 0123456789abcdef and '-' are allowed.");
            }
            return g;
        }

        /// <summary>
        /// Uploads run in steps. A call with an empty uploadId starts an upload with data, where
        /// null counts as no bytes, and returns the prefix plus the new id. Later calls pass that
        /// string back to append a chunk and get null. The same string then goes to
        /// Workflow_CreateOrUpdateDocument as documentFilePath.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string Workflow_UploadFile(string uploadId, byte[] data)
        {
            Extensions.MyInfo(log,MethodBase.GetCurrentMethod().Name, Environment.NewLine);
            Extensions.Debug(log,() => $"{GetType().Name}.{MethodBase.GetCurrentMethod().Name}: uploadId='{uploadId.ToStringEx()}', data='{(data == null ? -1 : data.Length)}'");
            try
            {
                if (string.IsNullOrEmpty(uploadId))
                {
                    if (null == data)
                        data = new byte[] { };
                    return $"{NorneniaWCF._fileCache.InMemoryPrefix}{NorneniaWCF._fileCache.UploadStart(data)}";
                }
                var id = ExtractUploadId(uploadId);
                NorneniaWCF._fileCache.UploadChunk(id, data);
                return null;
            }
            catch (ArgumentException aex)
            {
                var fex = BuildFaultException(aex, $"UnifyWcf.Workflow_UploadFile: uploadId='{uploadId}', data.Length='{(data == null ? -1 : data.Length)}'", MethodBase.GetCurrentMethod().Name);
                fex.Detail.ErrorCode = inPointStatus.Bad_Syntax;
                throw fex;
            }
            catch (Exception ex)
            {
                throw BuildFaultException(ex, $"UnifyWcf.Workflow_UploadFile: uploadId='{uploadId}', data.Length='{(data == null ? -1 : data.Length)}'", MethodBase.GetCurrentMethod().Name);
            }
        }

        #endregion workflow axon
    }
}

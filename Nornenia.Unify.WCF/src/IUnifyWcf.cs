/*
 * Declares the WCF service contract through which clients browse and edit a document hierarchy:
 * tree items, documents, element formats, shares, reminders, search, attributes, workflow, a job
 * queue, cascading settings, item links, notes, paged lists, layouts, templates and purge
 * requests. Members tagged OperationContract become remote operations, and untagged members are
 * reachable only by in-process callers. Members marked obsolete with the error flag stay in the
 * wire contract but cannot be called through this interface from C#. Related calls form families
 * with matching parameters, such as count, schema and page for lists.
 */
using inPoint.Common;
using inPoint.Common.DocTemplates;
using inPoint.Common.Purge;
using Nornenia.API;
using Nornenia.Unify.Common;
using Search = Nornenia.Unify.Common.Search; using Job = Nornenia.Unify.Common.Job;
using Nornenia.Unify.CommonItemURI;
using NameValue = Nornenia.Unify.CommonItemURI.NameValue;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// The ServiceContract attribute makes this interface the WCF contract, so adding, renaming or
    /// re-signing any OperationContract member changes what clients see on the wire.
    /// </summary>
    [ServiceContract]
    public interface IUnifyWcf
    {
        /// <summary>
        /// Takes no arguments and returns only a bool, so it can be called as a cheap reachability
        /// check on an open channel.
        /// </summary>
        [OperationContract]
        bool Ping();

        [OperationContract]
        string WhoAmI();

        /// <summary>
        /// WCF carries the out parameter back in the reply message together with the bool result,
        /// so the caller gets its own check result and the server's version from one round trip.
        /// </summary>
        [OperationContract]
        bool ServiceVersionCheck(ServiceVersion clientVersion, out ServiceVersion serverVersion);

        /// <summary>
        /// The default for slim exists only in C#. Callers compiled against this interface may omit
        /// it, while proxies generated from service metadata see a plain bool parameter.
        /// </summary>
        [OperationContract]
        InitProviderResult Bundle_InitProvider(bool slim = false);

        [OperationContract]
        string GetBreadcrumb(string itemUri);

        [OperationContract]
        List<BreadcrumbItem> GetBreadcrumbPath(string itemUri);

        [OperationContract]
        ToolTipData GetToolTipData(string itemUri);

        /// <summary>
        /// Obsolete with the error flag turns any call through this interface into a compile error.
        /// OperationContract still keeps the operation in the WCF contract, so the wire contract is
        /// unchanged. The same pairing recurs on the other error-level obsolete members below.
        /// </summary>
        [Obsolete("Replaced with GetFolderItemsBySiteTypeWithLinks(). Will be removed after 2020.4!", true)]
        [OperationContract]
        List<TreeItem> GetFolderItemsBySiteType(HierarchySiteType siteType);

        /// <summary>
        /// Same signature as the obsolete operation above, so callers move over by changing only
        /// the name.
        /// </summary>
        [OperationContract]
        List<TreeItem> GetFolderItemsBySiteTypeWithLinks(HierarchySiteType siteType);

        /// <summary>
        /// The replacement below takes a parameter named itemUriOrLink instead of itemUri, and
        /// accepts it as the same plain string.
        /// </summary>
        [Obsolete("Replaced with GetTreeItemChildsWithLinks(). Will be removed after 2020.4!", true)]
        [OperationContract]
        List<TreeItem> GetTreeItemChilds(string itemUri);

        [OperationContract]
        List<TreeItem> GetTreeItemChildsWithLinks(string itemUriOrLink);

        [OperationContract]
        List<TreeItem> GetTreeItemsDownToItem(string itemUri);

        /// <summary>
        /// Takes a path rather than an itemUri. It returns, in one call, the tree items down to the
        /// target as Item1 and the target document as Item2.
        /// </summary>
        [OperationContract]
        Tuple<List<TreeItem>, HierarchyDocument> GetTreeItemsDownToItemWithDocument(string path);

        [Obsolete("Replaced with GetTreeItemWithLinks(). Will be removed after 2020.4!", true)]
        [OperationContract]
        TreeItem GetTreeItem(string itemUri);

        [OperationContract]
        TreeItem GetTreeItemWithLinks(string itemUriOrLink);

        /// <summary>
        /// Returns nothing, so a caller learns of failure only through a fault.
        /// </summary>
        [OperationContract]
        void DeleteItemDependentObjects(string itemUri);

        [OperationContract]
        HierarchyElement GetHierarchyElement(string itemUri);

        [OperationContract]
        [Obsolete("Replaced with GetHierarchyElementChildsWithLinks(). Will be removed after 2020.4!", true)]
        List<HierarchyElement> GetHierarchyElementChilds(string itemUri);

        /// <summary>
        /// Replaces the obsolete operation above with the same list return type and a string
        /// parameter named itemUriOrLink.
        /// </summary>
        [OperationContract]
        List<HierarchyElement> GetHierarchyElementChildsWithLinks(string itemUriOrLink);

        [Obsolete("Replaced with GetHierarchyElementsBySiteTypeWithLinks(). Will be removed after 2020.4!", true)]
        [OperationContract]
        List<HierarchyElement> GetHierarchyElementsBySiteType(HierarchySiteType siteType);

        [OperationContract]
        List<HierarchyElement> GetHierarchyElementsBySiteTypeWithLinks(HierarchySiteType siteType);

        /// <summary>
        /// Takes a value named types of type HierarchySiteType and returns SiteItem entries instead
        /// of tree items or hierarchy elements.
        /// </summary>
        [OperationContract]
        List<SiteItem> ListHierarchyAreas(HierarchySiteType types);

        /// <summary>
        /// The three recycle-bin operations return the same bin as elements, as documents, and as
        /// tree items, so a caller picks the shape its view needs.
        /// </summary>
        [OperationContract]
        List<HierarchyElement> GetRecycleBinElements();

        [OperationContract]
        List<HierarchyDocument> GetRecycleBinDocuments();

        [OperationContract]
        List<TreeItem> GetRecycleBinItems();

        [OperationContract]
        [Obsolete("Replaced with GetFavoriteElementsWithLinks(). Will be removed after 2020.4!", true)]
        List<HierarchyElement> GetFavoriteElements();

        /// <summary>
        /// The favorites family mirrors the recycle bin: elements, documents and tree items, plus
        /// GetFavoriteItemUris, which returns only the URI strings.
        /// </summary>
        [OperationContract]
        List<HierarchyElement> GetFavoriteElementsWithLinks();

        [OperationContract]
        List<HierarchyDocument> GetFavoriteDocuments();

        [OperationContract]
        [Obsolete("Replaced with GetFavoriteItemsWithLinks(). Will be removed after 2020.4!", true)]
        List<TreeItem> GetFavoriteItems();

        [OperationContract]
        List<TreeItem> GetFavoriteItemsWithLinks();

        [OperationContract]
        List<string> GetFavoriteItemUris();

        [OperationContract]
        List<HierarchyDocument> GetDocumentVersions(string documentItemUri);

        /// <summary>
        /// returnDeleted defaults to false for callers compiled against this interface.
        /// GetMultipleDocuments below takes the same flag for a list of itemUris.
        /// </summary>
        [OperationContract]
        HierarchyDocument GetDocument(string documentItemUri, bool returnDeleted = false);

        (HierarchyDocument doc, IDictionary<string, object> extra) GetDocumentWithExtra(string documentItemUri, bool returnDeleted = false);

        [OperationContract]
        List<HierarchyDocument> GetMultipleDocuments(List<string> itemUris, bool returnDeleted = false);

        [Obsolete("Replaced with GetDocumentsWithLinks(). Will be removed after 2020.4!", true)]
        [OperationContract]
        List<HierarchyDocument> GetDocuments(string itemUri);

        [OperationContract]
        List<HierarchyDocument> GetDocumentsWithLinks(string itemUri);

        /// <summary>
        /// The two operations below return documents from a SearchURI or a Search.SearchQuery.
        /// Search is the namespace alias declared at the top of the file.
        /// </summary>
        [OperationContract]
        List<HierarchyDocument> GetDocumentsBySearchUri(SearchURI searchUri);

        [OperationContract]
        List<HierarchyDocument> GetDocumentsBySearchQuery(Search.SearchQuery searchQuery);

        [OperationContract]
        List<ElementFormatInfo> ListElementFormats(ElementType type, int siteId);

        /// <summary>
        /// Without OperationContract this overload stays out of the contract. WCF requires
        /// operation names to be unique unless renamed, so exposing a second ListElementFormats
        /// would clash with the exposed overload above.
        /// </summary>
        List<ElementFormatInfo> ListElementFormats(string itemUri);

        [OperationContract]
        List<ElementFormatInfo> ListElementFormatsHierarchy(ElementType type, int siteId, int hierarchyId);

        /// <summary>
        /// Same pattern as above: a HashSet of element types instead of one type, in-process only,
        /// which avoids a name clash with the exposed ListElementFormatsHierarchy.
        /// </summary>
        List<ElementFormatInfo> ListElementFormatsHierarchy(HashSet<ElementType> types, int siteId, int hierarchyId);

        /// <summary>
        /// Takes the whole HierarchyElement rather than a URI, and returns infos that carry a
        /// count. listAllElementTypes is passed alongside the single type.
        /// </summary>
        [OperationContract]
        List<ElementFormatInfoWithCount> ListElementFormatsForElement(HierarchyElement element, ElementType type, bool listAllElementTypes);

        /// <summary>
        /// The exposed overload takes ownerFormatId. The in-process overload below takes formatId
        /// plus a localize flag.
        /// </summary>
        [OperationContract]
        ElementFormat GetElementFormat(int ownerFormatId);

        ElementFormat GetElementFormat(int formatId, bool localize);

        [OperationContract]
        List<MailFieldViewSettings> GetMailFieldViewSettings();

        /// <summary>
        /// In-process only. Despite its name, it takes numeric hierarchyId and elementId, not an
        /// itemUri string.
        /// </summary>
        ElementType GetElementTypeForItemUri(int hierarchyId, int elementId);

        [OperationContract]
        ElementFormat GetElementFormatByItemUri(string itemURI);

        /// <summary>
        /// OwnerDefined is looked up by formatId, and UserDefined by ownerFormatId. Pass the id
        /// kind each parameter names.
        /// </summary>
        [OperationContract]
        ElementFormat GetElementFormatOwnerDefined(int formatId);

        [OperationContract]
        ElementFormat GetElementFormatUserDefined(int ownerFormatId);

        [OperationContract]
        List<ElementFormat> GetElementFormatsForCurrentUser();

        /// <summary>
        /// Create, delete and the two modify variants return int, while ModifyElementFormat returns
        /// bool. Callers must read each result by its own type.
        /// </summary>
        [OperationContract]
        int CreateElementFormat(ElementFormat elementFormat);

        [OperationContract]
        int DeleteElementFormat(int elementFormatId);

        [OperationContract]
        int ModifyDeleteElementFormatUser(int formatId, ElementFormat format);

        /// <summary>
        /// clearUserFormats is a required bool with no default, so every caller states it
        /// explicitly.
        /// </summary>
        [OperationContract]
        int ModifyElementFormatOwner(int formatId, ElementFormat format, bool clearUserFormats);

        [OperationContract]
        bool ModifyElementFormat(ElementFormat format);

        /// <summary>
        /// Takes the element, a scope and the format info, and returns a list of ints rather than a
        /// single result.
        /// </summary>
        [OperationContract]
        List<int> ApplyElementFormat(HierarchyElement element, ElementFormatScope scope, ElementFormatInfo formatInfo);

        [OperationContract]
        List<ElementWithShareInfo> GetSharedElements();

        [OperationContract]
        List<DocumentWithShareInfo> GetSharedDocuments();

        /// <summary>
        /// Returns both share-info lists as Item1 and Item2 of one Tuple. The two operations below
        /// fetch each list on its own.
        /// </summary>
        [OperationContract]
        Tuple<List<ElementShareInfo>, List<DocumentShareInfo>> GetShareInfos();

        [OperationContract]
        List<ElementShareInfo> GetShareInfosElements();

        [OperationContract]
        List<DocumentShareInfo> GetShareInfosDocuments();

        /// <summary>
        /// ShareElement and ShareDocument return a string. ShareRemove takes a string named
        /// shareUri. disableMailNotification defaults to false only for callers compiled against
        /// this interface.
        /// </summary>
        [OperationContract]
        String ShareElement(ElementShareInfo shareInfo, bool disableMailNotification = false);

        [OperationContract]
        String ShareDocument(DocumentShareInfo shareInfo, bool disableMailNotification = false);

        [OperationContract]
        bool ShareRemove(string shareUri);

        /// <summary>
        /// SetServerSettings and GetServerSettings exchange the same UnifyUserData type, so a
        /// caller can read, change and write it back.
        /// </summary>
        [OperationContract]
        void SetServerSettings(UnifyUserData settings);

        [OperationContract]
        UnifyUserData GetServerSettings();

        [OperationContract]
        List<ElementFormat> GetElementFormats(int[] formatIds);

        /// <summary>
        /// deleteDependentObjects defaults to true, so a C# caller that omits it requests the
        /// dependent cleanup.
        /// </summary>
        [OperationContract]
        void DeleteReminder(int reminderID, bool deleteDependentObjects = true);

        [OperationContract]
        int CreateUpdateReminder(Reminder toCreateUpdate);

        /// <summary>
        /// In-process only: no OperationContract, so remote clients read reminders through the list
        /// operations below.
        /// </summary>
        Reminder GetReminder(int reminderID);

        /// <summary>
        /// Every filter is nullable or defaulted, so callers compiled against this interface can
        /// pass just the ones they need by name. fillOptions defaults to Recipients and filter to
        /// None.
        /// </summary>
        [OperationContract]
        List<Reminder> GetReminders(int? creatorId = null, int? recipientUserId = null, int? recipientGroupId = null, DateTime? reminderDateFrom = null, string itemURI = null, bool itemIncludeSubtree = false, Reminder.FillOptions fillOptions = Reminder.FillOptions.Recipients, Reminder.CustomFilter filter = Reminder.CustomFilter.None);

        /// <summary>
        /// Same filters as GetReminders, but it takes a sequence of item URIs in place of the
        /// single itemURI.
        /// </summary>
        [OperationContract]
        List<Reminder> GetRemindersMultiItemUri(IEnumerable<string> itemURIs, int? creatorId = null, int? recipientUserId = null, int? recipientGroupId = null, DateTime? reminderDateFrom = null, bool itemIncludeSubtree = false, Reminder.FillOptions fillOptions = Reminder.FillOptions.Recipients, Reminder.CustomFilter filter = Reminder.CustomFilter.None);

        [OperationContract]
        List<Reminder> GetRemindersActiveForItemUri(string itemUri = null, Reminder.FillOptions fillOptions = Reminder.FillOptions.Recipients, Reminder.CustomFilter filter = Reminder.CustomFilter.None);

        /// <summary>
        /// Takes the same filters as GetReminders without fillOptions and filter, so a count can be
        /// paired with a matching list query.
        /// </summary>
        [OperationContract]
        int GetRemindersCount(int? creatorId = null, int? recipientUserId = null, int? recipientGroupId = null, DateTime? reminderDateFrom = null, string itemURI = null, bool itemIncludeSubtree = false);

        /// <summary>
        /// Both create operations return a Guid, and DeleteNotificationMessage takes a Guid named
        /// notificationMessageGuid.
        /// </summary>
        [OperationContract]
        Guid CreateNotificationMessageRecipientsById(NotificationMessage message);

        [OperationContract]
        void DeleteNotificationMessage(Guid notificationMessageGuid);

        [OperationContract]
        Guid CreateReminderNotificationMessage(Reminder followupEntry);

        /// <summary>
        /// Takes the parameters, a page number, a page size and a SearchURI in one call, and
        /// returns one SearchResult.
        /// </summary>
        [OperationContract]
        SearchResult DoFulltextSearch_2(List<SearchParameter> searchParams, int page, int pageSize, SearchURI searchUri);

        [OperationContract]
        List<SearchSuggestion> DoFulltextDidYouMeanSearch(string searchTerm);

        [OperationContract]
        List<SearchSuggestion> DoFulltextSearchAsYouType(SearchURI searchURI, List<SearchParameter> searchParams);

        /// <summary>
        /// siteType is nullable. sortFieldName and sortOrder are plain strings with no defaults, so
        /// callers pass them explicitly, null included.
        /// </summary>
        [OperationContract]
        SearchResult DoFTSearchWithOntologyRefine(string term, List<SearchParameter> searchParams, int pageIndex, HierarchySiteType? siteType, string sortFieldName, string sortOrder, bool searchInMultipleContents);

        [OperationContract]
        List<SearchSuggestion> OntologySearch(SearchURI searchURI, List<SearchParameter> searchParams);

        [OperationContract]
        List<SearchContextorResult> ContextorSearch(string term, List<SearchParameter> searchParams, List<ContextorPropertyDescriptor> propertyNames, int pageSize, HierarchySiteType? siteType, int maxResults);

        /// <summary>
        /// Takes two hash strings. excludeUniqueHash is a separate flag, and siteType here is not
        /// nullable.
        /// </summary>
        [OperationContract]
        SearchResult HashSearch(string unqiueHash, string versionIndependentHash, bool excludeUniqueHash, int page, int pageSize, HierarchySiteType siteType);

        [OperationContract]
        List<ContextorResult> GetCategoryContextors(SearchURI searchURI);

        /// <summary>
        /// ValueType is spelled out in full because `using System` brings System.ValueType into
        /// scope alongside the imported Nornenia.Unify.Common, and the bare name would be
        /// ambiguous.
        /// </summary>
        [OperationContract]
        ContextorResult GetCategoryContextor(SearchURI searchURI, string fieldName, Nornenia.Unify.Common.ValueType? valueType);

        [OperationContract]
        List<FormField> GetFormFields();

        /// <summary>
        /// Not an operation. It takes a NorneniaUser, so it is meant for server-side callers that
        /// already hold a user object.
        /// </summary>
        ClientSettings GetClientSettings(NorneniaUser norneniaUser);

        /// <summary>
        /// FaultContract declares inPointFault as a typed fault, so WCF clients can catch it as
        /// FaultException of inPointFault instead of a generic fault. The same holds on every
        /// operation below that carries this attribute.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        SearchForm GetSearchForm(int searchFormId);

        [OperationContract]
        List<int> GetElementFormatFilter(SearchURI searchUri);

        [OperationContract]
        List<SearchContextorField> GetContextors();

        /// <summary>
        /// count is required here, while GetFavoriteSearchTerms below takes a nullable count that
        /// defaults to null.
        /// </summary>
        [OperationContract]
        List<RecentSearchItem> GetRecentSearchTerms(int count);

        [OperationContract]
        List<FavoriteSearchItem> GetFavoriteSearchTerms(int? count = null);

        [OperationContract]
        void SaveSearchTermAsRecent(string term);

        [OperationContract]
        void SaveSearchTermAsFavorite(string term, string name);

        /// <summary>
        /// Favorites are saved by term and name, but removed by an int linkId, so a caller needs
        /// the id from the favorite list.
        /// </summary>
        [OperationContract]
        void RemoveSearchTermFromFavorites(int linkId);

        [OperationContract]
        List<SearchFormInfo> ListSearchFormInfos();

        [Obsolete("Replaced with GetFolderItemsWithLinks(). Will be removed after 2020.4!", true)]
        [OperationContract]
        List<TreeItem> GetFolderItems(string itemUri);

        [OperationContract]
        List<TreeItem> GetFolderItemsWithLinks(string itemUriOrLink);

        [Obsolete("Replaced with GetFolderItemWithLinks(). Will be removed after 2020.4!", true)]
        [OperationContract]
        TreeItem GetFolderItem(string itemUri);

        [OperationContract]
        TreeItem GetFolderItemWithLinks(string itemUriOrLink);

        /// <summary>
        /// GetPluginInfosForVersion narrows the list by a fileVersion string. Both operations
        /// return arrays rather than lists.
        /// </summary>
        [OperationContract]
        PluginInfo[] GetPluginInfos();

        [OperationContract]
        PluginInfo[] GetPluginInfosForVersion(string fileVersion);

        [Obsolete("Replaced with GetSharedTreeItemsWithLinks(). Will be removed after 2020.4!", true)]
        [OperationContract]
        List<TreeItem> GetSharedTreeItems();

        [OperationContract]
        List<TreeItem> GetSharedTreeItemsWithLinks();

        [OperationContract]
        List<HierarchyDocument> GetSharedHierarchyDocuments();

        [OperationContract]
        List<string> GetSearchAdDomains();

        [OperationContract]
        List<HierarchyDocument> GetBasketDocuments();

        /// <summary>
        /// Returns a bool, while GetBasketDocuments above lists the basket contents.
        /// </summary>
        [OperationContract]
        bool ClearBasket();

        [Obsolete("Replaced with GetRecentFoldersWithLinks(). Will be removed after 2020.4!", true)]
        [OperationContract]
        List<RecentHierarchyItem> GetRecentFolders();

        [OperationContract]
        List<RecentHierarchyItem> GetRecentFoldersWithLinks();

        [OperationContract]
        List<MailBoxDocument> GetMailBoxDocuments(string itemUri);

        [OperationContract]
        MailBoxDocument GetMailBoxDocument(string itemUri);

        [OperationContract]
        string CheckMySite();

        /// <summary>
        /// Error-level obsolete with no replacement named. ListAdministrableSites below returns
        /// site strings for the calling context instead of checking a single itemUri.
        /// </summary>
        [Obsolete("Will be removed after 2020.4!", true)]
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        bool IsSiteAdmin(string itemUri);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<string> ListAdministrableSites();

        [Obsolete("Replaced with DocumentListLocksWithLinks(). Will be removed after 2020.4!", true)]
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        DocumentLockInfos DocumentListLocks();

        /// <summary>
        /// Same return type as the obsolete DocumentListLocks above, so callers change only the
        /// name.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        DocumentLockInfos DocumentListLocksWithLinks();

        /// <summary>
        /// Looks documents up by a hash string rather than an itemUri.
        /// </summary>
        [OperationContract]
        List<HierarchyDocument> GetRelatedDocuments(string hash);

        [OperationContract]
        string GetWebDavHttpPath(string itemUri);

        [OperationContract]
        string GetWebDavUNCPath(string itemUri);

        /// <summary>
        /// NameValue resolves through the alias at the top of the file to the CommonItemURI type,
        /// and aliases take precedence over types brought in by namespace imports. The untyped
        /// get/set family below mirrors the NameValueType family that follows it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<NameValue> Attribute_GetAll(string itemUri);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<NameValue> Attribute_GetMultiple(string itemUri, List<string> names);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        NameValue Attribute_GetSpecific(string itemUri, string name);

        /// <summary>
        /// Both setters return bool, and each getter has a single, multiple and all form keyed by
        /// itemUri.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        bool Attribute_SetMultiple(string itemUri, List<NameValue> nameValues);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        bool Attribute_SetSpecific(string itemUri, NameValue nameValue);

        /// <summary>
        /// Same shape as the untyped attribute family above, but using NameValueType.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<NameValueType> Attribute_GetAllType(string itemUri);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<NameValueType> Attribute_GetMultipleType(string itemUri, List<string> names);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        NameValueType Attribute_GetSpecificType(string itemUri, string name);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        bool Attribute_SetMultipleType(string itemUri, List<NameValueType> nameValues);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        bool Attribute_SetSpecificType(string itemUri, NameValueType nameValue);

        [OperationContract]
        List<WorkflowTask> Workflow_GetUserTasks();

        [OperationContract]
        List<Workflow> Workflow_GetUserWorkflows();

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<string> Workflow_ListWebServiceStarts();

        /// <summary>
        /// Returns a bool with no input, so the answer depends only on the calling context.
        /// </summary>
        [OperationContract]
        bool Workflow_VisibleForUser();

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        string Workflow_CreateOrUpdateReport(string reportItemUri, List<string> documentsInWFCaseItemUris, string reportDisplayName, string reportFilePath, bool hidden);

        /// <summary>
        /// Only wfName is required. startUser, itemUris, properties and extendedProperties default
        /// to null for callers compiled against this interface.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        string Workflow_StartNew(string wfName, string startUser = null, List<string> itemUris = null, List<NameValue> properties = null, string extendedProperties = null);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<WFDocument> Workflow_GetDocuments(List<string> itemUris, string userName = null, string ipAddress = null);

        /// <summary>
        /// Takes a file path string for the document content. impersonationUser defaults to null.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        string Workflow_CreateOrUpdateDocument(string folderItemUri, string documentDisplayName, string documentFilePath, string impersonationUser = null);

        /// <summary>
        /// The data travels inside the message as a byte array, so its size counts toward the
        /// message size the binding accepts. Larger content must be split across calls under the
        /// same uploadId.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        string Workflow_UploadFile(string uploadId, byte[] data);

        /// <summary>
        /// Workflow_AddCaseId takes a caseId and a caseName, while Workflow_ClearCaseId takes only
        /// the caseId for the same list of itemUris.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        void Workflow_AddCaseId(List<string> itemUris, int caseId, string caseName);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        void Workflow_ClearCaseId(List<string> itemUris, int caseId);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        void Workflow_DeleteDocuments(List<string> itemUris);

        /// <summary>
        /// shareUntil is a non-nullable DateTime, so callers pass a value even when shareForever is
        /// true. Permissions are two dictionaries keyed by int, for users and for groups.
        /// Workflow_ShareDocument below has the same shape with DocumentAllowedActions.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        string Workflow_ShareFolder(string itemUri, string shareName, DateTime shareUntil, bool shareForever, Dictionary<int, ElementAllowedActions> userPermissions, Dictionary<int, ElementAllowedActions> groupPermissions, bool makeShareNameUnique, bool disableMailNotification = false);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        string Workflow_ShareDocument(string itemUri, string shareName, DateTime shareUntil, bool shareForever, Dictionary<int, DocumentAllowedActions> userPermissions, Dictionary<int, DocumentAllowedActions> groupPermissions, bool makeShareNameUnique, bool disableMailNotification = false);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        bool Workflow_ShareRemove(string itemUri);

        /// <summary>
        /// Takes NameValueType entries along with the source and target, and returns a string.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        string Workflow_MoveDocument(string sourceDocumentItemUri, string targetFolderItemUri, List<NameValueType> nameValues);

        /// <summary>
        /// Job settings travel as an opaque byte array. The two find operations below take the same
        /// jobType and itemUri pair, and JobQueue_GetJob takes an int jobId.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        int JobQueue_Add(string jobType, string itemUri, byte[] settings);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<Job.inPointJob> JobQueue_FindJob(string jobType, string itemUri);

        /// <summary>
        /// Returns one job, where JobQueue_FindJob above returns every match as a list.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        Job.inPointJob JobQueue_FindJobLatest(string jobType, string itemUri);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        Job.inPointJob JobQueue_GetJob(int jobId);

        [OperationContract]
        bool UserGroup_IsUserInGroup(int userId, int groupId);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        UnifyUser User_AddExternal(string itemUri, string email, string name);

        /// <summary>
        /// Setting_Get and Setting_GetValue take the same lookup keys, returning the Setting object
        /// or just its string value. Setting_GetExact also takes tenantId and userId.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        Setting Setting_Get(string name, int hierarchyId, int siteId, int formatId, string itemUri);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        string Setting_GetValue(string name, int hierarchyId, int siteId, int formatId, string itemUri);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        Setting Setting_GetExact(string name, int tenantId, int hierarchyId, int siteId, int userId, int formatId, string itemUri);

        /// <summary>
        /// Batch form of Setting_GetValue: a names array in, a name-to-value dictionary out.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        Dictionary<string, string> Setting_GetValues(string[] names, int hierarchyId, int siteId, int formatId, string itemUri);

        /// <summary>
        /// maxLevel bounds the levels returned. overrideUserId and overrideTenantId are nullable,
        /// with no defaults.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<CascadingSetting> Setting_GetAllSettings(string[] names, SettingsLevel maxLevel, int hierarchyId, int siteId, int formatId, string itemUri, int? overrideUserId, int? overrideTenantId);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        int Setting_Set(Setting setting);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        void Setting_DeleteById(int id);

        /// <summary>
        /// Setting_DeleteByName and Setting_DeleteExact have identical parameter lists, so the
        /// method name alone selects the behavior.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        void Setting_DeleteByName(string name, SettingsLevel level, int tenantId, int hierarchyId, int siteId, int formatid, int userId, string itemUri);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        void Setting_DeleteExact(string name, SettingsLevel level, int tenantId, int hierarchyId, int siteId, int formatid, int userId, string itemUri);

        /// <summary>
        /// itemType is nullable with a null default here and in ItemLink_GetLinksToTarget.
        /// ItemLink_Delete takes a nullable linkType with no default, and ItemLink_Create requires
        /// one.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<ItemLink> ItemLink_GetLinksFromSource(string itemUri, ItemLinkType? itemType = null);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<ItemLink> ItemLink_GetLinksToTarget(string itemUri, ItemLinkType? itemType = null);

        /// <summary>
        /// Setting a whole ItemLink object and creating one from source, target, type and
        /// description both return an int.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        int ItemLink_Set(ItemLink link);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        int ItemLink_Delete(string sourceItemUri, string targetItemUri, ItemLinkType? linkType);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        int ItemLink_Create(string sourceItemUri, string targetItemUri, ItemLinkType linkType, string description);

        /// <summary>
        /// Both old note operations are error-level obsolete and use the ItemNotes type. The four
        /// operations below work on single UserNote entries.
        /// </summary>
        [Obsolete("Replaced with ItemNotes_Read. Will be removed after 2021.3!", true)]
        [OperationContract]
        ItemNotes ItemNotes_Get(string itemUri);

        [Obsolete("Replaced with ItemNotes_Save. Will be removed after 2021.3!", true)]
        [OperationContract]
        void ItemNotes_Save(string itemUri, ItemNotes itemNotes);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        UserNote ItemNotes_Create(string itemUri, UserNote newUserNote);

        /// <summary>
        /// comment_id, pageSize and pageNum are nullable but have no defaults, so every caller
        /// passes all three, null included.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<UserNote> ItemNotes_Read(string itemUri, int? comment_id, int? pageSize, int? pageNum);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        UserNote ItemNotes_Modify(string itemUri, UserNote toModifyUserNote);

        /// <summary>
        /// Deletes by itemUri and an int comment_id, and returns a bool.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        bool ItemNotes_Delete(string itemUri, int comment_id);

        [OperationContract]
        void ItemStatus_Update(string itemUri);

        /// <summary>
        /// The ElementList family adds elementFormatId to the matching DocList operations below.
        /// Rows come back as dictionaries of property name to value.
        /// </summary>
        [OperationContract]
        List<Dictionary<string, object>> ElementListGetPage(DocListPageRequest request, int elementFormatId);

        /// <summary>
        /// uri is typed as object, so whatever runtime type a caller sends must be one the
        /// serializer can carry. The same holds for the other object-typed parameters in both
        /// families.
        /// </summary>
        [OperationContract]
        int ElementListGetCount(object uri, List<DocListFilter> filter);

        [OperationContract]
        DocListSchema ElementListGetSchema(object uri, int elementFormatId, List<string> desiredProperties);

        /// <summary>
        /// Both position operations take the same page request as the page call, which lets a
        /// caller find the row index for a selected item or a jump-to value.
        /// </summary>
        [OperationContract]
        int ElementListGetPositionForSelect(DocListPageRequest request, object selectUri);

        [OperationContract]
        int ElementListGetPostionForJumpTo(DocListPageRequest request, NameValue nameValue);

        [Obsolete("Replaced with DocListGetPageWithLinks(). Will be removed after 2020.4!", true)]
        [OperationContract]
        List<Dictionary<string, object>> DocListGetPage(DocListPageRequest request);

        [OperationContract]
        List<Dictionary<string, object>> DocListGetPageWithLinks(DocListPageRequest request);

        [OperationContract]
        int DocListGetCount(object uri, List<DocListFilter> filter);

        /// <summary>
        /// desiredProperties lets the caller name the columns the schema should cover.
        /// </summary>
        [OperationContract]
        DocListSchema DocListGetSchema(object uri, List<string> desiredProperties);

        [OperationContract]
        int DocListGetPositionForSelect(DocListPageRequest request, object selectUri);

        [OperationContract]
        int DocListGetPostionForJumpTo(DocListPageRequest request, NameValue nameValue);

        /// <summary>
        /// Count, page and schema are all keyed by a SearchURI. SearchGetPage takes a
        /// requestedIndex and a pageSize rather than a page request object.
        /// </summary>
        [OperationContract]
        int SearchGetCount(SearchURI searchURI);

        [OperationContract]
        List<Dictionary<string, object>> SearchGetPage(SearchURI searchURI, int requestedIndex, int pageSize);

        [OperationContract]
        DocListSchema SearchGetSchema(SearchURI searchURI);

        /// <summary>
        /// Layout_SaveAsDefault and Layout_SaveAsDefaultUser take the same Layout. Reads go through
        /// Layout_GetForItemUri.
        /// </summary>
        [OperationContract]
        void Layout_SaveAsDefault(Layout layout);

        [OperationContract]
        void Layout_SaveAsDefaultUser(Layout layout);

        [OperationContract]
        void Layout_CreateOrUpdateUser(Layout layout);

        [OperationContract]
        Layout Layout_GetForItemUri(string itemUri);

        /// <summary>
        /// Deletes by formatId. Layout_DeleteAllUser below takes no arguments.
        /// </summary>
        [OperationContract]
        void Layout_DeleteAllFormatId(int formatId);

        [OperationContract]
        void Layout_DeleteAllUser();

        /// <summary>
        /// Create returns a string, and GlobalSite_Get takes an itemUri string.
        /// </summary>
        [OperationContract]
        string GlobalSite_Create(GlobalSite newSite);

        [OperationContract]
        void GlobalSite_Modify(GlobalSite modifySite);

        [OperationContract]
        GlobalSite GlobalSite_Get(string itemUri);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<ItemRight> SecurityGetRights(string itemUri);

        /// <summary>
        /// removeChildrenRights is required with no default, so callers state whether child rights
        /// are removed.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        void SecuritySetRights(string itemUri, List<ItemRight> rights, bool removeChildrenRights);

        /// <summary>
        /// In-process overload with no OperationContract. WCF needs unique operation names, so only
        /// the parameterless ListSearchFormInfos is exposed.
        /// </summary>
        List<SearchFormInfo> ListSearchFormInfos(bool removeFormInfo);

        /// <summary>
        /// In-process only. Search fields are passed as a dictionary of field name to value,
        /// together with page and pageSize.
        /// </summary>
        SearchResult SearchFreeTextForm(int formId, Dictionary<string, object> searchFields, int page, int pageSize);

        /// <summary>
        /// Takes arrays of resource items and types, and two flags that decide whether images and
        /// search counts are included.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<MyUserResource> GetMyUserResources(MyUserResourceItem[] resourceItems, MyUserResourceType[] resourceTypes, bool includeImages, bool includeSearchCounts);

        // DocTemplate operations

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        [ServiceKnownType(typeof(DocTemplateInfo))]
        [ServiceKnownType(typeof(DocTemplateInfoFull))]
        DocTemplateInfoBase DocTemplate_CreateOrGet(string documentItemUri, bool returnTemplate, string pluginVersionForOldStyleTemplates);

        /// <summary>
        /// DocTemplate_Get and DocTemplate_Find, like DocTemplate_CreateOrGet above, take
        /// pluginVersionForOldStyleTemplates as a plain required string.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        DocTemplate DocTemplate_Get(string templateId, string documentItemUri, string pluginVersionForOldStyleTemplates);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        DocTemplate[] DocTemplate_Find(DocTemplateFilter searchFilter, string pluginVersionForOldStyleTemplates);

        /// <summary>
        /// The return type is the base DocTemplateInfoBase. ServiceKnownType registers
        /// DocTemplateInfo and DocTemplateInfoFull, so the serializer can send either derived type,
        /// and without it returning one fails serialization. DocTemplate_CreateOrGet above carries
        /// the same registration.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        [ServiceKnownType(typeof(DocTemplateInfo))]
        [ServiceKnownType(typeof(DocTemplateInfoFull))]
        DocTemplateInfoBase DocTemplate_Update(DocTemplate template, bool returnTemplate);

        /// <summary>
        /// Returns a DocTemplateChanges object rather than void.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        DocTemplateChanges DocTemplate_Delete(string templateId);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        CreateDocumentResponse DocTemplate_CreateDocument(CreateDocumentRequest request);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        ReplacePlaceholdersResponse DocTemplate_ReplacePlaceholders(ReplacePlaceholderRequest request);

        /// <summary>
        /// Takes a value string alongside the same ReplacePlaceholderRequest type used by
        /// DocTemplate_ReplacePlaceholders.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        ReplaceDocumentNameResponse DocTemplate_ReplaceDocumentName(string value, ReplacePlaceholderRequest request);

        #region Calendar

        #region Temporary copy from inPoint.Core.API.Calendar.CalendarController
        /// <summary>
        /// Obsolete without the error flag, so callers compiled against this interface get only a
        /// warning. The from and to range defaults to null.
        /// </summary>
        [Obsolete("Temporary copy from inPoint.Core.API.Calendar.CalendarController"), OperationContract]
        [FaultContract(typeof(inPointFault))]
        BuildTokenResult BuildToken(int otherUserId, bool includeReminders, int seachFormId, string searchCommonName, bool searchLoadItems, DateTime? from = null, DateTime? to = null);
        #endregion Temporary copy from inPoint.Core.API.Calendar.CalendarController

        #endregion Calendar

        #region NameUnique

        /// <summary>
        /// Error-level obsolete. The create validators below take the new name and the parent, and
        /// ValidateElementNameForCreate also takes an elementFormatId.
        /// </summary>
        [Obsolete("This method was replaced with UnifyWCF.ValidateNameForUpdate and UnifyWCF.ValidateDocumentNameForCreate! Will be removed after 2020.4!", true)]
        [OperationContract]
        NameUnique DocumentIsNameUnique(string textUri, string webDavName);

        [Obsolete("This method was replaced with UnifyWCF.ValidateNameForUpdate and UnifyWCF.ValidateElementNameForCreate! Will be removed after 2020.4!", true)]
        [OperationContract]
        NameUnique ElementIsNameUnique(string parentUri, string webDavName);

        [OperationContract]
        NameUnique ValidateElementNameForCreate(string webDavName, string parentElementItemUri, int elementFormatId);

        [OperationContract]
        NameUnique ValidateDocumentNameForCreate(string webDavName, string parentElementItemUri);

        /// <summary>
        /// The update validators take the new name and the item's own URI instead of the parent's.
        /// </summary>
        [OperationContract]
        NameUnique ValidateElementNameForUpdate(string newWebDavName, string elementItemUri);

        [OperationContract]
        NameUnique ValidateDocumentNameForUpdate(string newWebDavName, string documentItemUri);

        /// <summary>
        /// Takes a text URI and a WebDAV name, like the two obsolete checks above.
        /// </summary>
        [OperationContract]
        NameUnique HierarchyShareIsNameUnique(string textUri, string webDavName);

        #endregion NameUnique

        #region Purge

        /// <summary>
        /// excludeNumberOfItems appears on both the list and the single-get operation.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<PurgeRequest> PurgeJob_ListRequests(bool excludeNumberOfItems);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        PurgeRequest PurgeJob_GetRequest(string requestId, bool excludeNumberOfItems);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        void PurgeJob_ChangeRequest(PurgeRequest change);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        void PurgeJob_Delete(string requestId);

        /// <summary>
        /// PurgeJob_ListItems and PurgeJob_GetItemsCount take the same PurgeJob_ListRequest type,
        /// so one request object can be counted and then listed.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<PurgeRequestItems> PurgeJob_ListItems(PurgeJob_ListRequest listRequest);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        int PurgeJob_GetItemsCount(PurgeJob_ListRequest request);

        /// <summary>
        /// Returns a string. The other purge operations identify a request by a string requestId.
        /// optionalPurgeId, isRecurisve and priority are all required parameters.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        string PurgeJob_CreateRequest(string optionalPurgeId, string name, string description, string workOrderItemUri, string auditLocationItemUri, bool isRecurisve, int priority);

        /// <summary>
        /// Adds item URIs to an existing request identified by requestId.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        void PurgeJob_AddItemsToRequest(string requestId, List<string> uris);

        #endregion Purge

        #region MediaObjectManager

        /// <summary>
        /// All three search operations take the Search.SearchQuery type through the alias declared
        /// at the top. SearchTermsAggregation adds the fields to bucket on, and SearchFreeTextLevel
        /// adds a level.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        SearchResult SearchFreeText(Search.SearchQuery query);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<Search.ResultBuckets> SearchTermsAggregation(Search.SearchQuery query, List<Search.NamedField> fields);

        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        List<TreeItem> SearchFreeTextLevel(Search.SearchQuery query, int level);

        /// <summary>
        /// hierarchyIds defaults to null for callers compiled against this interface.
        /// clearFulltextTables is required.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(inPointFault))]
        int SearchRequestReIndex(bool clearFulltextTables, List<int> hierarchyIds = null);

        #endregion MediaObjectManager
    }
}

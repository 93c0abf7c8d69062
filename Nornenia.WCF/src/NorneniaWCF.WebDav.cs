/*
 * Implements the hierarchy search and WebDAV operations of the WCF service, mostly by checking
 * access and handing the work to the search engine, hierarchy, archive and access-control modules.
 * Most public operations read CurrentNorneniaUser, turn the incoming text into an ItemURI,
 * authorize read access through SecurityManager and then call a SearchEngineModule service. The
 * two private hierarchy search helpers share one pattern: authorize, reject workflow uris, then
 * switch on an action enum that decides whether the call returns a result list or fills an out
 * parameter with a count or a position. The WebDAV operations map between WebDAV paths and item
 * uris in both directions, and list documents or hierarchy items for a uri.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Web;

using inPoint.Fulltext.API;
using log4net;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Archive;
using Nornenia.Common;
using Nornenia.Conversion.Service.Contract;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Forms.Search;
using Nornenia.Notification;
using Nornenia; using static Nornenia.NorneniaStopWatch;
using Nornenia.Security;

using workplace.AccessControlModule;
using workplace.resultbox;
using workplace.searchenginemodule;
using workplace.server.docdeskmodule;
using wpcommon;

namespace Nornenia.WCF {
	public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal {

		/// <summary>
		/// Authorizes read access on the folder, rejects workflow uris, then runs one of three
		/// searches chosen by folderSearchAction. Only FolderList returns a FolderResult.
		/// PagePosition fills objectPosition and FolderCount fills folderCount, and both return
		/// null. Because the out values start at null and 0, an action value with no case gives
		/// back null, a null position and a count of 0.
		/// </summary>
		private FolderResult HierarchySearchFolders(string itemTextUri, List<IFormSearchField> searchParams, SearchOptions searchOptions, FolderSearchAction folderSearchAction, List<SearchParam> functionalSearchParams, out ObjectPosition objectPosition, out int folderCount) {
			folderCount = 0;
			objectPosition = null;
			NorneniaUser currentNorneniaUser = this.CurrentNorneniaUser;
			ItemURI itemUri = new ItemURI(itemTextUri);
			// The SecurityManager instance is used only for this authorization and is disposed
			// right after it; the returned folder info is not needed for folder searches.
			using (var financeLogger = new SecurityManager()) {
				financeLogger.AuthorizeFolder(currentNorneniaUser, itemUri, FolderAcl.Read);
			}
			// Authorization runs before this check, so a caller without read access on a workflow
			// uri meets the authorization outcome before the NotImplementedException.
			if (itemUri.IsWorkflow) {
				throw new NotImplementedException(Localization.Text("Search.WorkflowHierarchyNotYetSupported"));
			}

			switch (folderSearchAction) {
				case FolderSearchAction.PagePosition:
					// finds page number and offset of first top level element with specified property value
					objectPosition = SearchEngineModule.GetServices().GetFolderPosition(currentNorneniaUser, itemTextUri, searchParams, functionalSearchParams, searchOptions);
					break;
				case FolderSearchAction.FolderCount:
					folderCount = SearchEngineModule.GetServices().GetFolderCount(currentNorneniaUser, itemTextUri, searchParams);
					break;
				case FolderSearchAction.FolderList:
					return SearchEngineModule.GetServices().GetFolderItems(currentNorneniaUser, itemTextUri, searchParams, searchOptions);
			}
			return null;
		}

		/// <summary>
		/// Works like HierarchySearchFolders, but also keeps the AclId of the FolderInfo returned
		/// by authorization and passes it to each search call. If AuthorizeFolder returns null,
		/// aclId stays 0 and that 0 is passed on.
		/// </summary>
		private DocumentResult HierarchySearchDocuments(string itemTextUri, List<IFormSearchField> searchParams, SearchOptions searchOptions, DocumentSearchAction documentSearchAction, List<SearchParam> functionalSearchParams, out ObjectPosition objectPosition, out int docCount) {
			docCount = 0;
			objectPosition = null;
			NorneniaUser currentNorneniaUser = this.CurrentNorneniaUser;
			ItemURI itemUri = new ItemURI(itemTextUri);
			int aclId = 0;

			using (var financeLogger = new SecurityManager()) {
				FolderInfo folderInfo = financeLogger.AuthorizeFolder(currentNorneniaUser, itemUri, FolderAcl.Read);
				if (folderInfo != null) {
					aclId = folderInfo.AclId;
				}
			}
			if (itemUri.IsWorkflow) {
				throw new NotImplementedException(Localization.Text("Search.WorkflowHierarchyNotYetSupported"));
			}

			switch (documentSearchAction) {
				case DocumentSearchAction.PagePosition:
					// finds page number and offset of first top level element with specified property value
					objectPosition = SearchEngineModule.GetServices().GetDocumentPosition(currentNorneniaUser, itemTextUri, searchParams, functionalSearchParams, searchOptions, aclId);
					break;
				case DocumentSearchAction.DocumentCount:
					docCount = SearchEngineModule.GetServices().GetDocumentCount(currentNorneniaUser, itemTextUri, searchParams, aclId);
					break;
				case DocumentSearchAction.DocumentList:
					return SearchEngineModule.GetServices().GetDocuments(currentNorneniaUser, itemTextUri, searchParams, searchOptions, aclId);
			}
			return null;
		}

		/// <summary>
		/// Lists a page of documents without form filters; page, orderBy and sortOrder are packed
		/// into simple SearchOptions before delegating to HierarchySearchDocuments.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public DocumentResult GetDocuments(string itemTextUri, int page, string orderBy, string sortOrder) {
			return HierarchySearchDocuments(itemTextUri, null, SearchOptions.CreateSimpleSearchOptions(page, orderBy, sortOrder));
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public DocumentResult GetFilteredDocuments(string itemTextUri, List<SearchParam> searchParams, SearchOptions searchOptions) {
			// Search parameters are turned into form search fields with the flag set to true;
			// HierarchyGetElementCount passes false for its folder count.
			List<IFormSearchField> formSearchFields = Searcher.GetFormControlsForSearchParamsWithData(itemTextUri, searchParams, true);
			return HierarchySearchDocuments(itemTextUri, formSearchFields, searchOptions);
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public int HierarchyGetElementCount(string itemTextUri, List<SearchParam> searchParams) {
			// The uri is normalized through ItemUriUtil before the form fields are built, so both
			// the fields and the count search use the same uri form.
			itemTextUri = new ItemUriUtil(itemTextUri).OriginalItemUri("WCF.HierarchyGetElementCount");
			List<IFormSearchField> formSearchFields = Searcher.GetFormControlsForSearchParamsWithData(itemTextUri, searchParams, false); // only for folders - always hit the database for the last level folder to get the right hits
			ObjectPosition objectPosition = null;
			int folderCount = 0;

			// Only the out count matters here; the FolderCount action makes the returned
			// FolderResult null.
			FolderResult results = HierarchySearchFolders(itemTextUri, formSearchFields, null, FolderSearchAction.FolderCount, null, out objectPosition, out folderCount);
			return folderCount;
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public int HierarchyGetDocumentCount(string itemTextUri, List<SearchParam> searchParams) {
			List<IFormSearchField> formSearchFields = Searcher.GetFormControlsForSearchParamsWithData(itemTextUri, searchParams, true);
			ObjectPosition objectPosition = null;
			int docCount = 0;

			// DocumentCount fills docCount through the out parameter; the null return value is
			// ignored.
			HierarchySearchDocuments(itemTextUri, formSearchFields, null, DocumentSearchAction.DocumentCount, null, out objectPosition, out docCount);
			return docCount;
		}

		/// <summary>
		/// Takes the Windows identity from the current WCF security context and throws
		/// InvalidOperationException when none is attached to the call.
		/// </summary>
		private System.Security.Principal.WindowsIdentity GetWindowsIdentity() {
			System.Security.Principal.WindowsIdentity wi = ServiceSecurityContext.Current.WindowsIdentity;
			if (wi != null) {
				return wi;
			}
			throw new InvalidOperationException("CurrentNorneniaUser gestartet von einer nicht-impersonierten Methode im impersonierten Host Mode nicht möglich");
		}

		/// <summary>
		/// Impersonates the caller's Windows identity only while CurrentNorneniaUser is read;
		/// disposing the impersonation context at the end of the using block reverts it before the
		/// user is returned.
		/// </summary>
		private NorneniaUser NorneniaUserForCurrentUser() {
			NorneniaUser ret;
			using (GetWindowsIdentity().Impersonate()) {
				ret = CurrentNorneniaUser;
			}
			return ret;
		}

		/// <summary>
		/// Returns the WebDAV name stored among the row's properties under
		/// Grid.WebDavNamePropertyName, or null when that key is absent. A present key with a null
		/// value yields an empty string, because Convert.ToString turns a null object into
		/// String.Empty.
		/// </summary>
		private string getWebDavNameFromCustomProperties(Nornenia.API.Result.DocumentRow theDoc) {
			ColumnValue val;
			if (theDoc.Properties.TryGetValue(Grid.WebDavNamePropertyName, out val)) {
				return Convert.ToString(val.Value);
			}
			return null;
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public IList<DavHierarchyItem> WebDavListHierarchyItemsByUri(string uri) {
			using (var stopWatch = new NorneniaStopWatch(stopWatchLog, "WCF.GetItems", uri)) {
				var norneniaUser = this.CurrentNorneniaUser;
				var currentUser = norneniaUser.Name;
				log.DebugFormat("{0}: WebDavListHierarchyItemsByUri({1})", currentUser, uri);

				if (!String.IsNullOrEmpty(uri)) {
					// test, if uri is valid
					ItemURI itemUri = CreateItemUri(uri, true, false, "WCF.GetItems");
					uri = itemUri.ShortUrl;
					SecurityManager.AuthorizeFolder(norneniaUser, FolderAcl.Read, itemUri);
				}
				return SearchEngineModule.GetServices().ListHierarchyItemsByUri(norneniaUser, uri);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public IList<WebDavDocument> WebDavGetDocuments(string uri) {
			return WebDavGetDocuments(uri, null, null);
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public IList<WebDavDocument> WebDavGetDocuments(string uri, string docProperty, string docPropertyValue) {
			using (var stopWatch = new NorneniaStopWatch(stopWatchLog, "WCF.WebDavGetDocuments", uri, docProperty, docPropertyValue)) {
				var norneniaUser = this.CurrentNorneniaUser;

				List<WebDavDocument> ret = new List<WebDavDocument>();
				uri = new ItemUriUtil(uri).OriginalItemUri("WCF.WebDavGetDocuments");
				ItemURI itemUri = CreateItemUri(uri, true, false, "WCF.WebDavGetDocuments");
				if (itemUri.HierarchyID == 0) {
					return ret;
				}

				HierarchyModule.HierarchyLevel hierarchyLevel = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID);
				if (!hierarchyLevel.HasDocumentLevel) {
					// Bei der Shared-Hierarchie kann nach allen oder nach einzelnen Dokumenten (per Ordner) gesucht werden
					if (HierarchyModule.HierarchyModule.GetServices().GetHierarchy(itemUri.HierarchyID).hierarchyType == HierarchyCommon.HierarchyType.shared) {
						// A level count of 0 means the uri addresses the hierarchy itself and no
						// folder within it.
						if (itemUri.GetLevelCount() == 0) {
							// alle Dokumente aus allen Ordnern der Hierarchie holen
							NorneniaUser currentNorneniaUser = this.CurrentNorneniaUser;
							HierarchyCommon.HierarchyInfo mainFolderInfo = HierarchyModule.HierarchyModule.GetServices().GetHierarchy(itemUri.HierarchyID);
							List<DavHierarchyItem> ritems = new List<DavHierarchyItem>();
							// ShareListHierarchyItems fills ritems in place; each item's uri is
							// then read back from the archive one by one.
							SearchEngineModule.GetServices().ShareListHierarchyItems(currentNorneniaUser, itemUri, mainFolderInfo, null, ritems, null, false, true);

							Nornenia.Archive.INorneniaArchive archive = NorneniaArchiveHelper.ConnectForUser(norneniaUser);
							foreach (var davItem in ritems) {
								// Each item is retrieved inside its own try block, so an item
								// whose uri carries no usable document id is logged and skipped
								// instead of ending the whole listing.
								try {
									// get document properties and create result object
									ItemURI itemUriNew = new ItemURI(davItem.Uri);
									var desc = archive.RetrieveDesc(itemUriNew.Eid);
									// The document name is read from the user value Name with an
									// empty-string default, and the WebDAV name comes from the
									// listed item, not from the archive descriptor.
									WebDavDocument wdd = new WebDavDocument {
										DocumentName = desc.GetUserValue<string>(DocumentFields.Name.ToString(), ""),
										Eid = desc.Eid.TextEid,
										ContentCount = desc.ContentCount,
										DeletedState = desc.DeletedState,
										DocCheckOutStatus = desc.CheckOutStatus,
										WebDavName = davItem.WebDavName
									};
									ret.Add(wdd);
								} catch (Exception ex) {
									// probably uri to last level folder, which has no document. Ignore this.
									log.ErrorFormat("{0}: WebDavGetDocuments({1}) - {2}", norneniaUser.Name, uri, ex.Message);
								}
							}
						}
					}

					return ret;
				}

				// aclId stays 0 when authorization returns no FolderInfo and is passed on as it
				// is.
				int aclId = 0;
				using (var financeLogger = new SecurityManager()) {
					FolderInfo folderInfo = financeLogger.AuthorizeFolder(norneniaUser, itemUri, FolderAcl.Read);
					if (folderInfo != null) {
						aclId = folderInfo.AclId;
					}
				}

				DocumentResult documents = null;
				List<IFormSearchField> searchFields = null;
				// The property name is matched against the webdavName of the fields in the
				// document level's repository. An unknown name throws ApplicationException, and a
				// known one becomes a single search field filtering on docPropertyValue.
				if (!String.IsNullOrEmpty(docProperty)) {
					// Property vorhanden, suche damit.
					HierarchyCommon.RepositoryField field = HierarchyModule.HierarchyModule.GetServices().GetRepository(hierarchyLevel.DocumentLevel.RepositoryID).repositoryFieldList.FirstOrDefault(f => f.webdavName == docProperty);
					if (field == null) {
						throw new ApplicationException(string.Format("Related property \"{0}\" is not available at the WebDav level \"{1}\"", docProperty, uri));
					}
					searchFields = new List<IFormSearchField>() { Searcher.GetFormControlForRepositoryField(hierarchyLevel.DocumentLevel, field, docPropertyValue, WebDavResultColumns.FilteredDavName) };
				}

				// Page -1 and ordering by the filtered WebDAV name column are passed with no sort
				// order; searchFields stays null when no property was given.
				documents = SearchEngineModule.GetServices().GetDocuments(norneniaUser, itemUri.ShortUrl, searchFields, SearchOptions.CreateSimpleSearchOptions(-1, WebDavResultColumns.FilteredDavName, null), aclId);

				// A null result, a null document list and an empty list all yield the same empty
				// list.
				if (documents == null || documents.Documents == null || documents.Documents.Count == 0) {
					return ret;
				}

				// Each found row is mapped to a WebDavDocument; WebDavName comes from the row's
				// custom properties and may be null or empty.
				foreach (var theDoc in documents.Documents) {
					ret.Add(new WebDavDocument {
						Eid = theDoc.Eid,
						DocumentName = theDoc.DocumentName,
						WebDavName = getWebDavNameFromCustomProperties(theDoc),
						ContentCount = theDoc.ContentCount,
						DocCheckOutStatus = theDoc.CheckOutStatus,
						DeletedState = theDoc.DeletedState
					});
				}
				return ret;
			}
		}

		/// <summary>
		/// Returns all directly shared elements in the shared hierarchie
		/// </summary>
		public List<DavHierarchyItem> WebDavGetSharedDocuments() {
			// Lists the directly shared items of the first hierarchy of shared type, starting at
			// that hierarchy's root uri.
			NorneniaUser currentNorneniaUser = this.CurrentNorneniaUser;

			HierarchyCommon.HierarchyInfo mainFolderInfo = HierarchyModule.HierarchyModule.GetServices().GetHierarchies(HierarchyCommon.HierarchyType.shared).FirstOrDefault();

			ItemURI itemUri = new ItemURI(mainFolderInfo.hierarchyID);
			List<DavHierarchyItem> ritems = new List<DavHierarchyItem>();
			// The list passed in is filled by the call and returned as it is.
			SearchEngineModule.GetServices().ShareListHierarchyItems(currentNorneniaUser, itemUri, mainFolderInfo, null, ritems, null, false, true);
			return ritems;
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public IList<DavHierarchyItem> WebDavListHierarchyItemsByPath(string path) {
			using (var stopWatch = new NorneniaStopWatch(stopWatchLog, "WebDavGetItemsByPath", path)) {
				var norneniaUser = this.CurrentNorneniaUser;
				var currentUser = norneniaUser.Name;
				log.DebugFormat("{0}: WebDavGetItemByPath({1})", currentUser, path);

				//for WS-changes: relative URLs are not supported anymore
				string uri = ResolveHierarchyPathWebDav(norneniaUser, path, false);
				return WebDavListHierarchyItemsByUri(uri);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string WebDavResolveHierarchyPath(string path) {
			using (var stopWatch = new NorneniaStopWatch(stopWatchLog, "WebDavGetUriByPath", path)) {
				try {
					var norneniaUser = this.CurrentNorneniaUser;
					var currentUser = norneniaUser.Name;
					log.DebugFormat("{0}: WebDavGetUriByPath({1})", currentUser, path);

					//for WS-changes: relative URLs are not supported anymore
					string uri = ResolveHierarchyPathWebDav(norneniaUser, path, false);
					//test if user has access; SecurityManager throws exception, when no access
					var itemUri = new ItemURI(uri);
					SecurityManager.AuthorizeFolder(norneniaUser, FolderAcl.Read, itemUri);
					return uri;
				} catch (ArgumentException) {
					return null;
				} catch (DirectoryNotFoundException) {
					return null;
				}
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string WebDavResolveUriToPath(string uri) {
			using (var stopWatch = new NorneniaStopWatch(stopWatchLog, "WCF.HierarchyGetPathByUri", uri)) {
				var norneniaUser = this.CurrentNorneniaUser;
				var currentUser = norneniaUser.Name;
				log.DebugFormat("{0}: WebDavGetPathByUri({1})", currentUser, uri);

				ItemURI itemUri = CreateItemUri(uri, true, false, "WCF.HierarchyGetPathByUri");

				//test if user has access; SecurityManager throws exception, when no access
				SecurityManager.AuthorizeFolder(norneniaUser, FolderAcl.Read, itemUri);
				string path = SearchEngineModule.GetServices().ResolveUriToPath(norneniaUser, itemUri, true);
				return path;
			}
		}

		/// <summary>
		/// Method to resolve a uri to a full path.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string WebDavResolveUriToFullPath(string uri) {
			(string path, bool isChild) ret = WebDavResolveUriToFullPathEx(uri);
			return ret.path;
		}

		/// <summary>
		/// Maps a uri to a full WebDAV path plus an isChild flag. A uri with an Eid is authorized
		/// as a document read, and any other uri as a folder read, before ResolveUriToPathEx runs.
		/// </summary>
		public (string path, bool isChild) WebDavResolveUriToFullPathEx(string uri) {
			using (var stopWatch = new NorneniaStopWatch(stopWatchLog, "WCF.WebDavResolveUriToFullPathEx", uri)) {
				var norneniaUser = this.CurrentNorneniaUser;
				var currentUser = norneniaUser.Name;
				log.DebugFormat("{0}: WebDavResolveUriToFullPathEx({1})", currentUser, uri);

				ItemURI itemUri = CreateItemUri(uri, true, false, "WCF.WebDavResolveUriToFullPathEx");

				//test if user has access; SecurityManager throws exception, when no access
				if (itemUri.HasEid) {
					SecurityManager.AuthorizeDocument(norneniaUser, DocumentAcl.Read, itemUri);
				} else {
					SecurityManager.AuthorizeFolder(norneniaUser, FolderAcl.Read, itemUri);
				}
				(string path, bool isChild) = SearchEngineModule.GetServices().ResolveUriToPathEx(norneniaUser, itemUri, true); // target path always from root level
				return (path, isChild);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string WebDavResolveFullPathToUri(string path) {
			using (var stopWatch = new NorneniaStopWatch(stopWatchLog, "WebDavGetUriByPath", path)) {
				try {
					var norneniaUser = this.CurrentNorneniaUser;
					var currentUser = norneniaUser.Name;
					log.DebugFormat("{0}: WebDavGetWebDavUriByPath({1})", currentUser, path);

					string uri = ResolveHierarchyPathWebDav(norneniaUser, path, true); // path from root level
					//test if user has access; SecurityManager throws exception, when no access
					if (!String.IsNullOrEmpty(uri)) {
						ItemURI itemUri = new ItemURI(uri);
						SecurityManager.AuthorizeFolder(norneniaUser, FolderAcl.Read, itemUri);
					}
					return uri;
				} catch (ArgumentException) {
					return null;
				} catch (DirectoryNotFoundException ex) {
					log.Debug("WebDavGetUriByPath: " + ex.ToString());
					return null;
				}
			}
		}

		/// <summary>
		/// gets the rights currently assigned to an access-control list.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<AssignedRights> RepositoryGetAssignedRights(int aclId) {
			NorneniaUser norneniaUser = this.CurrentNorneniaUser;
			var assignedRights = AccessControlModule.GetServices().GetAclInfo(aclId);

			SecurityManager.AppendHiddenDocumentRights(ref assignedRights);

			return assignedRights;
		}


	}
}

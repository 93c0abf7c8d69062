/*
 * Implements the item link operations of UnifyWcf, together with two helpers for settings: one
 * queues a fulltext index request when a setting changes, the other checks whether a user may
 * change a setting at a given scope. Creating, updating and deleting links each open one
 * connection and transaction and run access checks through a SecurityManager on that transaction.
 * They then write or delete the link rows, adjust the HasLinks status of the linked items for
 * classic links, and queue index requests for reserved links when IndexElasticSearch is on. Commit
 * is the last step, and any exception is rethrown through BuildFaultException before it is
 * reached. Link queries are handed to norneniaWcf or to the link data access class.
 */
using Nornenia.API;
using Nornenia.Archive.API;
using Nornenia.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Security;
using Nornenia.Unify;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using System.ServiceModel.Activation;
using workplace;
using workplace.AccessControlModule;
using wpcommon;
using inPoint.Common;
using inPoint.Fulltext;
using inPoint.Jobs;
using Newtonsoft.Json;

namespace Nornenia.Unify.WCF
{
	public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
	{
		#region Fulltext
		/// <summary>
		/// Queues one fulltext request for the item a setting belongs to, inside the caller's
		/// transaction, so the request is committed or dropped together with the setting change. A
		/// setting with no info, or whose info has TriggerFulltext off, queues nothing.
		/// </summary>
		private void UpdateFulltextIndex(Setting setting, NorneniaDBConnection DBCon, IDbTransaction trans, SettingInfoAttribute settingInfo = null)
		{
			if (setting == null)
			{
				return;
			}
			if (settingInfo == null)
			{
				// Callers that already looked up the info can pass it; otherwise it is found by
				// the setting's name.
				settingInfo = GetSettingInfo(setting.Name);
			}
			
			if (settingInfo == null || settingInfo.TriggerFulltext == false)
			{
				return;
			}
			Nornenia.API.ItemURI itemUri = null;
			IndexAction indexAction = IndexAction.ModifiedItem;
			IndexActionData indexActionData = null;
			// The level decides which item is queued. Site and element format levels build a URI
			// from the hierarchy with the site id as the level 0 item, and element level uses the
			// setting's stored item URI. Any other level throws.
			switch (setting.Level)
			{
				case SettingsLevel.Site:
					// Example: hierarchy 5 and site 12 give a URI for hierarchy 5 holding item
					// "12" at level 0, queued as a modified item.
					itemUri = new ItemURI(setting.HierarchyId);
					itemUri.AddItem(0, setting.SiteId.ToString());
					indexAction = IndexAction.ModifiedItem;
					break;
				case SettingsLevel.ElementFormat:
					itemUri = new ItemURI(setting.HierarchyId);
					ItemURI.HierarchyTree childHierarchyLevel = itemUri.Hierarchy.AddChild(0, setting.SiteId.ToString());
					// Element format changes are queued as a format action carrying the format id,
					// and the format is also touched within the same transaction.
					indexAction = IndexAction.IndexElementFormat;
					indexActionData = new IndexActionData { FormatId = setting.FormatId };
					elementFormatManager.TouchElementFormat(DBCon, trans, setting.FormatId);
					break;
				case SettingsLevel.Element:
					itemUri = new ItemUriUtil(setting.ItemUri).OriginalItemURI("setting.ItemUri");
					indexAction = IndexAction.ModifiedItem;
					break;
				default:
					throw new NotImplementedException($"Fulltext Trigger not implement for {setting.Level}");
			}
			// The request goes through the caller's connection and transaction and is tagged with
			// the setting's tenant.
			HierarchyModule.HierarchyModule.Instance.InsertFTRequest(itemUri, false, indexAction, indexActionData, DBCon, trans, setting.TenantId);
		}

		#endregion


		#region Settings Permissions
		/// <summary>
		/// Checks the scope fields stored on the setting itself, and throws rather than returning a
		/// result when the change is not allowed.
		/// </summary>
		private void AuthorizeSettingChange(NorneniaUser user, Setting setting, NorneniaDBConnection dbConn, IDbTransaction trans)
		{
			AuthorizeSettingChangeAt(user, setting.UserId, setting.HierarchyId, setting.SiteId, setting.TenantId, setting.FormatId, setting.ItemUri, dbConn, trans);
		}
		/// <summary>
		/// A user's own settings pass at once. Otherwise the first scope field that is set decides,
		/// in the order item URI, format, site, tenant, so a setting with both a format id and a
		/// site id is checked only as a format setting.
		/// </summary>
		private void AuthorizeSettingChangeAt(NorneniaUser user, int userId, int hierarchyId, int siteId, int tenantId, int formatId, string itemUri, NorneniaDBConnection dbConn, IDbTransaction trans)
		{
			if (user.Id.Value == userId)
			{
				return; //permission is on own settings: allow read/write
			}

			if (!String.IsNullOrEmpty(itemUri))
			{
				// A non-empty item URI on another user's setting always ends here, before format
				// or site are looked at.
				throw new NotImplementedException("Settings permissions for elements not implemented");
			}
			else if (formatId > 0)
			{
				HierarchyModule.Hierarchy hierarchy = HierarchyModule.HierarchyModule.Instance.GetHierarchyFull(hierarchyId);
				Nornenia.API.ItemURI itemURI = new Nornenia.API.ItemURI(hierarchyId);
				// Format settings are checked as Modify rights on the site: the site id is placed
				// at the level ID of the hierarchy's root folder level.
				itemURI.AddItem((hierarchy.RootHierarchyLevel.FolderLevel).LevelID, siteId.ToString());
				if (!norneniaWcf.IsItemOperationAllowed(null, FolderRights.Modify, itemURI.ShortItemUrl))
				{
					throw new inPointException(inPointStatus.ACESS_RIGHTS_ERROR, $"inPoint user '{user.Name}' does not have rights for settings on format '{formatId}' item '{itemURI}'");
				}
			}
			else if (siteId > 0)
			{
				// Site settings require the user to be owner of the site, checked within the
				// caller's transaction.
				if (!permissionManager.IsSiteOwner(user, hierarchyId, siteId, norneniaWcf.SiteItems, dbConn, trans))
				{
					throw new inPointException(inPointStatus.ACESS_RIGHTS_ERROR, $"inPoint user '{user.Name}' does not have rights for settings on site '{siteId}'");
				}
			}
			else if (tenantId > 0 && tenantId == user.TenantId)
			{
				// This branch is reached only for a tenant id equal to the user's own. Settings of
				// other tenants, and settings with no scope set at all, fall through to the final
				// refusal.
				if (!UserIsTenantAdmin())
				{
					throw new inPointException(inPointStatus.ACESS_RIGHTS_ERROR, $"inPoint user '{user.Name}' does not have rights for settings on tenant '{tenantId}'");
				}
			}
			else
			{
				throw new inPointException(inPointStatus.ACESS_RIGHTS_ERROR, $"inPoint user '{user.Name}' does not have rights for settings ");
			}
		}
		#endregion



		#region itemLink
		/// <summary>
		/// Delegates to norneniaWcf, passing the optional link type through as a filter.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<ItemLink> ItemLink_GetLinksFromSource(string itemUri, ItemLinkType? itemType = null)
		{
			return norneniaWcf.ItemLink_GetLinksFromSource(itemUri, null, null, itemType);
		}


		/// <summary>
		/// Maps the URI to its linked item, then asks FindForSourceLike for links in the caller's
		/// tenant. Failures become faults that name itemLink.SourceItemUri.
		/// </summary>
		public List<ItemLink> ItemLink_GetLinksFromSourceLike(string itemUri)
		{
			try
			{
				var currentUser = norneniaWcf.CurrentNorneniaUser;
				var itemURI = ParseItemUri(false, itemUri, null, "itemLink.SourceItemUri").GetLinkedItemUri();
				return new HierarchyModule.ItemLinks.ItemLinkDataAccess().FindForSourceLike(currentUser.TenantId, itemURI.ShortItemUrl); 
			}
			catch (Exception ex)
			{
				throw BuildFaultException(ex, $"ItemLink_GetLinksFromSourceLike({itemUri})", "itemLink.SourceItemUri");
			}
		}

		/// <summary>
		/// Delegates to norneniaWcf, passing the optional link type through as a filter.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<ItemLink> ItemLink_GetLinksToTarget(string itemUri, ItemLinkType? itemType = null)
		{
			return norneniaWcf.ItemLink_GetLinksToTarget(itemUri, null, null, itemType);
		}


		/// <summary>
		/// Inserts or updates a link in one transaction and returns the id from SetLink.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public int ItemLink_Set(ItemLink link)
		{
			try
			{
				var currentUser = norneniaWcf.CurrentNorneniaUser;
				bool isRoot = norneniaWcf.IsRoot(currentUser);


				// Both URIs are normalized with OriginalItemUri and written back to the link, so
				// the normalized form is the one stored and later compared with an existing link.
				link.SourceItemUri = new ItemUriUtil(link.SourceItemUri).OriginalItemUri("link");
				link.TargetItemUri = new ItemUriUtil(link.TargetItemUri).OriginalItemUri("link");


				ItemURI linkSourceItemUri = ParseItemUri(false, link.SourceItemUri, link.SourceEid, "link");
				ItemURI linkTargetItemUri = ParseItemUri(false, link.TargetItemUri, link.TargetEid, "link");

				using (NorneniaDBConnection DBcon = ConfigurationFileManager.NorneniaDbConnection)
				{
					using (IDbTransaction trans = DBcon.BeginTransaction())
					{
						using (SecurityManager securityManager = new SecurityManager(DBcon, trans))
						{
							var itemLinkDataAccess = new HierarchyModule.ItemLinks.ItemLinkDataAccess();

							// Non-root callers cannot choose tenant, creator or creation time.
							// Root callers keep the values the link carries, including the
							// TenantId used below to look up an existing link.
							if (!isRoot)
							{
								link.TenantId = currentUser.TenantId;
								link.CreatedBy = currentUser.Id.Value;
								link.Created = DateTime.UtcNow;
							}


							// Access on the new source and target is checked before any write.
							ApplyItemAccess(currentUser, linkSourceItemUri, linkTargetItemUri, securityManager, false);

							// Reserved links get an extra validation of the target against the
							// source.
							if (link.LinkType == ItemLinkType.RESERVED)
							{
								ValidateLinkTarget(currentUser, itemLinkDataAccess, linkTargetItemUri, linkSourceItemUri, DBcon, trans, "link");
							}

							ItemLink existingLink = null;
							// An id above zero means update. If no link with that id exists in the
							// tenant, the id is reset to 0 instead of failing.
							if (link.Id > 0)
							{
								existingLink = itemLinkDataAccess.GetById(link.TenantId, link.Id, DBcon, trans);
								if (existingLink != null)
								{
									// When the update gives the link a different source URI or
									// eid, the old source is also checked, with the same arguments
									// ItemLink_Delete uses for its source.
									if (!string.Equals(existingLink.SourceItemUri, link.SourceItemUri) || !string.Equals(existingLink.SourceEid, link.SourceEid))
									{
										var existingSourceItemUri = ParseItemUri(true, existingLink.SourceItemUri, existingLink.SourceEid, "link");
										ApplyItemAccess(currentUser, existingSourceItemUri, null, securityManager, true);
									}
								}
								else
								{
									link.Id = 0;
								}
							}

							// With indexing on, a replaced reserved link is queued for removal by
							// its id with an empty URI, and a reserved new link's own URI is
							// queued as modified. Both requests share the transaction with the
							// write.
							if (ConfigurationFileManager.IndexElasticSearch)
							{
								HierarchyModule.HierarchyModule hierarchyServices = HierarchyModule.HierarchyModule.Instance;
								if (existingLink != null && existingLink.LinkType == ItemLinkType.RESERVED)
								{
									var indexActionData = new IndexActionData { LinkId = existingLink.Id };
									hierarchyServices.InsertFTRequest(new Nornenia.API.ItemURI(), false, IndexAction.DeletedItemLink, indexActionData, DBcon, trans, existingLink.TenantId);
								}
								if (link.LinkType == ItemLinkType.RESERVED)
								{
									Nornenia.API.ItemURI linkItemUri = new Nornenia.API.ItemURI(link.LinkItemUri.ToString());
									hierarchyServices.InsertFTRequest(linkItemUri, false, IndexAction.ModifiedItem, null, DBcon, trans);
								}
							}
							var linkId = itemLinkDataAccess.SetLink(link, DBcon, trans);

							// Only classic links mark their two ends with HasLinks, and only
							// through SetItemStatusIfAllowed.
							if (link.LinkType == ItemLinkType.CLASSIC)
							{
								SetItemStatusIfAllowed(DBcon, trans, linkSourceItemUri, ItemStatuses.HasLinks, true);
								SetItemStatusIfAllowed(DBcon, trans, linkTargetItemUri, ItemStatuses.HasLinks, true);
							}
							// Commit runs only after every step has succeeded; an exception before
							// it skips the commit and becomes a fault naming the link parameter.
							trans.Commit();
							return linkId;
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw BuildFaultException(ex, $"ItemLink_Set({link.ToStringEx()})", "link");
			}
		}


		/// <summary>
		/// Deletes links from a source, either to one target or to every target when targetItemUri
		/// is null or empty, optionally limited to one type. Returns the count reported by the data
		/// access. Both URIs are mapped to their linked item first.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public int ItemLink_Delete(string sourceItemUri, string targetItemUri, ItemLinkType? linkType)
		{
			try
			{
				var currentUser = norneniaWcf.CurrentNorneniaUser;

				ItemURI linkSourceItemUri = ParseItemUri(false, sourceItemUri, null, "sourceItemUri").GetLinkedItemUri();
				ItemURI linkTargetItemUri = !string.IsNullOrEmpty(targetItemUri) ? new ItemURI(targetItemUri).GetLinkedItemUri() : null;

				using (NorneniaDBConnection dBcon = ConfigurationFileManager.NorneniaDbConnection)
				{
					using (IDbTransaction trans = dBcon.BeginTransaction())
					{
						using (SecurityManager securityManager = new SecurityManager(dBcon, trans))
						{
							var itemLinkDataAccess = new HierarchyModule.ItemLinks.ItemLinkDataAccess();

							ApplyItemAccess(currentUser, linkSourceItemUri, null, securityManager, true);

							int numDeletedLinks;
							// Reserved links are read before deletion because their ids are needed
							// afterwards to queue index removal. With type CLASSIC, none are read.
							List<ItemLink> reservedLinks = null;
							if (linkTargetItemUri == null)
							{
								if (linkType == null || linkType == ItemLinkType.RESERVED)
								{
									reservedLinks = itemLinkDataAccess.FindForSource(currentUser.TenantId, linkSourceItemUri.ShortItemUrl, linkSourceItemUri.TextEid, dBcon, trans, ItemLinkType.RESERVED);
								}
								// Example: with no target and a null type, every link from the
								// source within the user's tenant is removed, whatever its target
								// or type.
								numDeletedLinks = itemLinkDataAccess.DeleteForSource(currentUser.TenantId, linkSourceItemUri.ShortItemUrl, linkSourceItemUri.TextEid, linkType, dBcon, trans);
							}
							else
							{
								if (linkType == null || linkType == ItemLinkType.RESERVED)
								{
									reservedLinks = itemLinkDataAccess.Find(currentUser.TenantId, linkSourceItemUri.ShortItemUrl, linkSourceItemUri.TextEid, linkTargetItemUri.ShortItemUrl, linkTargetItemUri.TextEid, ItemLinkType.RESERVED, dBcon, trans);
								}
								numDeletedLinks = itemLinkDataAccess.Delete(currentUser.TenantId, linkSourceItemUri.ShortItemUrl, linkSourceItemUri.TextEid, linkTargetItemUri.ShortItemUrl, linkTargetItemUri.TextEid, linkType, dBcon, trans);
							}
							// A null list, as left when only classic links were targeted, queues
							// nothing.
							ReindexDeletedLinks(dBcon, trans, reservedLinks);

							// The HasLinks flag is cleared only when classic links may have been
							// deleted, either because the type is null or because it is CLASSIC,
							// and only on an item left with no classic link from or to it.
							if (linkType == null || linkType == ItemLinkType.CLASSIC)
							{
								// These queries run after the delete in the same transaction, so
								// they count only links that survived it.
								Func<ItemURI, bool> hasClassicLinks = uri =>
									itemLinkDataAccess.FindForSource(currentUser.TenantId, uri.ShortItemUrl, uri.TextEid, dBcon, trans, ItemLinkType.CLASSIC).Count > 0
									|| itemLinkDataAccess.FindForTarget(currentUser.TenantId, uri.ShortItemUrl, uri.TextEid, dBcon, trans, ItemLinkType.CLASSIC).Count > 0;
								if (!hasClassicLinks(linkSourceItemUri))
									SetItemStatusIfAllowed(dBcon, trans, linkSourceItemUri, ItemStatuses.HasLinks, false);
								if (linkTargetItemUri != null && !hasClassicLinks(linkTargetItemUri))
									SetItemStatusIfAllowed(dBcon, trans, linkTargetItemUri, ItemStatuses.HasLinks, false);
							}

							trans.Commit();
							return numDeletedLinks;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Faults from any step name sourceItemUri as the offending parameter.
				throw BuildFaultException(ex, $"ItemLink_Delete(source {sourceItemUri.ToStringEx()} target {targetItemUri.ToStringEx()} type {linkType})", "sourceItemUri");
			}
		}

		/// <summary>
		/// Queues index removal by link id for each reserved link in the list, using the given
		/// transaction and each link's own tenant. A null list, or indexing switched off, queues
		/// nothing, and non-reserved entries are skipped.
		/// </summary>
		private static void ReindexDeletedLinks(NorneniaDBConnection DBcon, IDbTransaction trans, List<ItemLink> links)
		{
			if (links != null)
			{
				if (ConfigurationFileManager.IndexElasticSearch)
				{
					HierarchyModule.HierarchyModule hierarchyServices = HierarchyModule.HierarchyModule.Instance;
					foreach (var link in links)
					{
						if (link.LinkType == ItemLinkType.RESERVED)
						{
							var indexActionData = new IndexActionData { LinkId = link.Id };
							hierarchyServices.InsertFTRequest(new Nornenia.API.ItemURI(), false, IndexAction.DeletedItemLink, indexActionData, DBcon, trans, link.TenantId);
						}
					}
				}
			}
		}


		/// <summary>
		/// Creates a link whose tenant, creator and UTC creation time come from the caller, and
		/// returns the new id. Name validation runs outside the try, so its fault reaches the
		/// client as thrown rather than through BuildFaultException.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public int ItemLink_Create(string sourceItemUri, string targetItemUri, ItemLinkType linkType, string description)
		{

			ValidateNewLinkNames(sourceItemUri, targetItemUri);

			try
			{
				var currentUser = norneniaWcf.CurrentNorneniaUser;
				Nornenia.API.ItemURI linkSourceItemUri = new ItemUriUtil(sourceItemUri).OriginalItemURI("sourceItemUri");
				Nornenia.API.ItemURI linkTargetItemUri = new ItemUriUtil(targetItemUri).OriginalItemURI("sourceItemUri");

				using (NorneniaDBConnection DBcon = ConfigurationFileManager.NorneniaDbConnection)
				{
					using (IDbTransaction transaction = DBcon.BeginTransaction())
					{
						using (SecurityManager securityManager = new SecurityManager(DBcon, transaction))
						{
							// The link stores the short URL and text eid of each normalized URI.
							var itemLink = new ItemLink()
							{
								TenantId = currentUser.TenantId,
								CreatedBy = currentUser.Id.Value,
								TargetItemUri = linkTargetItemUri.ShortItemUrl,
								TargetEid = linkTargetItemUri.TextEid,
								SourceItemUri = linkSourceItemUri.ShortItemUrl,
								SourceEid = linkSourceItemUri.TextEid,
								Created = DateTime.UtcNow,
								LinkType = linkType,
								Description = description
							};
							var itemLinkDataAccess = new HierarchyModule.ItemLinks.ItemLinkDataAccess();

							ApplyItemAccess(currentUser, linkSourceItemUri, linkTargetItemUri, securityManager, false);

							if (linkType == ItemLinkType.RESERVED)
							{
								ValidateLinkTarget(currentUser, itemLinkDataAccess, linkTargetItemUri, linkSourceItemUri, DBcon, transaction, "sourceItemUri");
							}

							// Unlike ItemLink_Set, the HasLinks flags are set before the link row
							// is written; both happen within the same transaction.
							if (linkType == ItemLinkType.CLASSIC)
							{
								SetItemStatusIfAllowed(DBcon, transaction, linkSourceItemUri, ItemStatuses.HasLinks, true);
								SetItemStatusIfAllowed(DBcon, transaction, linkTargetItemUri, ItemStatuses.HasLinks, true);
							}

							int createdLinkId = itemLinkDataAccess.SetLink(itemLink, DBcon, transaction);

							if (ConfigurationFileManager.IndexElasticSearch && linkType == ItemLinkType.RESERVED)
							{
								// The created id is copied into the link before its LinkItemUri is
								// read for the index request.
								itemLink.Id = createdLinkId;
								Nornenia.API.ItemURI linkItemUri = new Nornenia.API.ItemURI(itemLink.LinkItemUri.ToString());
								HierarchyModule.Services hierarchyServices = HierarchyModule.HierarchyModule.GetServices();
								hierarchyServices.InsertFTRequest(linkItemUri, false, IndexAction.ModifiedItem, null, DBcon, transaction);
							}
							transaction.Commit();

							return createdLinkId;
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw BuildFaultException(ex, $"ItemLink_Create({sourceItemUri}, {targetItemUri}, {linkType})", "sourceItemUri");
			}
		}
		/// <summary>
		/// Throws a fault when validating the target name against the source yields a recommended
		/// name; a null or empty recommendation means the name is accepted. A source with an eid is
		/// validated as a document, otherwise as an element with its format id, and the status code
		/// reports which case applied.
		/// </summary>
		private void ValidateNewLinkNames(string sourceItemUri, string targetItemUri)
		{
			NameUnique recommNameInfo;
			inPointStatus statusCode;
			if (new Nornenia.API.ItemURI(sourceItemUri).HasEid)
			{
				var document = GetDocument(sourceItemUri, false);
				recommNameInfo = ValidateDocumentNameForCreate(document.WebDavName, targetItemUri);
				statusCode = inPointStatus.DOCUMENT_NAME_DOES_NOT_MATCH_PATTERN;
			}
			else
			{
				var element = GetElement(sourceItemUri);
				recommNameInfo = ValidateElementNameForCreate(element.WebDavName, targetItemUri, element.FormatId);
				statusCode = inPointStatus.ELEMENT_NAME_DOES_NOT_MATCH_PATTERN;
			}
			if (string.IsNullOrEmpty(recommNameInfo?.RecommendedName))
			{
				return;
			}
			throw inPointFault.CreateFault(statusCode, "ItemLink name does not match recommended name pattern of '" + recommNameInfo.RecommendedName + "'. itemLink.name is set to " + targetItemUri, "itemLink.name");
		}
		#endregion

	}
}

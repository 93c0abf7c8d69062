/*
 * Builds TreeItem lists and single TreeItems for a hierarchy tree from folder rows fetched through
 * norneniaWcf. Each method turns item properties into TreeItems through ElementManager and
 * replaces the CheckedOut and OpenForEditing bits with statuses read from the database for the
 * current user. It fills NumberOfChildren from dataAccess child counts keyed by hierarchy ID and
 * first primary key. Item links from ItemLinkDataAccess add linked source items to child lists and
 * count Child links toward an item's children. All four methods carry Obsolete attributes with the
 * error flag set, so compiling a call to any of them fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web;
using HierarchyModule.ItemLinks;
using log4net;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.DB;
using Nornenia.Notification;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using Scriban;
using wpcommon;
using Scriban.Parsing;
using Line = System.String;

namespace Nornenia.Unify.WCF
{
	public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
	{
		// REM : Hierarchy Tree Methods

		#region Obsolets

		[Obsolete("Replaced with GetTreeItemChildsWithLinks(). Will be removed after 2020.4!", true)]
		public List<TreeItem> GetTreeItemChilds(string itemUri)
		{
			log.MyInfo(MethodBase.GetCurrentMethod());
			log.Debug(() => string.Format("Running with: itemUri='{0}'",
				itemUri));

			var hierarchyId = GetSettingsPair(itemUri);

			var result = new List<TreeItem>();
			var folderItems = norneniaWcf.GetFilteredFolderItems(itemUri, searchParams,
				SearchOptions.CreateSimpleSearchOptions(1, hierarchyId.Item1, hierarchyId.Item2));

			// A null result or null list is replaced by an empty list, so the link and child-count
			// steps below still run for the parent.
			if (folderItems == null || folderItems.FolderItems == null)
			{
				log.Debug("No folderItems are found");

				folderItems = new FolderResult()
				{
					FolderItems = new List<ItemRow>()
				};
			}

			var pUser = norneniaWcf.CurrentNorneniaUser;
			ItemURI itemUriPrsd;

			// A URI that fails to parse ends the method with an empty list, before any rows are
			// converted.
			try
			{
				itemUriPrsd = new ItemURI(itemUri);
			}
			catch (Exception e)
			{
				log.Exception(e, $"CRITICAL: Exception while formatting ItemURI '{itemUri.ToStringEx()}'");
				return result;
			}

			var itemUriIsShare = itemUriPrsd.IsShare;

			var ids = new List<int>();
			// Loaded lazily by the first row flagged CheckedOut or OpenForEditing and then reused
			// by every later row, so a listing with no such rows makes no status query.
			Dictionary<string, ItemStatuses> opendFormsStatuses = null;
			foreach (var folderItem in folderItems.FolderItems)
			{
				try
				{
					var item = ElementManager.CreateTreeItemFromNameValues(folderItem.Properties);
					item.ItemURI = folderItem.TextUri;
					if (item.ItemStatus.HasFlag(ItemStatuses.CheckedOut)
						|| item.ItemStatus.HasFlag(ItemStatuses.OpenForEditing))
					{
						if (opendFormsStatuses == null)
						{
							using (var conn = ConfigurationFileManager.NorneniaDbConnection)
							{
								opendFormsStatuses =
									GetItemStatusesByUrl(conn, null, itemUriPrsd, pUser.Id.Value);
							}
						}

						// The flags taken from the item's properties are cleared and replaced by
						// the per-user statuses. For example, an item with CheckedOut set loses
						// the bit and gets it back only if the dictionary entry for its URI holds
						// it.
						item.ItemStatus &= ~(ItemStatuses.CheckedOut | ItemStatuses.OpenForEditing);

						// Under a share parent, the lookup uses the item URI with the share part
						// removed.
						var itemUri2Compare =
							itemUriIsShare ? item.ItemURI.ItemUriRemoveShare() : item.ItemURI;
						if (opendFormsStatuses.TryGetValue(itemUri2Compare, out var statuses))
						{
							item.ItemStatus |= statuses;
						}
					}

					result.Add(item);
					ids.Add(item.ID);
				}
				catch (Exception e)
				{
					// A row that fails to convert is logged and left out of both result and ids.
					log.Exception(e, $"CRITICAL: Exception while checking TreeItem option for '{itemUri.ToStringEx()}'");
				}
			}

			var itemLinkDataAccess = new ItemLinkDataAccess();

			var targetHierIds = new Dictionary<int, List<int>>();

			using (var conn = ConfigurationFileManager.NorneniaDbConnection)
			{
				// Counts for the direct children are keyed as HierarchyID_FirstPrimaryKey, for
				// example "5_42" for primary key 42 in hierarchy 5, matching the lookup further
				// down.
				var myChildCount = dataAccess.GetElementChildCount(conn, null, ids.ToArray(), folderItems.HierarchyId);

				// Items linked to this parent, other than User links, are added as extra children
				// marked with the Link flag.
				foreach (var itemLink in itemLinkDataAccess.FindForTarget(
					pUser.TenantId, itemUriPrsd.ShortItemUrl, itemUriPrsd.TextEid, conn)
					.Where(e => e.LinkType != ItemLinkType.User))
				{
					try
					{
						var sourceItem = norneniaWcf.GetItem(itemLink.Source.ShortItemUrl);
						var treeItem = ElementManager.CreateTreeItemFromNameValues(sourceItem.Item.Properties);
						// A deleted link source is skipped before it is added or grouped.
						if (treeItem.Deleted) continue;
						treeItem.ItemURI = sourceItem.Item.TextUri;
						treeItem.ItemStatus |= ItemStatuses.Link;
						// Status is recomputed from ItemStatus so that it reflects the Link bit
						// just set.
						treeItem.Status = treeItem.ItemStatus.GetOldStatusFormNewStatus();
						result.Add(treeItem);
						// targetHierIds groups linked item IDs by their own hierarchy, with no
						// duplicate IDs, so that their child counts can be queried per hierarchy.
						if (!targetHierIds.ContainsKey(sourceItem.HierarchyId))
						{
							targetHierIds.Add(sourceItem.HierarchyId, new List<int> { treeItem.ID });
						}
						else if (!targetHierIds[sourceItem.HierarchyId].Contains(treeItem.ID))
						{
							targetHierIds[sourceItem.HierarchyId].Add(treeItem.ID);
						}
					}
					catch (Exception e)
					{
						log.Exception(e, $"CRITICAL: Exception while checking TreeItem option for '{itemLink.Source.ShortItemUrl.ToStringEx()}'");
					}

					// Counts for linked items are merged into myChildCount; a key that is already
					// present keeps its first value.
					foreach (var hierId in targetHierIds.Keys)
					{
						foreach (var cc in dataAccess.GetElementChildCount(conn, null,
							targetHierIds[hierId].ToArray(), hierId))
						{
							if (!myChildCount.ContainsKey(cc.Key))
							{
								myChildCount.Add(cc.Key, cc.Value);
							}
						}
					}
				}

				// An empty result returns here and skips the ending log lines.
				if (result.Count == 0) return result;

				// Items with no entry in myChildCount keep whatever NumberOfChildren the factory
				// gave them.
				foreach (var item in result)
				{
					var tempItemUri = new ItemURI(item.ItemURI);
					if (myChildCount.TryGetValue($"{tempItemUri.HierarchyID}_{tempItemUri.FirstPrimaryKeyAsString}",
						out var cc))
					{
						item.NumberOfChildren = cc;
					}
				}

				// Each Child link whose target matches an item's OpensWithItemUri adds one to that
				// item's count.
				foreach (var itemLink in itemLinkDataAccess.FindForTargetChild(
						pUser.TenantId, itemUriPrsd.ShortItemUrl,
						itemUriPrsd.TextEid, conn, null, null)
					.Where(itemLink => itemLink.LinkType == ItemLinkType.Child))
				{
					var temp = result.FirstOrDefault(e => e.OpensWithItemUri == itemLink.TargetItemUri);
					if (temp != null)
					{
						// While the count is still zero, the link's source is fetched first; if it
						// is deleted or the fetch throws, the link is not counted.
						if (temp.NumberOfChildren == 0)
						{
							try
							{
								var chokDeleted = ElementManager.CreateTreeItemFromNameValues(
									norneniaWcf.GetItem(itemLink.SourceItemUri).Item.Properties);
								if (chokDeleted.Deleted) { continue; }
							}
							catch { continue; }
						}
						temp.NumberOfChildren += 1;
					}
				}
			}

			log.MyInfo(MethodBase.GetCurrentMethod(), "Ending");
			log.Debug(() => "Ending with " + result.Count + " entries.");
			return result;
		}

		[Obsolete("Replaced with GetFolderItemsWithLinks(). Will be removed after 2020.4!", true)]
		public List<TreeItem> GetFolderItems(string itemUri)
		{
			var result = new List<TreeItem>();

			var hierarchyId = GetSettingsPair(itemUri);

			var folderItems = norneniaWcf.GetFilteredFolderItems(itemUri, searchParams,
				SearchOptions.CreateSimpleSearchOptions(1, hierarchyId.Item1, hierarchyId.Item2));
			// An absent or empty folder listing returns an empty list.
			if (folderItems == null || folderItems.FolderItems == null || folderItems.FolderItems.Count < 1)
			{
				log.Info(() => $"No folderItems are found for '{itemUri}'");
				return result;
			}

			ItemURI itemUriPrsd;

			try
			{
				itemUriPrsd = new ItemURI(itemUri);
			}
			catch (Exception e)
			{
				log.Exception(e, $"CRITICAL: Exception while formatting ItemURI '{itemUri.ToStringEx()}'");
				return result;
			}

			var itemUriIsShare = itemUriPrsd.IsShare;

			var ids = new List<int>();
			// Mailbox hierarchies take a separate path with their own tree item factories and
			// child counts. That path returns without the status and link handling below.
			if (Extensions.GetSiteTypeById(norneniaWcf, itemUriPrsd.HierarchyID) == HierarchySiteType.MailBox)
			{
				// A hierarchy with zero levels marks the first mailbox level, which changes both
				// the factory used and the key used for child counts.
				var mailbox1 = itemUriPrsd.Hierarchy.LevelCount == 0;
				foreach (var folderItem in folderItems.FolderItems)
				{
					try
					{
						// Parsing the row URI makes a malformed one throw, so that row is logged
						// and skipped.
						new ItemURI(folderItem.TextUri);
						TreeItem item;
						if (mailbox1)
						{
							item = ElementManager.CreateMailBoxFirstLevelTreeItemFromNameValues(folderItem.Properties);
						}
						else
						{
							item = ElementManager.CreateMailBoxTreeItemFromNameValues(folderItem.Properties);
						}
						item.ItemURI = folderItem.TextUri;
						result.Add(item);
						ids.Add(item.ID);
					}
					catch (Exception e)
					{
						log.Exception(e, $"CRITICAL: Exception while checking TreeItem option for '{itemUri.ToStringEx()}'");
					}
				}

				if (result.Count == 0)
				{
					return result;
				}
				var childCount = new Dictionary<int,int>();
				using (var conn = configuration.DbConnection)
				{
					childCount = dataAccess.GetMailBoxChildCount(SiteItems.First(x => x.SiteId == 8), conn, ids.ToArray(), mailbox1);
				}
				// First-level counts are looked up by SiteId, deeper ones by item ID.
				if (mailbox1)
				{
					foreach (var item in result)
					{
						if (childCount.TryGetValue(item.SiteId, out var cc))
						{
							item.NumberOfChildren = cc;
						}
					}
				}
				else
				{
					foreach (var item in result)
					{
						if (childCount.TryGetValue(item.ID, out var cc))
						{
							item.NumberOfChildren = cc;
						}
					}
				}
				return result;
			}
			var linkDataAccess = new HierarchyModule.ItemLinks.ItemLinkDataAccess();
			using (var conn = configuration.DbConnection)
			{
				var pUser = norneniaWcf.CurrentNorneniaUser;
				// The same lazy, shared status dictionary as in GetTreeItemChilds, here read on
				// the already open connection.
				Dictionary<string, ItemStatuses> opendFormsStatuses = null;
				foreach (var folderItem in folderItems.FolderItems)
				{
					try
					{
						var item = ElementManager.CreateTreeItemFromNameValues(folderItem.Properties);
						item.ItemURI = folderItem.TextUri;
						if (item.ItemStatus.HasFlag(ItemStatuses.CheckedOut)
							|| item.ItemStatus.HasFlag(ItemStatuses.OpenForEditing))
						{
							if (opendFormsStatuses == null)
							{
								opendFormsStatuses =
									GetItemStatusesByUrl(conn, null, itemUriPrsd, pUser.Id.Value);
							}

							item.ItemStatus &= ~(ItemStatuses.CheckedOut | ItemStatuses.OpenForEditing);

							var itemUri2Compare =
								itemUriIsShare ? item.ItemURI.ItemUriRemoveShare() : item.ItemURI;
							if (opendFormsStatuses.TryGetValue(itemUri2Compare, out var statuses))
							{
								item.ItemStatus |= statuses;
							}
						}

						result.Add(item);
						ids.Add(item.ID);
					}
					catch (Exception e)
					{
						log.Exception(e, $"CRITICAL: Exception while checking TreeItem option for '{itemUri.ToStringEx()}'");
					}
				}

				var myChildCount = dataAccess.GetElementChildCount(conn, null, ids.ToArray(), folderItems.HierarchyId);

				// One prepared command checks, for each item, whether any Child link targets it;
				// its @DestinationUri parameter is reset before each execution.
				using (var cmd = linkDataAccess.GetExistsLinkForTargetCmd(pUser.TenantId, null, ItemLinkType.Child, conn))
				{
					foreach (var treeItem in result)
					{
						var itemUriObj = new ItemURI(treeItem.ItemURI);
						// An item with a stored child count takes that count and skips the link
						// check.
						if (myChildCount.TryGetValue($"{itemUriObj.HierarchyID}_{itemUriObj.FirstPrimaryKeyAsString}", out var cc1))
						{
							treeItem.NumberOfChildren = cc1;
							continue;
						}
						cmd.SetParamValue("@DestinationUri", treeItem.ItemURI);
						// A non-null scalar means at least one Child link exists, so
						// NumberOfChildren is set to 1 as a has-children marker rather than a true
						// count.
						if (cmd.ExecuteScalar() != null)
						{
							treeItem.NumberOfChildren = 1;
						}
					}
				}
			}

			return result;
		}

		[Obsolete("Replaced with GetFolderItemWithLinks(). Will be removed after 2020.4!", true)]
		public TreeItem GetFolderItem(string itemUri)
		{
			// Stays null when the item has no properties or its URI fails to parse.
			TreeItem item = null;

			var folderItem = norneniaWcf.GetItem(itemUri);
			if (folderItem == null || folderItem.Item == null ||
				folderItem.Item.Properties == null || folderItem.Item.Properties.Count < 1)
			{
				log.Info(() => $"No GetItem are found for '{itemUri}'");
				return item;
			}

			ItemURI itemUriPrsd;

			try
			{
				itemUriPrsd = new ItemURI(itemUri);
			}
			catch (Exception e)
			{
				log.Exception(e, $"CRITICAL: Exception while formatting ItemURI '{itemUri.ToStringEx()}'");
				return item;
			}

			try
			{
				// item is assigned before the database work, so a later exception still returns
				// the partly filled item.
				item = ElementManager.CreateTreeItemFromNameValues(folderItem.Item.Properties);
				item.ItemURI = folderItem.Item.TextUri;
				using (var conn = configuration.DbConnection)
				{
					item.NumberOfChildren = dataAccess.GetElementChildCount(conn, null,
						item.ID, folderItem.HierarchyId);

					if (item.ItemStatus.HasFlag(ItemStatuses.CheckedOut)
						|| item.ItemStatus.HasFlag(ItemStatuses.OpenForEditing))
					{
						item.ItemStatus &= ~(ItemStatuses.CheckedOut
							| ItemStatuses.OpenForEditing);

						// GetItemStatus supplies this user's statuses for the single item, in
						// place of the two cleared flags.
						item.ItemStatus |= GetItemStatus(conn,
							null, itemUriPrsd, norneniaWcf.CurrentNorneniaUser.Id.Value);
					}
				}

			}
			catch (Exception e)
			{
				log.Exception(e, $"CRITICAL: Exception while converting '{itemUri.ToStringEx()}'");
			}

			return item;
		}

		[Obsolete("Replaced with GetTreeItemWithLinks(). Will be removed after 2020.4!", true)]
		public TreeItem GetTreeItem(string itemUri)
		{
			TreeItem item = null;

			var folderItem = norneniaWcf.GetItem(itemUri);
			if (folderItem == null || folderItem.Item == null ||
				folderItem.Item.Properties == null || folderItem.Item.Properties.Count < 1)
			{
				log.Info(() => $"No GetItem are found for '{itemUri}'");
				return item;
			}

			try
			{
				item = ElementManager.CreateTreeItemFromNameValues(folderItem.Item.Properties);
				item.ItemURI = folderItem.Item.TextUri;
				using (var conn = ConfigurationFileManager.NorneniaDbConnection)
				{
					item.NumberOfChildren = dataAccess.GetElementChildCount(conn, null,
						item.ID, folderItem.HierarchyId);
					// Statuses and links are looked up by the URI the service returned, not by the
					// requested one.
					var itemUriPrsd = new ItemURI(folderItem.Item.TextUri);
					var pu = norneniaWcf.CurrentNorneniaUser;

					// With no stored children, a Child link targeting the item raises the count to
					// 1.
					if (item.NumberOfChildren == 0)
					{
						var itemLinks = new ItemLinkDataAccess();

						if (itemLinks.FindForTarget(pu.TenantId, itemUriPrsd.ShortItemUrl, itemUriPrsd.TextEid, conn)
						        .FirstOrDefault(e => e.LinkType == ItemLinkType.Child) != null)
						{
							item.NumberOfChildren += 1;
						}
					}

					if (item.ItemStatus.HasFlag(ItemStatuses.CheckedOut)
						|| item.ItemStatus.HasFlag(ItemStatuses.OpenForEditing))
					{
						item.ItemStatus &= ~(ItemStatuses.CheckedOut
							| ItemStatuses.OpenForEditing);
						item.ItemStatus |= GetItemStatus(conn,
							null, itemUriPrsd, pu.Id.Value);
					}

					// When the requested URI differs from the returned one and its hierarchy level
					// is a link level, the item is marked with the Link flag.
					if (!string.Equals(itemUri, folderItem.Item.TextUri))
					{
						var itemUriTemp = new ItemURI(itemUri);
						if (itemUriTemp.Hierarchy.Level.IsLink)
						{
							item.ItemStatus |= ItemStatuses.Link;
						}
					}
				}
			}
			catch (Exception e)
			{
				// Conversion or lookup failures are logged, and the item is returned as it stands:
				// null or partly filled.
				log.Exception(e,
					$"CRITICAL: Exception while converting '{itemUri.ToStringEx()}'");
			}

			return item;
		}

		#endregion Obsolets
	}
}

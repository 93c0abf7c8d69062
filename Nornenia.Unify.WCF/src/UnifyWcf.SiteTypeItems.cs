/*
 * Builds the top-level folder or hierarchy lists shown for a site type, and reads a user's default
 * search folder and subfolder setting. The three site-type methods share one shape. For Archive
 * they first add each root site item (ID 0) that passes a ViewItem check. They then gather the
 * children of active site items, logging and skipping any item that fails, and finally sort
 * everything by WebDavName. Two of them carry the Obsolete error flag, so any call to them fails
 * to compile.
 */
using inPoint.Common;
using Newtonsoft.Json;
using log4net;
using Nornenia.Common;
using Nornenia.Security;
using Nornenia.Unify.Common;
using Scriban;
using Scriban.Runtime;
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Linq;
using System.Data.SqlClient;
using Nornenia.API;
using System.Web.Security;

namespace Nornenia.Unify.WCF
{
	public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
	{
		#region Helpers
		/// <summary>
		/// Every call throws NotImplementedException, so callers never receive a list.
		/// </summary>
		[Obsolete("There will be no other method for this")]
		public List<ElementFormat> GetElementFormatsForCurrentUser()
		{
			throw new NotImplementedException();
		}

		[Obsolete("Replaced with GetFolderItemsBySiteTypeWithLinks(). Will be removed after 2020.4!", true)]
		public List<TreeItem> GetFolderItemsBySiteType(HierarchySiteType siteType)
		{
			log.MyInfo(nameof(GetFolderItemsBySiteType), string.Empty);
			log.Debug(() => $"siteType: {siteType}");

			var folders = new List<TreeItem>();
			// ArchiveFavorites and Shared take the same branch as Archive, but they skip the
			// root-item step and use the stricter filter below.
			if (siteType == HierarchySiteType.Archive ||
				siteType == HierarchySiteType.ArchiveFavorites ||
				siteType == HierarchySiteType.Shared)
			{
				if (siteType == HierarchySiteType.Archive)
				{
					// Root entries are the site items with ID 0. Each one is added only if
					// IsItemOperationAllowed grants ViewItem on its URI, with null passed as the
					// first argument.
					foreach (SiteItem item in SiteItems.Where(_ => _.ID == 0))
					{
						if (norneniaWcf.IsItemOperationAllowed(null, FolderRights.ViewItem, item.ItemUri))
						{
							TreeItem treeItem = new TreeItem
							{
								WebDavName = item.WebDavName,
								ID = item.HierarchyId,
								ElementType = ElementType.BaseKind,
								ItemURI = item.ItemUri
							};
							folders.Add(treeItem);
						}
					}
				}

				// Archive expands every active item. The other two types expand only active items
				// whose folder resolves to ExtendedDocumentType.Base. Where is deferred, so that
				// type lookup runs during the foreach, outside the try below.
				var siteItems = (siteType == HierarchySiteType.Archive) ? SiteItems.Where(_ => _.IsActive) : SiteItems.Where(_ => _.IsActive && GetExtendedDocumentTypeForFolder(_.ItemUri) == ExtendedDocumentType.Base);
				foreach (var siteItem in siteItems)
				{
					// A failure while reading one site item's subfolders is logged and that item
					// is skipped, so the other items still contribute.
					try
					{
						folders.AddRange(GetFolderItemsWithLinks(siteItem.ItemUri));
					}
					catch (Exception ex)
					{
						log.Exception(ex, $"Failed to get siteItem subfolders: {siteItem.ToStringEx()}");
					}
				}
			}
			else if (siteType == HierarchySiteType.SearchFavorites)
			{
				// SearchFavorites and RecycleBin replace the list outright rather than adding to
				// it.
				folders = GetSharedTreeItems();
			}
			else if (siteType == HierarchySiteType.RecycleBin)
			{
				folders = GetRecycleBinItems();
			}
			else
			{
				log.Error(() => "Unknown siteType");
			}

			// Roots and children are sorted together by name. For example, a root "B" and a child
			// "A" come out as "A", "B".
			folders = folders.OrderBy(_ => _.WebDavName).ToList();

			log.MyInfo(nameof(GetFolderItemsBySiteType), string.Empty);
			log.Debug(() => $"folders: {((folders == null) ? "NULL" : folders.Count.ToString())}");

			return folders;
		}

		/// <summary>
		/// Mirrors the method above but builds HierarchyElement. It handles only the Archive group,
		/// so SearchFavorites and RecycleBin log an error and return an empty list.
		/// </summary>
		[Obsolete("Replaced with GetHierarchyElementsBySiteTypeWithLinks(). Will be removed after 2020.4!", true)]
		public List<HierarchyElement> GetHierarchyElementsBySiteType(HierarchySiteType siteType)
		{
			log.MyInfo(nameof(GetHierarchyElementsBySiteType), string.Empty);
			log.Debug(() => $"siteType: {siteType}");

			var folders = new List<HierarchyElement>();
			if (siteType == HierarchySiteType.Archive ||
				siteType == HierarchySiteType.ArchiveFavorites ||
				siteType == HierarchySiteType.Shared)
			{
				if (siteType == HierarchySiteType.Archive)
				{
					foreach (SiteItem item in SiteItems.Where(_ => _.ID == 0))
					{
						if (norneniaWcf.IsItemOperationAllowed(null, FolderRights.ViewItem, item.ItemUri))
						{
							// Root entries are tagged ArchiveRoot, which sets them apart from the
							// child elements added below.
							HierarchyElement treeItem = new HierarchyElement
							{
								WebDavName = item.WebDavName,
								Id = item.HierarchyId,
								ElementType = ElementType.BaseKind,
								ItemURI = item.ItemUri,
								SiteType = HierarchySiteType.ArchiveRoot
							};
							folders.Add(treeItem);
						}
					}
				}

				var siteItems = (siteType == HierarchySiteType.Archive) ? SiteItems.Where(_ => _.IsActive) : SiteItems.Where(_ => _.IsActive && GetExtendedDocumentTypeForFolder(_.ItemUri) == ExtendedDocumentType.Base);
				foreach (var siteItem in siteItems)
				{
					try
					{
						folders.AddRange(GetHierarchyElementChilds(siteItem.ItemUri));
					}
					catch (Exception ex)
					{
						log.Exception(ex, $"Failed to get site item elements: {siteItem.ToStringEx()}");
					}
				}
			}
			else
			{
				log.Error(() => "Unknown siteType");
			}

			folders = folders.OrderBy(_ => _.WebDavName).ToList();

			log.MyInfo(nameof(GetHierarchyElementsBySiteType), string.Empty);
			log.Debug(() => $"folders: {((folders == null) ? "NULL" : folders.Count.ToString())}");

			return folders;
		}
		
		/// <summary>
		/// The callable variant. It differs from the method above only in using
		/// GetHierarchyElementChildsWithLinks for each site item's children.
		/// </summary>
		public List<HierarchyElement> GetHierarchyElementsBySiteTypeWithLinks(Nornenia.Unify.Common.HierarchySiteType siteType)
		{
			log.MyInfo(nameof(GetHierarchyElementsBySiteTypeWithLinks), string.Empty);
			log.Debug(() => $"siteType: {siteType}");

			var folders = new List<HierarchyElement>();
			if (siteType == HierarchySiteType.Archive ||
				siteType == HierarchySiteType.ArchiveFavorites ||
				siteType == HierarchySiteType.Shared)
			{
				if (siteType == HierarchySiteType.Archive)
				{
					foreach (SiteItem item in SiteItems.Where(_ => _.ID == 0))
					{
						if (norneniaWcf.IsItemOperationAllowed(null, FolderRights.ViewItem, item.ItemUri))
						{
							HierarchyElement treeItem = new HierarchyElement
							{
								WebDavName = item.WebDavName,
								Id = item.HierarchyId,
								ElementType = ElementType.BaseKind,
								ItemURI = item.ItemUri,
								SiteType = HierarchySiteType.ArchiveRoot
							};
							folders.Add(treeItem);
						}
					}
				}

				var siteItems = (siteType == HierarchySiteType.Archive) ? SiteItems.Where(_ => _.IsActive) : SiteItems.Where(_ => _.IsActive && GetExtendedDocumentTypeForFolder(_.ItemUri) == ExtendedDocumentType.Base);
				foreach (var siteItem in siteItems)
				{
					try
					{
						folders.AddRange(GetHierarchyElementChildsWithLinks(siteItem.ItemUri));
					}
					catch (Exception ex)
					{
						log.Exception(ex, $"Failed to get site item elements: {siteItem.ToStringEx()}");
					}
				}
			}
			else
			{
				// Any site type outside the Archive group yields an empty list after this log
				// entry.
				log.Error(() => "Unknown siteType");
			}

			folders = folders.OrderBy(_ => _.WebDavName).ToList();

			log.MyInfo(nameof(GetHierarchyElementsBySiteTypeWithLinks), string.Empty);
			log.Debug(() => $"folders: {((folders == null) ? "NULL" : folders.Count.ToString())}");

			return folders;
		}

		/// <summary>
		/// Returns (default search folder, search type string). Both are null when userName is
		/// empty, when no root site item with ID 0 exists, or when the settings are absent.
		/// </summary>
		private Tuple<string, string> GetSettingsPair(string userName)
		{
			string defaultSearchFolder = null;
			string defaultSearchType = null;
			string searchType = null;
			string searchInSubFoldersStr = null;

			if (!string.IsNullOrEmpty(userName))
			{
				if (SiteItems.Any(_ => _.ID == 0))
				{
					// Both settings are fetched in one lookup by user name, with UserType.Any and
					// zero group mask and user id.
					var parameters = Setting_GetValues(new string[]
					{
						SettingsName.WCF_SearchDefaultFolder.ToString(),
						SettingsName.WCF_SearchInSubFolders.ToString()
					}, userGroup: (int)UserType.Any, groupMask: 0, userId: 0, userName: userName);

					if (parameters != null)
					{
						if (parameters.Count > 0)
						{
							// The found flags are not used. When a key is absent, TryGetValue
							// leaves the out string at its default, which the emptiness checks
							// below then treat as unset.
							bool folderFound = parameters.TryGetValue(SettingsName.WCF_SearchDefaultFolder.ToString(), out searchType);
							bool subFoldersFound = parameters.TryGetValue(SettingsName.WCF_SearchInSubFolders.ToString(), out searchInSubFoldersStr);
						}
					}

					if (!string.IsNullOrEmpty(searchType))
					{
						defaultSearchFolder = searchType;
					}
					if (!string.IsNullOrEmpty(searchInSubFoldersStr))
					{
						// Only a text that parses as a bool sets the type. "true" gives
						// FolderIsIncluded, "false" gives FolderIsEqual, and "yes" fails to parse
						// and leaves the type null.
						if (bool.TryParse(searchInSubFoldersStr, out bool searchInSubFolders))
						{
							defaultSearchType = searchInSubFolders ? SearchType.FolderIsIncluded.ToStringEx() :
								SearchType.FolderIsEqual.ToStringEx();
						}
					}
				}
			}

			return new Tuple<string, string>(defaultSearchFolder, defaultSearchType);
		}
		#endregion
	}
}

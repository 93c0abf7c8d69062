/*
 * Gathers, for the calling user, one flat list of personal resources: favorites, subscriptions,
 * open workflow tasks, document locks, reminders, own shares and recents. Each section runs only
 * when its item and type are both in the request arrays. Each section has its own nested stopwatch
 * inside one outer stopwatch. The link-based sections share one database connection and pass it to
 * BuildUserResource, whose null result drops an entry. Any failure is wrapped into a fault
 * exception; otherwise the merged list is sorted by date, newest first, before it is returned.
 */
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using System;
using System.Collections.Generic;
using System.Linq;
using workplace.server.docdeskmodule;

namespace Nornenia.Unify.WCF
{
	public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
	{
		/// <summary>
		/// Collect all necessary information for current user
		/// </summary>
		public List<MyUserResource> GetMyUserResources(MyUserResourceItem[] resourceItems, MyUserResourceType[] resourceTypes, bool includeImages, bool includeSearchCounts)
		{
			// Shared label for the log lines, every stopwatch and the fault message.
			const string ctx = "UnifyWcf.GetMyUserResources";
			log.MyInfo("DOING", ctx);
			// The message is passed as a lambda, so the joined arrays are only built when the
			// lambda is invoked.
			log.Debug(() => $"resourceItems: {resourceItems.Join()}, resourceTypes: {resourceTypes.Join()}, includeImages: {includeImages}, includeSearchCounts: {includeSearchCounts}");

			// Sections append independently and nothing removes duplicates. If Favorites is
			// requested with both MyElements and MyAll, one starred element is added twice, once
			// per type.
			var res = new List<MyUserResource>();
			// Read once and reused by every section; the sections that use user.Id.Value need the
			// id to be set.
			NorneniaUser user = norneniaWcf.CurrentNorneniaUser;

			try
			{
				// The outer stopwatch times the whole gathering. The connection stays open for all
				// sections and is disposed when the block ends.
				using (new NorneniaStopWatch(stopWatchLog, ctx))
				using (var dbUser = configuration.DbConnection)
				{

					#region Favorites
					//Favorites: Elements
					if (resourceItems.Contains(MyUserResourceItem.Favorites) && resourceTypes.Contains(MyUserResourceType.MyElements))
					{
						// The nested stopwatch is tagged with the item and type, so each section's
						// time is logged apart from the total.
						using (new NorneniaStopWatch(stopWatchLog, ctx, MyUserResourceItem.Favorites, MyUserResourceType.MyElements))
						{
							// Starred element links, ordered by name. After the final date sort,
							// this order only survives among entries with equal dates.
							foreach (var starred in DocDeskModule.Instance.GetElementLinks(user.Id, LinkItemType.Element, ShareDirection.All, LinkType.Star, dbUser).OrderBy(koLink => koLink.Name))
							{
								// The key is the "Element" prefix plus the link ID; a link with ID
								// 42 gives "Element42".
								var r = BuildUserResource($"Element{starred.ID}", starred.ID, starred.CreatedOn, starred.Url, starred.Name, MyUserResourceItem.Favorites, MyUserResourceType.MyElements, includeImages, includeSearchCounts, dbUser);
								// BuildUserResource may return null, and such links are skipped.
								if (r != null) res.Add(r);
							}
						}
					}

					//Favorites: Documents
					if (resourceItems.Contains(MyUserResourceItem.Favorites) && resourceTypes.Contains(MyUserResourceType.MyDocuments))
					{
						using (new NorneniaStopWatch(stopWatchLog, ctx, MyUserResourceItem.Favorites, MyUserResourceType.MyDocuments))
						{
							// Same as the element favorites, but for document links, with a
							// "Document" key prefix.
							foreach (var starred in DocDeskModule.Instance.GetElementLinks(user.Id, LinkItemType.Document, ShareDirection.All, LinkType.Star, dbUser).OrderBy(koLink => koLink.Name))
							{
								var r = BuildUserResource($"Document{starred.ID}", starred.ID, starred.CreatedOn, starred.Url, starred.Name, MyUserResourceItem.Favorites, MyUserResourceType.MyDocuments, includeImages, includeSearchCounts, dbUser);
								if (r != null) res.Add(r);
							}
						}
					}

					//Favorites: all items
					if (resourceItems.Contains(MyUserResourceItem.Favorites) && resourceTypes.Contains(MyUserResourceType.MyAll))
					{
						using (new NorneniaStopWatch(stopWatchLog, ctx, MyUserResourceItem.Favorites, MyUserResourceType.MyAll))
						{
							// Every link kind is requested here, with no kind filter, and the
							// links are ordered newest first rather than by name.
							foreach (var starred in DocDeskModule.Instance.GetElementLinks(user.Id, LinkItemType.All, ShareDirection.All, LinkType.Star, dbUser).OrderByDescending(koLink => koLink.CreatedOn))
							{
								// The "Element" prefix is used for every link in this section,
								// whatever its kind.
								var r = BuildUserResource($"Element{starred.ID}", starred.ID, starred.CreatedOn, starred.Url, starred.Name, MyUserResourceItem.Favorites, MyUserResourceType.MyAll, includeImages, includeSearchCounts, dbUser);
								if (r != null) res.Add(r);
							}
						}
					}
					#endregion

					#region Subscriptions
					//Subscriptions: Elements
					if (resourceItems.Contains(MyUserResourceItem.Subscriptions) && resourceTypes.Contains(MyUserResourceType.MyElements))
					{
						using (new NorneniaStopWatch(stopWatchLog, ctx, MyUserResourceItem.Subscriptions, MyUserResourceType.MyElements))
						{
							// Unlike favorites, subscriptions are ordered by creation date, newest
							// first.
							foreach (var subscr in DocDeskModule.Instance.GetElementLinks(user.Id, LinkItemType.Element, ShareDirection.All, LinkType.Subscription, dbUser).OrderByDescending(koLink => koLink.CreatedOn))
							{
								var r = BuildUserResource($"Element{subscr.ID}", subscr.ID, subscr.CreatedOn, subscr.Url, subscr.Name, MyUserResourceItem.Subscriptions, MyUserResourceType.MyElements, includeImages, includeSearchCounts, dbUser);
								if (r != null) res.Add(r);
							}
						}
					}

					//Subscriptions: Documents
					if (resourceItems.Contains(MyUserResourceItem.Subscriptions) && resourceTypes.Contains(MyUserResourceType.MyDocuments))
					{
						using (new NorneniaStopWatch(stopWatchLog, ctx, MyUserResourceItem.Subscriptions, MyUserResourceType.MyDocuments))
						{
							foreach (var subscr in DocDeskModule.Instance.GetElementLinks(user.Id, LinkItemType.Document, ShareDirection.All, LinkType.Subscription, dbUser).OrderByDescending(koLink => koLink.CreatedOn))
							{
								var r = BuildUserResource($"Document{subscr.ID}", subscr.ID, subscr.CreatedOn, subscr.Url, subscr.Name, MyUserResourceItem.Subscriptions, MyUserResourceType.MyDocuments, includeImages, includeSearchCounts, dbUser);
								if (r != null) res.Add(r);
							}
						}
					}

					//Subscriptions: Elements and Documents
					if (resourceItems.Contains(MyUserResourceItem.Subscriptions) && resourceTypes.Contains(MyUserResourceType.MyAll))
					{
						using (new NorneniaStopWatch(stopWatchLog, ctx, MyUserResourceItem.Subscriptions, MyUserResourceType.MyAll))
						{
							// All kinds are requested, then only element and document links are
							// kept; favorites with MyAll apply no such filter.
							foreach (var subscr in DocDeskModule.Instance.GetElementLinks(user.Id, LinkItemType.All, ShareDirection.All, LinkType.Subscription, dbUser).Where(el => el.ItemType == LinkItemType.Element || el.ItemType == LinkItemType.Document).OrderByDescending(koLink => koLink.CreatedOn))
							{
								var r = BuildUserResource($"Element{subscr.ID}", subscr.ID, subscr.CreatedOn, subscr.Url, subscr.Name, MyUserResourceItem.Subscriptions, MyUserResourceType.MyAll, includeImages, includeSearchCounts, dbUser);
								if (r != null) res.Add(r);
							}
						}
					}
					#endregion

					#region Mytasks
					//Mytasks: open tasks
					if (resourceItems.Contains(MyUserResourceItem.Mytasks) && resourceTypes.Contains(MyUserResourceType.MyTasksOpen))
					{
						using (new NorneniaStopWatch(stopWatchLog, ctx, MyUserResourceItem.Mytasks, MyUserResourceType.MyTasksOpen))
						{
							// Tasks do not go through BuildUserResource, so none is dropped, and
							// the shared connection is not passed.
							foreach (var t in this.Workflow_GetUserTasks())
							{
								// Count holds whole days since the task started: a start 3 days
								// and 20 hours ago gives 3. Description falls back to
								// CaseDescription when Description is null.
								res.Add(new MyUserResource() {
									Name = t.Name,
									ResourceItem = MyUserResourceItem.Mytasks,
									ResourceType = MyUserResourceType.MyTasksOpen,
									Key = $"Job{t.Id}",
									ID = t.Id,
									Date = t.StartTimeStamp,
									ItemUri = t.FullRequestPath,
									Count = (DateTime.Now - t.StartTimeStamp).Days,
									Description = $"{t.StartTimeStamp.ToLocalTime()}: {t.Description ?? t.CaseDescription}"
								});
							}
						}
					}
					#endregion

					#region mylocks
					//mylocks: locked documents
					if (resourceItems.Contains(MyUserResourceItem.Mylocks) && resourceTypes.Contains(MyUserResourceType.MyDocuments))
					{
						using (new NorneniaStopWatch(stopWatchLog, ctx, MyUserResourceItem.Mylocks, MyUserResourceType.MyDocuments))
						{
							// Named local for the first argument of GetDocumentLocks; here it is
							// false.
							bool pickOnlyEditable = false;

							//Ask the module to give us My locks
							var locksInfo = GetDocumentLocks(pickOnlyEditable, user, user.Id.Value, null);

							// Only locks returned for this user's id are listed.
							foreach (DocumentLockInfos.Lock aLockInfo in locksInfo.Locks)
							{
								// The lock's URI string is parsed so that its element id and site
								// type can be read.
								var lockInfoUri = new ItemURI(aLockInfo.ItemUri);
								// The key strips every "E" from the text id, so "E123" becomes
								// "Document123". ID is left unset for locks.
								res.Add(new MyUserResource
								{
									Name = aLockInfo.WebDavName,
									ResourceItem = MyUserResourceItem.Mylocks,
									ResourceType = MyUserResourceType.MyDocuments,
									Key = "Document" + lockInfoUri.Eid.TextEid.Replace("E", string.Empty),
									Date = aLockInfo.LockTimestamp,
									ItemUri = aLockInfo.ItemUri,
									Breadcrumb = aLockInfo.Breadcrumb,
									SiteType = GetHierarchySiteType((string)lockInfoUri)
								});
							}
						}
					}
					#endregion

					#region Reminders
					//Reminders: MyReminders
					if (resourceItems.Contains(MyUserResourceItem.Reminders) && (resourceTypes.Contains(MyUserResourceType.MyElements) || resourceTypes.Contains(MyUserResourceType.MyDocuments)))
					{
						// Tagged only with the item, because one fetch serves both the element and
						// the document types.
						using (new NorneniaStopWatch(stopWatchLog, ctx, MyUserResourceItem.Reminders))
						{
							// The user id is passed twice. The combined flags ask for ItemUri and
							// Breadcrumb to be filled, and both are copied into each result.
							var reminders = this.GetReminders(user.Id.Value, user.Id.Value, null, null, null, false, Reminder.FillOptions.ItemUri | Reminder.FillOptions.Breadcrumb);
							if (resourceTypes.Contains(MyUserResourceType.MyElements))
							{
								// IsPendingForElement splits the reminders, so each reminder lands
								// in exactly one of the two lists when both types are requested.
								foreach (var reminder in reminders.Where(r => r.IsPendingForElement))
								{
									// The key uses the reminder's own id, not the item's id. A
									// null ReminderID becomes 0, and a null SiteType becomes its
									// default value.
									res.Add(new MyUserResource {
										Name = reminder.Reason,
										ResourceItem =MyUserResourceItem.Reminders,
										ResourceType = MyUserResourceType.MyElements ,
										Key = $"Element{reminder.ReminderID}",
										ID = reminder.ReminderID ?? 0,
										Date = reminder.ReminderDate,
										ItemUri = reminder.ItemUri,
										SiteType = reminder.SiteType.GetValueOrDefault(),
										Breadcrumb = reminder.Breadcrumb,
										Description = reminder.Reason
									});
								}
							}

							if (resourceTypes.Contains(MyUserResourceType.MyDocuments))
							{
								foreach (var reminder in reminders.Where(r => !r.IsPendingForElement))
								{
									res.Add(new MyUserResource {
										Name = reminder.Reason,
										ResourceItem =  MyUserResourceItem.Reminders,
										ResourceType =  MyUserResourceType.MyDocuments ,
										Key = $"Document{reminder.ReminderID}",
										ID = reminder.ReminderID ?? 0,
										Date = reminder.ReminderDate,
										ItemUri = reminder.ItemUri,
										SiteType = reminder.SiteType.GetValueOrDefault(),
										Breadcrumb = reminder.Breadcrumb,
										Description = reminder.Reason
									});
								}
							}
						}
					}
					#endregion

					#region ShareInfos
					//Shares
					if (resourceItems.Contains(MyUserResourceItem.Sharesownelements))
					{
						//Shares own elements
						if (resourceTypes.Contains(MyUserResourceType.MyElements))
						{
							using (new NorneniaStopWatch(stopWatchLog, ctx, MyUserResourceItem.Sharesownelements, MyUserResourceType.MyElements))
							{
								// Shares the user created on elements. A share marked
								// SharedForever gets a null Date.
								foreach (var elementShareInfo in shareManager.GetShareInfosElements(this, user.Id.Value))
								{
									res.Add(new MyUserResource {
										Name = elementShareInfo.SharedName,
										ResourceItem = MyUserResourceItem.Sharesownelements,
										ResourceType = MyUserResourceType.MyElements,
										Key = $"Element{elementShareInfo.ItemID}",
										ID = elementShareInfo.ItemID,
										Date = elementShareInfo.SharedUntil == HierarchyItemShareInfo.SharedForever ? new DateTime?() : elementShareInfo.SharedUntil,
										ItemUri = elementShareInfo.ItemUri,
										SiteType = GetHierarchySiteType(elementShareInfo.ItemUri),
										Breadcrumb = elementShareInfo.Breadcrumb
									});
								}
							}
						}

						//Shares own documents
						if (resourceTypes.Contains(MyUserResourceType.MyDocuments))
						{
							using (new NorneniaStopWatch(stopWatchLog, ctx, MyUserResourceItem.Sharesownelements, MyUserResourceType.MyDocuments))
							{
								// For document shares the key strips every "E" from ItemID, as for
								// locks. Unlike element shares, ID is not set.
								foreach (var elementShareInfo in shareManager.GetShareInfosDocuments(this, user.Id.Value))
								{
									res.Add(new MyUserResource {
										Name = elementShareInfo.SharedName,
										ResourceItem = MyUserResourceItem.Sharesownelements,
										ResourceType = MyUserResourceType.MyDocuments,
										Key = "Document" + elementShareInfo.ItemID.Replace("E", string.Empty),
										Date = elementShareInfo.SharedUntil == HierarchyItemShareInfo.SharedForever ? new DateTime?() : elementShareInfo.SharedUntil,
										ItemUri = elementShareInfo.ItemUri,
										SiteType = GetHierarchySiteType(elementShareInfo.ItemUri),
										Breadcrumb = elementShareInfo.Breadcrumb
									});
								}
							}
						}
					}
					#endregion

					#region Recents
					//Recents: Elements
					if (resourceItems.Contains(MyUserResourceItem.Recents) && resourceTypes.Contains(MyUserResourceType.MyElements))
					{
						using (new NorneniaStopWatch(stopWatchLog, ctx, MyUserResourceItem.Recents, MyUserResourceType.MyElements))
						{
							// Recently used element links, ordered by name; the final date sort
							// reorders them among the other sections.
							foreach (var recentElement in DocDeskModule.Instance.GetElementLinks(user.Id, LinkItemType.Element, ShareDirection.All, LinkType.Recent, dbUser).OrderBy(koLink => koLink.Name))
							{
								var r = BuildUserResource($"Element{recentElement.ID}", recentElement.ID, recentElement.CreatedOn, recentElement.Url, recentElement.Name, MyUserResourceItem.Recents, MyUserResourceType.MyElements, includeImages, includeSearchCounts, dbUser);
								if (r != null) res.Add(r);
							}
						}
					}

					//Recents: Documents
					if (resourceItems.Contains(MyUserResourceItem.Recents) && resourceTypes.Contains(MyUserResourceType.MyDocuments))
					{
						using (new NorneniaStopWatch(stopWatchLog, ctx, MyUserResourceItem.Recents, MyUserResourceType.MyDocuments))
						{
							foreach (var recentElement in DocDeskModule.Instance.GetElementLinks(user.Id, LinkItemType.Document, ShareDirection.All, LinkType.Recent, dbUser).OrderBy(koLink => koLink.Name))
							{
								var r = BuildUserResource($"Document{recentElement.ID}", recentElement.ID, recentElement.CreatedOn, recentElement.Url, recentElement.Name, MyUserResourceItem.Recents, MyUserResourceType.MyDocuments, includeImages, includeSearchCounts, dbUser);
								if (r != null) res.Add(r);
							}
						}
					}
					#endregion
				}
			}
			catch (Exception ex)
			{
				// Any exception from any section becomes a fault carrying the user's id and name.
				// The partial list is discarded.
				throw BuildFaultException(ex, $"UnifyWcf.GetMyUserResources failed generating my user resources, UserID='{user.Id.Value}', UserName: '{user.FullName.ToStringEx()}'", ctx);
			}

			// The final order is by Date, newest first. LINQ ordering is stable, so each section's
			// own order survives among equal dates. Null dates, such as forever shares, compare
			// lowest and end up last.
			res = res.OrderByDescending(ur => ur.Date).ToList();

			log.MyInfo("COMPLETED", ctx);
			// The list is wrapped in an anonymous object, so the JSON shows it under a property
			// named res.
			log.Debug(() => $"result: {new { res }.ToJsonString()}");
			return res;
		}
	}
}

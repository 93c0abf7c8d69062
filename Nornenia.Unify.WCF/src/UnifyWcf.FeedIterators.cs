/*
 * Turns search results, share records and reminders into RSS/Atom syndication items for the feeds
 * of the enclosing UnifyWcf class, yielding them lazily through hand-written iterator classes.
 * Each iterator is both the enumerable and its enumerator. Callers set Owner and the public
 * parameter fields, and GetEnumerator copies those into private fields. The first MoveNext then
 * loads the data through Owner, and each later call resumes from the stored state. The small
 * lookup classes each hold one user id, or an item carrying user ids, and resolve it to a UserInfo
 * through a given INorneniaWCF.
 */
using HierarchyModule;

using log4net;

using Nornenia.API;
using Nornenia.Unify.Common;
using Nornenia.Unify.CommonItemURI;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Syndication;

namespace Nornenia.Unify.WCF
{
	public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
	{
		/// <summary>
		/// Yields feed items for everything below a selected hierarchy item modified after a
		/// cutoff, newest first; folders and documents get different content builders and
		/// categories.
		/// </summary>
		private sealed class IntraFindItemsIterator : IEnumerable<SyndicationItem>, IEnumerable, IEnumerator<SyndicationItem>, IDisposable, IEnumerator
		{
			/// <summary>
			/// Iterator position: -2 means not yet handed out as an enumerator, 0 means ready to
			/// run, -1 means finished, -3 means running with a live enumerator, and 1 or 2 mean
			/// suspended after yielding a folder or document item.
			/// </summary>
			private int state;

			private SyndicationItem currentItem;

			/// <summary>
			/// Lets GetEnumerator reuse this instance only on the thread that created it.
			/// </summary>
			private int initialThreadId;

			public UnifyWcf Owner;

			private string selectedItemUri;

			/// <summary>
			/// Parameter set by the caller; copied into selectedItemUri when enumeration starts.
			/// </summary>
			public string ItemUri9;

			private DateTime cutoffDate;

			public DateTime RequestedCutoff;

			private Dictionary<Nornenia.Unify.Common.SystemLocalization.DefaultFeedTemplates, string> feedTemplates;

			public Dictionary<Nornenia.Unify.Common.SystemLocalization.DefaultFeedTemplates, string> FeedTemplates;

			private IEnumerator<SearchResultItem> enumerator;

			/// <summary>
			/// Passing -2 creates an enumerable that is not yet in use; GetEnumerator passes 0 for
			/// an enumerator ready to run.
			/// </summary>
			[DebuggerHidden]
			public IntraFindItemsIterator(int state)
			{
				this.state = state;
				this.initialThreadId = Environment.CurrentManagedThreadId;
			}

			[DebuggerHidden]
			void IDisposable.Dispose()
			{
				// Only these states hold an open result enumerator that needs releasing.
				if (this.state == -3 || this.state == 1 || this.state == 2)
				{
					this.ReleaseEnumerator();
				}
			}

			bool IEnumerator.MoveNext()
			{
				// Any exception releases the result enumerator through Dispose before it
				// propagates.
				try
				{
					switch (this.state)
					{
						case 0:
							this.state = -1;
							UnifyUserData userData = Messages.ServerContext.GetUserData(this.Owner.norneniaWcf);
							ServerSettings serverSettings = userData.ServerSettings;
							SearchURI searchUri = new SearchURI();
							// An empty search term combined with the selected-element context and
							// the date attribute below returns every item under selectedItemUri
							// modified after cutoffDate.
							searchUri.SetSearchTerm(string.Empty, serverSettings);
							searchUri.SelectedElementItemURI = this.selectedItemUri;
							searchUri.SearchContext = DefinedSearchContext.SelectedElement;
							ItemURI itemUri = new ItemURI(this.selectedItemUri);
							// The site type comes from the hierarchy ID parsed out of the selected
							// item URI.
							searchUri.SiteType = Extensions.GetSiteTypeById(this.Owner.norneniaWcf, itemUri.HierarchyID);
							searchUri.AddAttribute(new SearchAttribute(
								Enum.GetName(typeof(SearchAttributeType), SearchAttributeType.ModifiedDate),
								this.cutoffDate,
								SearchAttributeDisplayType.Date,
								Nornenia.Unify.Common.ValueType.DateTime,
								SearchAttributeType.ModifiedDate,
								SearchAttributeOperator.GreaterThan,
								(SearchFormFieldDisplayTypeEnum?)null));
							// Starting at 0 with int.MaxValue as the limit fetches all matches in
							// one call, so later MoveNext calls never search again.
							SearchResult searchResult = this.Owner.DoFulltextSearch_2(new List<SearchParameter>(), 0, int.MaxValue, searchUri);
							// A null result, null item list or empty list ends the sequence
							// without yielding anything.
							if (searchResult == null || searchResult.Items == null || searchResult.Items.Count <= 0)
							{
								return false;
							}
							// Sorting by ModifiedDate descending puts the most recently changed
							// item first in the feed.
							this.enumerator = searchResult.Items.OrderByDescending(item => item.ModifiedDate).GetEnumerator();
							this.state = -3;
							break;
						case 1:
						// Both suspended states resume the same way: advance to the next search
						// result.
						case 2:
							this.state = -3;
							break;
						default:
							// Covers -1 and any other state, so MoveNext after the end or after
							// Dispose keeps returning false.
							return false;
					}

					if (!this.enumerator.MoveNext())
					{
						this.ReleaseEnumerator();
						this.enumerator = null;
						return false;
					}

					SearchResultItem resultItem = this.enumerator.Current;
					// Rewrites the breadcrumb on the shared result object before the content
					// builders read it.
					resultItem.Breadcrumb = resultItem.Breadcrumb.Replace(Messages.StringResources.GetString(86864), Messages.StringResources.GetString(12301));
					string title;
					// Results with an ElementType are treated as folders; the others are treated
					// as documents.
					if (resultItem.ElementType.HasValue)
					{
						TextSyndicationContent folderContent = new TextSyndicationContent(this.Owner.getModifiedFolderContent(this.feedTemplates, resultItem, out title), TextSyndicationContentKind.Html);
						SyndicationItem folderItem = new SyndicationItem(title, folderContent, UriLinkBuilder.BrowseItemUriUri(resultItem.ItemUri), resultItem.ItemUri, resultItem.ModifiedDate);
						folderItem.Categories.Add(new SyndicationCategory(Messages.StringResources.GetString(85718)));
						this.currentItem = folderItem;
						// Separate suspended states let Dispose know an enumerator is still open;
						// both behave the same on resume.
						this.state = 1;
						return true;
					}

					TextSyndicationContent documentContent = new TextSyndicationContent(this.Owner.getModifiedDocumentContent(this.feedTemplates, resultItem, out title), TextSyndicationContentKind.Html);
					SyndicationItem documentItem = new SyndicationItem(title, documentContent, UriLinkBuilder.BrowseItemUriUri(resultItem.ItemUri), resultItem.ItemUri, resultItem.ModifiedDate);
					documentItem.Categories.Add(new SyndicationCategory(Messages.StringResources.GetString(85699)));
					this.currentItem = documentItem;
					this.state = 2;
					return true;
				}
				catch
				{
					((IDisposable)this).Dispose();
					throw;
				}
			}

			private void ReleaseEnumerator()
			{
				// Setting -1 first means later Dispose or MoveNext calls do nothing.
				this.state = -1;
				if (this.enumerator != null)
				{
					this.enumerator.Dispose();
				}
			}

			/// <summary>
			/// Holds the last yielded item; it is null before the first successful MoveNext.
			/// </summary>
			SyndicationItem IEnumerator<SyndicationItem>.Current
			{
				[DebuggerHidden]
				get
				{
					return this.currentItem;
				}
			}

			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				// Restarting is not supported; call GetEnumerator again for a fresh pass.
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get
				{
					return this.currentItem;
				}
			}

			[DebuggerHidden]
			IEnumerator<SyndicationItem> IEnumerable<SyndicationItem>.GetEnumerator()
			{
				IntraFindItemsIterator iterator;
				// A fresh enumerable used on its creating thread becomes its own enumerator; any
				// other call, such as a second foreach, gets a new instance so passes do not share
				// state.
				if (this.state == -2 && this.initialThreadId == Environment.CurrentManagedThreadId)
				{
					this.state = 0;
					iterator = this;
				}
				else
				{
					iterator = new IntraFindItemsIterator(0);
					iterator.Owner = this.Owner;
				}
				// The parameters are read at this point, so changing the public fields afterwards
				// does not affect this enumerator.
				iterator.feedTemplates = this.FeedTemplates;
				iterator.selectedItemUri = this.ItemUri9;
				iterator.cutoffDate = this.RequestedCutoff;
				return iterator;
			}

			[DebuggerHidden]
			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<SyndicationItem>)this).GetEnumerator();
			}
		}

		/// <summary>
		/// Holds a user id and resolves it through the given service; the other three lookup
		/// classes below do the same with their own field.
		/// </summary>
		private sealed class UserByIdLookupFirst
		{
			public int UserId4;

			internal UserInfo GetUser(Nornenia.WCF.INorneniaWCF norneniaWcf)
			{
				return norneniaWcf.UserGetById(this.UserId4);
			}
		}

		private sealed class UserByIdLookupSecond
		{
			public int UserId5;

			internal UserInfo GetUser(Nornenia.WCF.INorneniaWCF norneniaWcf)
			{
				return norneniaWcf.UserGetById(this.UserId5);
			}
		}

		private sealed class UserByIdLookupThird
		{
			public int UserId2;

			internal UserInfo GetUser(Nornenia.WCF.INorneniaWCF norneniaWcf)
			{
				return norneniaWcf.UserGetById(this.UserId2);
			}
		}

		private sealed class UserByIdLookupFourth
		{
			public int UserId3;

			internal UserInfo GetUser(Nornenia.WCF.INorneniaWCF norneniaWcf)
			{
				return norneniaWcf.UserGetById(this.UserId3);
			}
		}

		/// <summary>
		/// Resolves the creator or the last modifier of a full-text item from the ids stored on it.
		/// </summary>
		private sealed class FulltextItemUserLookup
		{
			public FulltextItem Item;

			internal UserInfo GetCreator(Nornenia.WCF.INorneniaWCF norneniaWcf)
			{
				return norneniaWcf.UserGetById(this.Item.CreatedById);
			}

			internal UserInfo GetModifier(Nornenia.WCF.INorneniaWCF norneniaWcf)
			{
				return norneniaWcf.UserGetById(this.Item.ModifiedById);
			}
		}

		/// <summary>
		/// Yields feed items for shares that were created, or expired, on or after a cutoff.
		/// </summary>
		private sealed class ShareInfoFeedIterator : IEnumerable<SyndicationItem>, IEnumerable, IEnumerator<SyndicationItem>, IDisposable, IEnumerator
		{
			private int state;

			private SyndicationItem currentItem;

			private int initialThreadId;

			public UnifyWcf Owner;

			private DateTime cutoffDate;

			public DateTime RequestedCutoff;

			private Dictionary<Nornenia.Unify.Common.SystemLocalization.DefaultFeedTemplates, string> feedTemplates;

			public Dictionary<Nornenia.Unify.Common.SystemLocalization.DefaultFeedTemplates, string> FeedTemplates;

			/// <summary>
			/// A struct enumerator, so it is reset by assigning default rather than null.
			/// </summary>
			private List<HierarchyItemShareInfo>.Enumerator enumerator;

			[DebuggerHidden]
			public ShareInfoFeedIterator(int state)
			{
				this.state = state;
				this.initialThreadId = Environment.CurrentManagedThreadId;
			}

			[DebuggerHidden]
			void IDisposable.Dispose()
			{
				// States -3 and 1 are the only ones with an enumerator still open.
				if (this.state == -3 || this.state == 1)
				{
					this.ReleaseEnumerator();
				}
			}

			bool IEnumerator.MoveNext()
			{
				try
				{
					if (this.state == 0)
					{
						this.state = -1;
						Tuple<List<ElementShareInfo>, List<DocumentShareInfo>> shareInfos = this.Owner.GetShareInfos();
						// Element shares are listed first, then document shares, with no sorting.
						List<HierarchyItemShareInfo> allShareInfos = new List<HierarchyItemShareInfo>();
						allShareInfos.AddRange(shareInfos.Item1);
						allShareInfos.AddRange(shareInfos.Item2);
						this.enumerator = allShareInfos.GetEnumerator();
						this.state = -3;
					}
					else if (this.state == 1)
					{
						this.state = -3;
					}
					else
					{
						return false;
					}

					while (this.enumerator.MoveNext())
					{
						HierarchyItemShareInfo shareInfo = this.enumerator.Current;
						SyndicationItem feedItem = null;
						try
						{
							// Active shares count from their creation date and expired ones from
							// their expiry date. With the cutoff seven days ago, a still-active
							// share created ten days ago is skipped, while a share that expired
							// three days ago is included.
							bool expired = shareInfo.SharedUntil < DateTime.Now;
							if (!expired && shareInfo.CreatedOn < this.cutoffDate)
							{
								continue;
							}
							if (expired && shareInfo.SharedUntil < this.cutoffDate)
							{
								continue;
							}
							string title;
							TextSyndicationContent content = new TextSyndicationContent(this.Owner.getShareContent(this.feedTemplates, shareInfo, out title), TextSyndicationContentKind.Html);
							feedItem = new SyndicationItem(title, content, UriLinkBuilder.BrowseItemUriUri(shareInfo.ItemUri), shareInfo.ItemUri, shareInfo.CreatedOn);
							feedItem.Categories.Add(new SyndicationCategory(Messages.StringResources.GetString(86871)));
						}
						catch (Exception ex)
						{
							log.Warn(Messages.StringResources.GetString(86884) + shareInfo.SharedName + Messages.StringResources.GetString(86991) + shareInfo.ItemUri + Messages.StringResources.GetString(31693), ex);
						}
						if (feedItem == null)
						{
							continue;
						}
						this.currentItem = feedItem;
						this.state = 1;
						return true;
					}

					this.ReleaseEnumerator();
					// Cleared after release; ReleaseEnumerator already set the state to -1, so
					// Dispose will not release it again.
					this.enumerator = default(List<HierarchyItemShareInfo>.Enumerator);
					return false;
				}
				catch
				{
					((IDisposable)this).Dispose();
					throw;
				}
			}

			private void ReleaseEnumerator()
			{
				this.state = -1;
				this.enumerator.Dispose();
			}

			SyndicationItem IEnumerator<SyndicationItem>.Current
			{
				[DebuggerHidden]
				get
				{
					return this.currentItem;
				}
			}

			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get
				{
					return this.currentItem;
				}
			}

			[DebuggerHidden]
			IEnumerator<SyndicationItem> IEnumerable<SyndicationItem>.GetEnumerator()
			{
				ShareInfoFeedIterator iterator;
				if (this.state == -2 && this.initialThreadId == Environment.CurrentManagedThreadId)
				{
					this.state = 0;
					iterator = this;
				}
				else
				{
					// A second enumeration, or one from another thread, gets its own instance
					// starting at state 0.
					iterator = new ShareInfoFeedIterator(0);
					iterator.Owner = this.Owner;
				}
				iterator.feedTemplates = this.FeedTemplates;
				iterator.cutoffDate = this.RequestedCutoff;
				return iterator;
			}

			[DebuggerHidden]
			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<SyndicationItem>)this).GetEnumerator();
			}
		}

		/// <summary>
		/// Resolves the creator of a share from its CreatorId.
		/// </summary>
		private sealed class ShareContentContext
		{
			public HierarchyItemShareInfo ShareInfo;

			internal UserInfo GetCreator(Nornenia.WCF.INorneniaWCF norneniaWcf)
			{
				return norneniaWcf.UserGetById(this.ShareInfo.CreatorId);
			}
		}

		private sealed partial class ReminderFeedIterator : IEnumerable<SyndicationItem>, IEnumerable, IEnumerator<SyndicationItem>, IDisposable, IEnumerator
		{
			/// <summary>
			/// Uses the same state values as the iterators above, with 1 as the only
			/// suspended-after-yield state.
			/// </summary>
			private int state;

			private SyndicationItem currentItem;

			private int initialThreadId;

			public UnifyWcf Owner;

			private DateTime cutoffDate;

			/// <summary>
			/// Parameter set by the caller; GetEnumerator is expected to copy it into the private
			/// cutoffDate before the run starts.
			/// </summary>
			public DateTime CutoffDate;

			private Dictionary<Nornenia.Unify.Common.SystemLocalization.DefaultFeedTemplates, string> feedTemplates;

			public Dictionary<Nornenia.Unify.Common.SystemLocalization.DefaultFeedTemplates, string> FeedTemplates;

			private List<Reminder>.Enumerator enumerator;

			[DebuggerHidden]
			public ReminderFeedIterator(int state)
			{
				this.state = state;
				this.initialThreadId = Environment.CurrentManagedThreadId;
			}

			[DebuggerHidden]
			void IDisposable.Dispose()
			{
				// Releases the reminder enumerator only while one is open, which is in state -3 or
				// 1.
				if (this.state == -3 || this.state == 1)
				{
					this.DisposeEnumerator();
				}
			}
		}
	}
}

/*
 * Produces a feed of the current user's reminders as syndication items, and holds small context
 * classes that carry values into delegate and formatting callbacks. ReminderFeedIterator is a
 * state machine that serves as both enumerable and enumerator. The first MoveNext loads the user's
 * reminders once, and each later call resumes the same list enumerator, skipping reminders outside
 * the cutoff window. The context classes keep fields such as tenant ids, providers or values to
 * describe, and expose one or two methods that read only those fields and the owning UnifyWcf.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.ServiceModel.Syndication;
using inPoint.Fulltext;
using inPoint.Jobs.Purge;
using Messages;
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Nornenia.Unify.Common.Search;
using Nornenia.WCF;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        private sealed partial class ReminderFeedIterator : IEnumerable<SyndicationItem>, IEnumerator<SyndicationItem>
        {
            /// <summary>
            /// State 0 means not started and 1 means an item was just returned. -3 means the
            /// reminder enumerator is live, and -1 means finished or loading; any state other than
            /// 0 or 1 returns false.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                try
                {
                    switch (this.state)
                    {
                        case 0:
                            // State is -1 while loading, so a failure during GetReminders leaves
                            // the iterator finished rather than retrying the load.
                            this.state = -1;
                            NorneniaUser user = this.Owner.norneniaWcf.CurrentNorneniaUser;
                            int userId = user.Id.Value;
                            // Reminders are fetched once per enumeration for the current user,
                            // with the cutoff date passed through; later calls only advance the
                            // list enumerator.
                            List<Reminder> reminders = UnifyWcf.reminderManager.GetReminders(this.Owner.norneniaWcf, null, userId, null, this.cutoffDate, null, false);
                            this.enumerator = reminders.GetEnumerator();
                            this.state = -3;
                            break;
                        // Resuming after a yielded item: go back to the live-enumerator state and
                        // continue the loop where it stopped.
                        case 1:
                            this.state = -3;
                            break;
                        default:
                            return false;
                    }
                    while (this.enumerator.MoveNext())
                    {
                        Reminder reminder = this.enumerator.Current;
                        // A reminder counts as due when its reminder date has already passed,
                        // compared against local time.
                        bool isDue = reminder.ReminderDate < DateTime.Now;
                        // Reminders not yet due appear only if created on or after the cutoff.
                        // With cutoff yesterday, one created two days ago and due tomorrow is
                        // skipped, but one created an hour ago is kept.
                        if (!isDue && reminder.CreationDate < this.cutoffDate)
                        {
                            continue;
                        }
                        // Reminders already due appear only if they fell due on or after the
                        // cutoff. With cutoff yesterday, one due last week is skipped.
                        if (isDue && reminder.ReminderDate < this.cutoffDate)
                        {
                            continue;
                        }
                        string title;
                        // getReminderContent returns the HTML body and sets the title through the
                        // out parameter, so title is filled only after this call.
                        string content = this.Owner.getReminderContent(this.feedTemplates, reminder, out title);
                        TextSyndicationContent textContent = new TextSyndicationContent(content, TextSyndicationContentKind.Html);
                        // The link points to the item's browse page, the item URI doubles as the
                        // feed item id, and the creation date is used as the item's timestamp.
                        SyndicationItem item = new SyndicationItem(title, textContent, UriLinkBuilder.BrowseItemUriUri(reminder.ItemUri), reminder.ItemUri, reminder.CreationDate);
                        item.Categories.Add(new SyndicationCategory(StringResources.GetString(87008)));
                        this.currentItem = item;
                        // State 1 tells the next MoveNext to skip loading and resume the while
                        // loop.
                        this.state = 1;
                        return true;
                    }
                    // Sets state -1 before disposing, so every later MoveNext returns false.
                    this.DisposeEnumerator();
                    this.enumerator = default(List<Reminder>.Enumerator);
                    return false;
                }
                catch
                {
                    ((IDisposable)this).Dispose();
                    // Dispose runs before the exception propagates, so a failed enumeration does
                    // not keep its enumerator alive.
                    throw;
                }
            }

            private void DisposeEnumerator()
            {
                this.state = -1;
                this.enumerator.Dispose();
            }

            /// <summary>
            /// Returns the last item produced by MoveNext; the value is stale or null before the
            /// first successful MoveNext.
            /// </summary>
            SyndicationItem IEnumerator<SyndicationItem>.Current
            {
                get
                {
                    return this.currentItem;
                }
            }

            /// <summary>
            /// The iterator cannot restart; to enumerate again, call GetEnumerator for a fresh
            /// enumerator.
            /// </summary>
            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                get
                {
                    return this.currentItem;
                }
            }

            IEnumerator<SyndicationItem> IEnumerable<SyndicationItem>.GetEnumerator()
            {
                ReminderFeedIterator iterator;
                // The instance serves as its own enumerator only on its first GetEnumerator call
                // from the creating thread (state -2). Later or cross-thread calls get a separate
                // iterator starting at state 0, so parallel enumerations never share state.
                if (this.state == -2 && this.initialThreadId == Environment.CurrentManagedThreadId)
                {
                    this.state = 0;
                    iterator = this;
                }
                else
                {
                    iterator = new ReminderFeedIterator(0);
                    iterator.Owner = this.Owner;
                }
                // Both paths copy the templates and cutoff from the enumerable's properties, so
                // every enumerator filters with the same values.
                iterator.feedTemplates = this.FeedTemplates;
                iterator.cutoffDate = this.CutoffDate;
                return iterator;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<SyndicationItem>)this).GetEnumerator();
            }
        }

        /// <summary>
        /// Carries a reminder so that its creator can be resolved later through a WCF client.
        /// </summary>
        private sealed class ReminderContentContext
        {
            public Reminder Reminder;

            internal UserInfo ResolveCreator(INorneniaWCF norneniaWcf)
            {
                return norneniaWcf.UserGetById(this.Reminder.CreatorID);
            }
        }

        /// <summary>
        /// Holds the four values formatted into a request message; they are passed as arguments 0
        /// to 3 in the order Subject, Title, Count, Owner.
        /// </summary>
        private sealed class CreateRequestContext
        {
            public string Title;
            public string Subject;
            public NorneniaUser Owner;
            public int Count;

            internal string BuildMessage()
            {
                return string.Format(StringResources.GetString(87027), new object[] { this.Subject, this.Title, this.Count, this.Owner });
            }
        }

        /// <summary>
        /// Captures an item name and the owning service for a text-wrapping callback and an
        /// item-URI-building callback.
        /// </summary>
        private sealed class AddItemsContext
        {
            public string ItemName;
            public UnifyWcf Owner;

            internal string WrapText()
            {
                return StringResources.GetString(87161) + this.ItemName + StringResources.GetString(31693);
            }

            /// <summary>
            /// Builds the URI through the owner's WCF client, always with the same two flags and
            /// resource string, so only the value varies.
            /// </summary>
            internal ItemURI BuildItemUri(string value)
            {
                return this.Owner.norneniaWcf.CreateItemUri(value, false, true, StringResources.GetString(24918));
            }
        }

        private sealed class PurgeJobContext
        {
            public PurgeJobDB PurgeDb;

            /// <summary>
            /// Turns a list sort into a purge-job sort expression; only Descending sets the
            /// descending flag, any other direction sorts ascending.
            /// </summary>
            internal string CreateSortExpression(DocListSort sort)
            {
                return this.PurgeDb.CreateSort(sort.PropertyName, sort.Direction == ListSortDirection.Descending);
            }
        }

        /// <summary>
        /// Builds full-text Searcher instances from tenant settings, with callbacks that resolve
        /// element formats, mail field settings and hierarchy ids through the owning service.
        /// </summary>
        private sealed class SearcherContext
        {
            public UnifyWcf Owner;
            public int TenantId2;
            public Func<int, ElementFormat> ElementFormatProvider;
            public Func<List<MailFieldViewSettings>> MailFieldsProvider;
            public Func<HierarchySiteType, List<int>> HierarchyProvider;

            /// <summary>
            /// Settings are read from the provider for TenantId2. An empty or missing host or
            /// mapping throws ArgumentException before anything is deserialized or decrypted.
            /// </summary>
            internal Searcher CreateSearcher(int tenantId)
            {
                SettingsProvider settingsProvider = this.Owner.GetSettingsProvider(this.TenantId2);
                string host = settingsProvider[SettingsName.FullTextHost];
                string json = settingsProvider[SettingsName.FullTextIndexMapping];
                if (string.IsNullOrEmpty(host))
                {
                    throw new ArgumentException("Fulltext host should not be empty");
                }
                if (string.IsNullOrEmpty(json))
                {
                    throw new ArgumentException("Fulltext mapping should not be empty");
                }
                // If the JSON deserializes to null, the searcher receives null mappings because of
                // the null-conditional access.
                IndexMapping mappingROOT = SerializationHelper.FromJSON<IndexMapping>(json);
                iPCrypter iPCrypter = new iPCrypter();
                // The stored password is decrypted before use. Each callback delegate is created
                // on the first call and cached in its field, so repeated calls reuse the same
                // instances; a provider assigned beforehand is used as is.
                return new Searcher(host, settingsProvider[SettingsName.FullTextUser], iPCrypter.Decrypt(settingsProvider[SettingsName.FullTextPassword]), mappingROOT?.Mappings, this.ElementFormatProvider ?? (this.ElementFormatProvider = new Func<int, ElementFormat>(this.GetElementFormatById)), this.MailFieldsProvider ?? (this.MailFieldsProvider = new Func<List<MailFieldViewSettings>>(this.GetMailFieldViewSettings)), this.HierarchyProvider ?? (this.HierarchyProvider = new Func<HierarchySiteType, List<int>>(this.GetHierarchyIds)));
            }

            /// <summary>
            /// Looks up the format by stencil id for TenantId2, always passing true as the third
            /// argument.
            /// </summary>
            internal ElementFormat GetElementFormatById(int stencilID)
            {
                return this.Owner.elementFormatManager.GetElementFormat(stencilID, this.TenantId2, true);
            }

            internal List<MailFieldViewSettings> GetMailFieldViewSettings()
            {
                return this.Owner.elementFormatManager.GetMailFieldViewSettings();
            }

            internal List<int> GetHierarchyIds(HierarchySiteType siteType)
            {
                return Extensions.GetHierarchyIdsBySiteType(this.Owner.norneniaWcf, siteType);
            }
        }

        /// <summary>
        /// Accepts hierarchies that are in HierarchyIds and belong either to TenantId3 or to the
        /// global site type. For example, a global hierarchy of another tenant with a listed id
        /// matches, but an unlisted one does not.
        /// </summary>
        private sealed class HierarchyFilter
        {
            public int TenantId3;
            public List<int> HierarchyIds;

            internal bool Matches(HierarchyCommon.HierarchyInfo info)
            {
                if (info.tenantId == this.TenantId3 || info.siteType == HierarchySiteType.Global)
                {
                    return this.HierarchyIds.Contains(info.hierarchyID);
                }
                return false;
            }
        }

        private sealed class SiteTypeFilter
        {
            public List<HierarchySiteType> SiteTypes;
            public HierarchyFilter Filter;

            /// <summary>
            /// Stricter than HierarchyFilter: the hierarchy must belong to the filter's tenant
            /// (global ones from other tenants are excluded), and its site type must be in
            /// SiteTypes.
            /// </summary>
            internal bool Matches(HierarchyCommon.HierarchyInfo info)
            {
                if (info.tenantId == this.Filter.TenantId3)
                {
                    return this.SiteTypes.Contains(info.siteType);
                }
                return false;
            }
        }

        /// <summary>
        /// Holds a connection, transaction and user so that search-queue deletions can run per
        /// hierarchy inside the caller's transaction.
        /// </summary>
        private sealed class SearchQueueDeleter
        {
            public UnifyWcf Owner;
            public NorneniaUser User;
            public NorneniaDBConnection Connection;
            public IDbTransaction Transaction;

            /// <summary>
            /// Deletes the queue entries for the hierarchy under the user's tenant; they commit or
            /// roll back with the shared transaction.
            /// </summary>
            internal void DeleteFromSearchQueue(HierarchyCommon.HierarchyInfo info)
            {
                this.Owner.dataAccess.SearchDeleteQueue(this.Connection, this.Transaction, this.User.TenantId, info.hierarchyID);
            }
        }

        private sealed class SettingsProviderFactory
        {
            public NorneniaWCF Client;

            /// <summary>
            /// Creates a tenant-level provider limited to the full-text keys and the tenant schema;
            /// this set includes the host, mapping, user and password keys that CreateSearcher
            /// reads.
            /// </summary>
            internal SettingsProvider CreateSettingsProvider(int tenantId)
            {
                return new SettingsProvider(
                    this.Client,
                    UnifyWcf.configuration,
                    SettingsLevel.Tenant,
                    new SettingsName[]
                    {
                        SettingsName.FullTextIndexMapping,
                        SettingsName.FullTextPassword,
                        SettingsName.FullTextHost,
                        SettingsName.FullTextUser,
                        SettingsName.FullTextNumberOfShards,
                        SettingsName.FullTextNumberOfReplicas,
                        SettingsName.FullTextBatchSize,
                        SettingsName.FullTextTimeout,
                        SettingsName.FullTextIndexName,
                        SettingsName.FullTextEnabled,
                        SettingsName.TenantSchema
                    },
                    0,
                    0,
                    0,
                    null);
            }
        }

        private sealed class SettingsResetter
        {
            public string Name16;

            /// <summary>
            /// Resets the setting named Name16 on the provider in the entry; the dictionary key is
            /// not used.
            /// </summary>
            internal void ResetProvider(KeyValuePair<int, SettingsProvider> entry)
            {
                entry.Value.Reset(this.Name16);
            }
        }

        /// <summary>
        /// Builds text for a name and a format list, each wrapped between resource strings and
        /// rendered through ToStringEx.
        /// </summary>
        private sealed class ElementFormatDescriptor
        {
            public string Name6;
            public List<ElementFormatInfo> Formats;

            internal string DescribeName()
            {
                return StringResources.GetString(34640) + Nornenia.Unify.Common.Extensions.ToStringEx((object)this.Name6) + StringResources.GetString(31693);
            }

            internal string DescribeFormats()
            {
                return StringResources.GetString(87420) + Nornenia.Unify.Common.Extensions.ToStringEx((object)this.Formats) + StringResources.GetString(31693);
            }
        }

        private sealed class ElementDescriptionBuilder
        {
            public ElementType Kind;
            public int Page;
            public int Total;
            public List<ElementFormatInfo> Formats;

            /// <summary>
            /// Joins the element kind, page and total, each preceded by its own resource label, and
            /// closes with the same resource string the other describers use.
            /// </summary>
            internal string DescribeElement()
            {
                return StringResources.GetString(87447) + this.Kind.ToString() + StringResources.GetString(87460) + Nornenia.Unify.Common.Extensions.ToStringEx((object)this.Page) + StringResources.GetString(87483) + Nornenia.Unify.Common.Extensions.ToStringEx((object)this.Total) + StringResources.GetString(31693);
            }

            internal string DescribeFormats()
            {
                return StringResources.GetString(87420) + Nornenia.Unify.Common.Extensions.ToStringEx((object)this.Formats) + StringResources.GetString(31693);
            }
        }

        /// <summary>
        /// Same layout as ElementDescriptionBuilder, but for a set of kinds rendered through
        /// ToStringEx instead of a single kind.
        /// </summary>
        private sealed class ElementSetDescriptionBuilder
        {
            public HashSet<ElementType> Kinds;
            public int Page;
            public int Total;
            public List<ElementFormatInfo> Formats;

            internal string DescribeElements()
            {
                return StringResources.GetString(87516) + Nornenia.Unify.Common.Extensions.ToStringEx((object)this.Kinds) + StringResources.GetString(87460) + Nornenia.Unify.Common.Extensions.ToStringEx((object)this.Page) + StringResources.GetString(87483) + Nornenia.Unify.Common.Extensions.ToStringEx((object)this.Total) + StringResources.GetString(31693);
            }

            internal string DescribeFormatList()
            {
                return StringResources.GetString(87420) + Nornenia.Unify.Common.Extensions.ToStringEx((object)this.Formats) + StringResources.GetString(31693);
            }
        }

        /// <summary>
        /// Describes a hierarchy element together with its kind and flag, and separately its
        /// per-format counts.
        /// </summary>
        private sealed class HierarchyElementDescriber
        {
            public HierarchyElement Element;
            public ElementType Kind;
            public bool Flagged;
            public List<ElementFormatInfoWithCount> FormatCounts;

            internal string DescribeHierarchyElement()
            {
                return StringResources.GetString(87531) + Nornenia.Unify.Common.Extensions.ToStringEx((object)this.Element) + StringResources.GetString(87550) + this.Kind.ToString() + StringResources.GetString(87569) + Nornenia.Unify.Common.Extensions.ToStringEx((object)this.Flagged) + StringResources.GetString(31693);
            }

            internal string DescribeFormatCounts()
            {
                return StringResources.GetString(87618) + Nornenia.Unify.Common.Extensions.ToStringEx((object)this.FormatCounts) + StringResources.GetString(31693);
            }
        }

        /// <summary>
        /// Describes a format by name and by its full format object, in two separate strings.
        /// </summary>
        private sealed class ElementFormatDescriber
        {
            public string Name8;
            public ElementFormat Format;

            internal string DescribeName()
            {
                return StringResources.GetString(34640) + Nornenia.Unify.Common.Extensions.ToStringEx((object)this.Name8) + StringResources.GetString(31693);
            }

            internal string DescribeFormat()
            {
                return StringResources.GetString(87645) + Nornenia.Unify.Common.Extensions.ToStringEx((object)this.Format) + StringResources.GetString(31693);
            }
        }

        /// <summary>
        /// Describes a format by its index and by its full format object.
        /// </summary>
        private sealed class ElementIndexDescriber
        {
            public int Index;
            public ElementFormat Format;

            internal string DescribeIndex()
            {
                return StringResources.GetString(87662) + Nornenia.Unify.Common.Extensions.ToStringEx((object)this.Index) + StringResources.GetString(31693);
            }

            internal string DescribeFormat()
            {
                return StringResources.GetString(87645) + Nornenia.Unify.Common.Extensions.ToStringEx((object)this.Format) + StringResources.GetString(31693);
            }
        }

        private sealed class ElementIdFormatter
        {
            public int ElementId;
            public bool Enabled;
            public ElementFormat Format;

            /// <summary>
            /// Formats four arguments into one resource template: a label, the element id, a second
            /// label and the enabled flag, in that order.
            /// </summary>
            internal string FormatDescription()
            {
                return string.Format(StringResources.GetString(87693), new object[] { StringResources.GetString(87734), this.ElementId, StringResources.GetString(87751), this.Enabled });
            }

            internal string DescribeFormat()
            {
                return StringResources.GetString(87645) + Nornenia.Unify.Common.Extensions.ToStringEx((object)this.Format) + StringResources.GetString(31693);
            }
        }
    }
}

/*
 * Turns a recursive search beneath a parent item URI into syndication feed entries for items
 * changed after a given date. The parent URI is stripped of its Eid to set the search scope. When
 * an Eid was present, the query is narrowed to documents under that path. Each result row is
 * mapped into a FulltextItem, with fallbacks for missing values, and rendered through the supplied
 * templates by getModifiedContent. The method is an iterator, so the search runs only when the
 * caller starts enumerating.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel.Syndication;
using Nornenia.API;
using Nornenia.Unify.Common;
using Nornenia.Unify.Common.Search;
using Nornenia.Unify.CommonItemURI;
using NameValue = Nornenia.Unify.CommonItemURI.NameValue;
using DefaultFeedTemplates = Nornenia.Unify.Common.SystemLocalization.DefaultFeedTemplates;
using ItemType = Nornenia.Unify.Common.Search.ItemType;

namespace Nornenia.Unify.WCF {
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed {
        /// <summary>
        /// With the default lastUpdateDate of DateTime.MinValue, the greater-than filter admits any
        /// later date.
        /// </summary>
        IEnumerable<SyndicationItem> getSyndicationItems(
			Dictionary<DefaultFeedTemplates, String> templates,
			string parentUri = null,
			DateTime lastUpdateDate = default(DateTime)
		)
        {
            ItemURI parentItemUri = new ItemURI(parentUri);
            bool hasEid = parentItemUri.HasEid;
            string searchUri = parentUri;
            if (hasEid)
            {
                // A copy is edited rather than parentItemUri itself, because the original Eid is
                // still needed for the path filter further down.
                ItemURI withoutEid = new ItemURI((string)parentItemUri);
                withoutEid.Eid = null;
                searchUri = (string)withoutEid;
            }

            ServerSettings serverSettings = ResourceStrings.NorneniaWcfAccessor.GetUserData(NorneniaWcfService).ServerSettings;

            // Only the first page of up to 1000 rows is requested; rows beyond that are never
            // fetched.
            SearchQuery query = new SearchQuery
            {
                Scope = SearchScope.Recursive,
                CurrentItemUri = searchUri,
                DelStatus = DeletedStatus.NotDeleted,
                Page = 0,
                PageSize = 1000
            };
            query.AddSearchParam(new SearchParam
            {
                CommonName = ResourceStrings.StringLookup.GetString(85330),
                Occurance = SearchOccurance.Must,
                Operator = SearchOperator.GreaterThan,
                ValType = Nornenia.Unify.Common.Search.ValueType.DateTime,
                NodeType = SearchNodeType.Field,
                Values = lastUpdateDate
            });
            // This sorts on the same field as the date filter, descending, so the newest entries
            // are yielded first.
            query.Sorting = new List<SearchSort>
            {
                new SearchSort
                {
                    CommonName = ResourceStrings.StringLookup.GetString(85330),
                    Direction = ListSortDirection.Descending,
                    FieldType = TypeEnum.DateTime,
                    NodeType = SearchNodeType.Field
                }
            };
            // With an Eid, results are limited to Document items whose 39390 field starts with the
            // 65066 prefix followed by the Eid in path format.
            if (hasEid)
            {
                query.AddSearchParam(SearchParam.CreateItemTypeParam(ItemType.Document));
                query.AddSearchParam(new SearchParam
                {
                    CommonName = ResourceStrings.StringLookup.GetString(39390),
                    NodeType = SearchNodeType.Field,
                    Values = string.Concat(ResourceStrings.StringLookup.GetString(65066), parentItemUri.Eid.PathFormat()),
                    ValType = Nornenia.Unify.Common.Search.ValueType.String,
                    Occurance = SearchOccurance.Must,
                    Operator = SearchOperator.StartsWith
                });
            }

            List<string> fields = new List<string>
            {
                ResourceStrings.StringLookup.GetString(39390),
                ResourceStrings.StringLookup.GetString(85355),
                ResourceStrings.StringLookup.GetString(85378),
                ResourceStrings.StringLookup.GetString(85403),
                ResourceStrings.StringLookup.GetString(85424),
                ResourceStrings.StringLookup.GetString(85465),
                ResourceStrings.StringLookup.GetString(85506),
                ResourceStrings.StringLookup.GetString(85549),
                ResourceStrings.StringLookup.GetString(85592),
                ResourceStrings.StringLookup.GetString(85635)
            };

            List<List<NameValue>> results = SearchFreeText(query, fields);
            // A null or empty result yields an empty sequence instead of throwing.
            if (results == null || results.Count <= 0)
                yield break;

            // Tick zero with UTC kind gives the earliest representable date, used when the created
            // date is missing.
            DateTime defaultDate = new DateTime(0L, DateTimeKind.Utc);
            foreach (List<NameValue> row in results)
            {
                FulltextItem item = new FulltextItem();
                item.ItemUri = GetNameValue<string>(row, ResourceStrings.StringLookup.GetString(39390), "");
                // Enum.Parse throws if the stored text is not an ElementType member, which ends
                // the enumeration for the caller; the 85680 lookup is used only when the field is
                // absent.
                item.ItemType = (ElementType)Enum.Parse(typeof(ElementType),
                    GetNameValue<string>(row, ResourceStrings.StringLookup.GetString(85355), ResourceStrings.StringLookup.GetString(85680)));
                item.Name = GetNameValue<string>(row, ResourceStrings.StringLookup.GetString(85378), "");
                item.Breadcrumb = GetNameValue<string>(row, ResourceStrings.StringLookup.GetString(85403), "");
                item.CreatedDate = GetNameValue<DateTime>(row, ResourceStrings.StringLookup.GetString(85424), defaultDate);
                item.CreatedByName = GetNameValue<string>(row, ResourceStrings.StringLookup.GetString(85465), null);
                item.CreatedById = GetNameValue<int>(row, ResourceStrings.StringLookup.GetString(85506), 0);
                // The modified values fall back to the created values already read, so an item
                // with no modification data reports its creation details.
                item.ModifiedDate = GetNameValue<DateTime>(row, ResourceStrings.StringLookup.GetString(85549), item.CreatedDate);
                item.ModifiedByName = GetNameValue<string>(row, ResourceStrings.StringLookup.GetString(85592), item.CreatedByName);
                item.ModifiedById = GetNameValue<int>(row, ResourceStrings.StringLookup.GetString(85635), item.CreatedById);

                // For an empty name, the text after the last slash of the breadcrumb is used:
                // "a/b/c" gives index 3 and the name "c". With no slash, or only a leading one,
                // the name stays empty.
                if (string.IsNullOrEmpty(item.Name))
                {
                    int slashIndex = item.Breadcrumb.LastIndexOf('/');
                    if (slashIndex > 0)
                        item.Name = item.Breadcrumb.Substring(slashIndex + 1);
                }

                string title;
                // getModifiedContent returns the HTML body and supplies the entry title through
                // the out parameter.
                string content = getModifiedContent(templates, item, out title);
                TextSyndicationContent syndicationContent = new TextSyndicationContent(content, TextSyndicationContentKind.Html);
                // ItemUri serves both as the entry id and as the source of the browse link; the
                // DateTime is converted implicitly to DateTimeOffset for the last-updated time.
                SyndicationItem syndicationItem = new SyndicationItem(
                    title,
                    syndicationContent,
                    UriLinkBuilder.BrowseItemUriUri(item.ItemUri),
                    item.ItemUri,
                    item.ModifiedDate);

                // Documents get the 85699 category and every other element type gets 85718, so
                // each entry carries exactly one category.
                if (item.ItemType == ElementType.Document)
                    syndicationItem.Categories.Add(new SyndicationCategory(ResourceStrings.StringLookup.GetString(85699)));
                else
                    syndicationItem.Categories.Add(new SyndicationCategory(ResourceStrings.StringLookup.GetString(85718)));

                yield return syndicationItem;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Unify.Common;
using ItemURI = Nornenia.API.ItemURI;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// Builds the rows of an element list page (UnifyWcf.ElementListGetPage) in the result columns
    /// of the first-level element's format, like the document list rows of UnifyWcf.DocListGetPageWithLinks: the element's
    /// own columns (mapped by common name when its format differs), then the special columns item uri and
    /// item status.
    /// </summary>
    public partial class ElementListResultBuilder : IElementListResultBuilder
    {
        private readonly ISchemaRetriever schemaRetriever;
        // Provider of the channel filter of the EMM module (UnifyWcf.FetchChannelDetail_EMMChannelsFilter).
        // This build has no EMM channels: the provider gives null and no row is filtered by channel.
        private readonly Func<object> channelFilterProvider;

        public ElementListResultBuilder(ISchemaRetriever schemaRetriever, Func<object> channelFilterProvider)
        {
            this.schemaRetriever = schemaRetriever ?? throw new ArgumentNullException(nameof(schemaRetriever));
            this.channelFilterProvider = channelFilterProvider;
        }

        /// <summary>
        /// The element's columns that the result shows, keyed by the result's common names. When the
        /// element has another format than the result, each column is first mapped to the result format's
        /// field of the same common name (and format); columns without such a field are left out, as are
        /// empty keys and null values.
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> BuildElementMapResult(
            IEnumerable<KeyValuePair<string, ColumnValue>> elementProperties,
            ElementFormat elementFormat,
            SchemaMap resultColumns,
            ElementFormat resultElementFormat)
        {
            if (elementProperties == null || resultColumns == null)
                yield break;

            bool sameFormat = elementFormat == null || resultElementFormat == null || elementFormat.Id == resultElementFormat.Id;
            foreach (KeyValuePair<string, ColumnValue> property in elementProperties)
            {
                if (string.IsNullOrEmpty(property.Key) || property.Value == null)
                    continue;

                string column = property.Key;
                if (!sameFormat)
                {
                    ElementFieldViewSettings destination = schemaRetriever.MapElementFieldByCommonName(column, elementFormat, resultElementFormat);
                    if (destination == null || string.IsNullOrEmpty(destination.ColumnName))
                        continue;
                    column = destination.ColumnName;
                }

                if (resultColumns.ContainsColumn(column))
                    yield return new KeyValuePair<string, object>(resultColumns[column], property.Value.Value);
            }
        }

        /// <summary>
        /// The special columns of an element row: the item uri (relative to the listed folder
        /// <paramref name="itemURI"/>) and the item status (the stored status column; share and reference
        /// flags replaced by the user's statuses of the folder, <paramref name="statuses"/>, matched by the
        /// element's short url without share - loaded only for such rows).
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> BuildSpecialRows(
            SchemaMap resultColumns,
            ItemURI itemURI,
            ItemRow element,
            Lazy<Dictionary<string, ItemStatuses>> statuses)
        {
            if (resultColumns == null || element == null)
                yield break;

            if (resultColumns.ContainsColumn(SchemaMap.ITEMURI) && !string.IsNullOrEmpty(element.TextUri))
            {
                ItemURI elementUri = new ItemURI(element.TextUri);
                ItemURI relocated = itemURI == null ? elementUri : LinkUtil.RelocateChilds(itemURI, elementUri);
                yield return new KeyValuePair<string, object>(resultColumns[SchemaMap.ITEMURI], relocated.ShortUrl);
            }

            if (resultColumns.ContainsColumn(SchemaMap.ITEM_STATUS))
            {
                int statusInt = 0;
                if (element.Properties != null
                    && element.Properties.TryGetValue(HierarchyElement.ColumnName(ElementField.Status), out ColumnValue value)
                    && value != null && value.HasValue && value.Value != DBNull.Value)
                {
                    statusInt = Convert.ToInt32(value.Value);
                }

                ItemStatuses itemStatus = (ItemStatuses)statusInt;
                if (statuses != null && !string.IsNullOrEmpty(element.TextUri)
                    && (itemStatus.HasFlag(ItemStatuses.ShareReadonly) || itemStatus.HasFlag(ItemStatuses.ShareReadwrite) || itemStatus.HasFlag(ItemStatuses.ReferenceType)))
                {
                    itemStatus &= ~ItemStatuses.ReferenceType & ~ItemStatuses.ShareReadonly & ~ItemStatuses.ShareReadwrite;
                    ItemURI content = new ItemURI(element.TextUri);
                    content.RemoveShare();
                    if (statuses.Value != null && statuses.Value.TryGetValue(content.ShortUrl, out ItemStatuses status))
                    {
                        itemStatus |= status;
                    }
                    statusInt = (int)itemStatus;
                }

                yield return new KeyValuePair<string, object>(resultColumns[SchemaMap.ITEM_STATUS], statusInt);
            }
        }
    }
}

/*
 * Wraps the service callbacks of a move or copy and turns each (result, error) answer into a plain
 * value. Fetches and moves go through Checked or Done, which log the error, report it through
 * ShowFailure under the options' event and give null. Name and link checks give a (stop, answer)
 * pair instead. MapByCommonName works on a serialized copy, so the caller's document is not
 * changed. The placement rule of VerifyChildTypeIsAllowed rests on a rank per element type, not on
 * a service call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using inPoint.Common;
using Microsoft.Extensions.Logging;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.ServiceModule;
using Nornenia.Unify.Common;

namespace inPoint.Core.API
{
    /// <summary>
    /// Reads, checks and moves of a move/copy over the callbacks. A service call that ends with an
    /// exception is reported with ShowFailure (the API's callbacks throw an ApiException there).
    /// </summary>
    internal partial class ItemValidationUtils : IItemValidationUtils
    {
        private readonly IItemValidationsUtils_Callbacks _callbacks;
        private readonly ItemValidationOptions _options;
        private readonly ILogger _logger;

        public ItemValidationUtils(IItemValidationsUtils_Callbacks callbacks, ItemValidationOptions options, ILogger logger)
        {
            _callbacks = callbacks ?? throw new ArgumentNullException(nameof(callbacks));
            // A null options object falls back to a new ItemValidationOptions, so failures are
            // then reported under its default event.
            _options = options ?? new ItemValidationOptions();
            // The logger may be null, which is why every log call below uses ?.
            _logger = logger;
        }

        /// <summary>
        /// Built anew on each read; it carries the run's FailEvent to ShowFailure so the failure is
        /// filed under that event.
        /// </summary>
        private object Payload => new PampamWebServiceCallbacks.LoggingEvents { loggingEvent = _options.FailEvent };

        /// <summary>
        /// Turns a fetch answer into its result or null: an error is logged as a warning and
        /// reported with its message, while a null result without error is reported as not found,
        /// e.g. what = "Target" gives "Target not found", and the null is passed on.
        /// </summary>
        private T Checked<T>((T result, Exception error) answer, string what) where T : class
        {
            if (answer.error != null)
            {
                _logger?.LogWarning(answer.error, "{What} could not be read", what);
                _callbacks.ShowFailure(what + ": " + answer.error.Message, what, Payload);
                return null;
            }
            if (answer.result == null)
                _callbacks.ShowFailure(what + " not found", what, Payload);
            return answer.result;
        }

        public async Task<HierarchyElement> FetchHierarchyElement(ItemURI itemUri, string what)
            => Checked(await _callbacks.Element_GetAsync((string)itemUri), what);

        public async Task<HierarchyDocument> FetchHierarchyDocument(ItemURI itemUri, string what)
            => Checked(await _callbacks.Document_GetByItemUriAsync((string)itemUri), what);

        public async Task<ElementFormat> FetchElementFormatById(int formatId, string what)
            => Checked(await _callbacks.ElementFormat_GetByIdAsync(formatId), what);

        public HierarchyDocument MapByCommonName(HierarchyDocument document, ElementFormat sourceFormat, ElementFormat targetFormat, ICollection<string> fieldFilter)
        {
            // A null document gives null; otherwise the result is always a copy, left unmapped
            // when either format lacks field view settings.
            if (document == null)
                return null;

            // Values are written into the copy but always read from the original document, so one
            // target write cannot feed a later source read.
            HierarchyDocument mapped = Clone(document);
            if (sourceFormat?.DocumentFieldViewSettings == null || targetFormat?.DocumentFieldViewSettings == null)
                return mapped;

            foreach (DocumentFieldViewSettings target in targetFormat.DocumentFieldViewSettings)
            {
                if (string.IsNullOrEmpty(target.CommonName))
                    continue;
                // The filter is matched case-insensitively; a null filter carries every common
                // name, an empty one carries none.
                if (fieldFilter != null && !fieldFilter.Contains(target.CommonName, StringComparer.OrdinalIgnoreCase))
                    continue;
                // Only the first source field with that common name is used, compared
                // case-insensitively.
                DocumentFieldViewSettings source = sourceFormat.DocumentFieldViewSettings
                    .FirstOrDefault(s => string.Equals(s.CommonName, target.CommonName, StringComparison.OrdinalIgnoreCase));
                // When both formats use the same Field, the copy already holds the value. Example:
                // target Field X named "Amount" and source Field Y named "amount" give mapped[X] =
                // document[Y].
                if (source == null || source.Field == target.Field)
                    continue;
                mapped[target.Field] = document[source.Field];
            }
            return mapped;
        }

        /// <summary>
        /// A DataContractSerializer round trip through memory gives a separate object graph, so
        /// writes to the copy do not reach the caller's document.
        /// </summary>
        private static HierarchyDocument Clone(HierarchyDocument document)
        {
            var serializer = new DataContractSerializer(typeof(HierarchyDocument));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, document);
                // Rewinds before reading, or ReadObject would start at the end of what was just
                // written.
                stream.Position = 0;
                return (HierarchyDocument)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// The parent must rank 1 to 4, the child 2 to 4, and the child's rank may not be below the
        /// parent's. Example: Folder (3) under Area (2) passes and gives false; Area (2) under
        /// Folder (3) fails and gives true.
        /// </summary>
        public bool VerifyChildTypeIsAllowed(ElementType parentType, ElementType childType)
        {
            int parentRank = Rank(parentType);
            int childRank = Rank(childType);
            // Only sites, areas, folders and entries hold elements, and an element may not sit
            // above its parent's level (an area below a folder, a site anywhere).
            bool allowed = parentRank > 0 && childRank > 1 && childRank >= parentRank;
            // Inverted because the interface answers true when the placement must be refused.
            return !allowed;
        }

        /// <summary>
        /// Any type other than the four listed ranks 0, which the rule above refuses both as parent
        /// and as child.
        /// </summary>
        private static int Rank(ElementType type)
        {
            switch (type)
            {
                case ElementType.Site: return 1;
                case ElementType.Area: return 2;
                case ElementType.Folder: return 3;
                case ElementType.Entries: return 4;
                default: return 0;
            }
        }

        /// <summary>
        /// An ItemURI source matches by its URI string and, when it carries an EID, also by that
        /// EID.
        /// </summary>
        public Task<(bool, ItemLink)> VerifyLinkAlreadyExists(ItemURI targetFolder, ItemURI source, string webDavName)
            => VerifyLinkAlreadyExists(targetFolder, l => SameItem(l, (string)source, source?.HasEid == true ? source.Eid?.ToString() : null), webDavName);

        /// <summary>
        /// An EID source matches only by EID.
        /// </summary>
        public Task<(bool, ItemLink)> VerifyLinkAlreadyExists(ItemURI targetFolder, EID source, string webDavName)
            => VerifyLinkAlreadyExists(targetFolder, l => SameItem(l, null, source?.ToString()), webDavName);

        private async Task<(bool, ItemLink)> VerifyLinkAlreadyExists(ItemURI targetFolder, Func<ItemLink, bool> pointsToSource, string webDavName)
        {
            (List<ItemLink> links, Exception error) = await _callbacks.ItemLinks_GetLinksInFolder(targetFolder);
            // A failed read is reported and answered (true, null), so the caller stops as if a
            // link existed but gets no link.
            if (error != null)
            {
                _logger?.LogWarning(error, "Links of {Folder} could not be read ({Name})", (string)targetFolder, webDavName);
                _callbacks.ShowFailure("Links of the target folder could not be read: " + error.Message, "Link", Payload);
                return (true, null);
            }
            // A null list counts as no links and gives (false, null).
            ItemLink existing = links?.FirstOrDefault(pointsToSource);
            return (existing != null, existing);
        }

        /// <summary>
        /// A link matches when either its source or its target end names the item. The EID is tried
        /// before the URI, both case-insensitively, and an empty EID or URI never matches.
        /// </summary>
        private static bool SameItem(ItemLink link, string itemUri, string eid)
        {
            if (link == null)
                return false;
            if (!string.IsNullOrEmpty(eid) && (string.Equals(link.SourceEid, eid, StringComparison.OrdinalIgnoreCase)
                                               || string.Equals(link.TargetEid, eid, StringComparison.OrdinalIgnoreCase)))
                return true;
            return !string.IsNullOrEmpty(itemUri) && (string.Equals(link.SourceItemUri, itemUri, StringComparison.OrdinalIgnoreCase)
                                                      || string.Equals(link.TargetItemUri, itemUri, StringComparison.OrdinalIgnoreCase));
        }

        public async Task<(bool, NameUnique)> CheckUniqueElementName(string webDavName, int formatId, ItemURI targetFolder)
            => NameAnswer(await _callbacks.Element_ValidateNameForCreateAsync(webDavName, (string)targetFolder, formatId), webDavName);

        public async Task<(bool, NameUnique)> CheckUniqueDocumentName(string webDavName, ItemURI targetFolder)
            => NameAnswer(await _callbacks.Document_ValidateNameForCreateAsync(webDavName, (string)targetFolder), webDavName);

        private (bool, NameUnique) NameAnswer((NameUnique result, Exception error) answer, string webDavName)
        {
            // Unlike the fetches, a failed name check is only logged, not reported through
            // ShowFailure; (true, null) tells the caller to stop.
            if (answer.error != null)
            {
                _logger?.LogWarning(answer.error, "Name {Name} could not be checked", webDavName);
                return (true, null);
            }
            NameUnique result = answer.result;
            // Unique when the service gave nothing, or found no item and recommends no other name.
            // Example: for "Report", a recommended "Report (1)" makes it not unique and the answer
            // is returned, while a recommended "report" still counts as unique.
            bool unique = result == null || (string.IsNullOrEmpty(result.FoundItemUri)
                                             && (string.IsNullOrEmpty(result.RecommendedName)
                                                 || string.Equals(result.RecommendedName, webDavName, StringComparison.OrdinalIgnoreCase)));
            // The first item is false in both cases because the check itself worked.
            return (false, unique ? null : result);
        }

        public async Task<string> MoveElement(HierarchyElement source, HierarchyElement target)
            => Done(await _callbacks.Element_MoveAsync(source, target), "Move folder");

        public async Task<string> MoveDocument(HierarchyDocument document, string targetFolderItemUri)
            => Done(await _callbacks.Document_MoveAsync(document, targetFolderItemUri), "Move document");

        public async Task<string> CopyDocument(HierarchyDocument document, string targetFolderItemUri)
            => Done(await _callbacks.Document_CopyAsync(document, targetFolderItemUri), "Copy document");

        /// <summary>
        /// Gives the new item URI of a move or copy, or null after logging the error and reporting
        /// it as "&lt;caption&gt; failed: &lt;message&gt;".
        /// </summary>
        private string Done((string itemUri, Exception error) answer, string caption)
        {
            if (answer.error != null)
            {
                _logger?.LogWarning(answer.error, "{Caption} failed", caption);
                _callbacks.ShowFailure(caption + " failed: " + answer.error.Message, caption, Payload);
                return null;
            }
            return answer.itemUri;
        }
    }
}

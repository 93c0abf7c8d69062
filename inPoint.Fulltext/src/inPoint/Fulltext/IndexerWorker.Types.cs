/*
 * Holds the types that an indexing pass builds and moves around. IndexItemFolder merges an item's
 * inherited parent metadata with its own metadata. SharedDBCommand carries the shared connections,
 * transactions and prepared commands, plus two batches: ItemToIndex documents waiting to be
 * indexed and queue items waiting to be committed. The commit batch is reported ready only once
 * the index batch has been taken. ItemToIndex turns an IndexItem's name/value metadata into a
 * search document, sorting values into typed dictionaries by name suffix. SplittedUri cuts an item
 * URI into parts at its link levels.
 */
using Elasticsearch.Net;
using inPoint.Common;
using inPoint.Fulltext.API;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Unify.Common;
using Nornenia.Unify.CommonItemURI;
using NameValue = Nornenia.API.NameValue;
using Nornenia.Unify.Common.Search;
using Nest;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace inPoint.Fulltext
{
    public partial class IndexerWorker
    {
        private partial class IndexItemFolder
        {
            /// <summary>
            /// Moves MetaDataLast into MetaDataParent, parent entries first, then leaves
            /// MetaDataLast as a new empty list. It first creates IdxItem or either list if
            /// missing. A second call appends nothing and changes nothing.
            /// </summary>
            public void CombineMetaDataSelf()
            {
                if (IdxItem == null)
                    IdxItem = new IndexItem();
                if (IdxItem.MetaDataLast == null)
                    IdxItem.MetaDataLast = new List<NameValue>();
                if (IdxItem.MetaDataParent == null)
                    IdxItem.MetaDataParent = new List<NameValue>();
                // The capacity is the sum of both counts, so the two AddRange calls never grow the
                // list.
                var l = new List<NameValue>(IdxItem.MetaDataParent.Count + IdxItem.MetaDataLast.Count);
                l.AddRange(IdxItem.MetaDataParent);
                l.AddRange(IdxItem.MetaDataLast);
                IdxItem.MetaDataParent = l;
                IdxItem.MetaDataLast = new List<NameValue>();
            }

            /// <summary>
            /// Builds the same parent-then-own list as CombineMetaDataSelf but returns it without
            /// replacing either source list. For example, parent [a, b] and last [c] give [a, b,
            /// c]. Missing objects are still created on IdxItem.
            /// </summary>
            public List<NameValue> CombineMetaData()
            {
                if (IdxItem == null)
                    IdxItem = new IndexItem();
                if (IdxItem.MetaDataLast == null)
                    IdxItem.MetaDataLast = new List<NameValue>();
                if (IdxItem.MetaDataParent == null)
                    IdxItem.MetaDataParent = new List<NameValue>();
                var l = new List<NameValue>(IdxItem.MetaDataParent.Count + IdxItem.MetaDataLast.Count);
                l.AddRange(IdxItem.MetaDataParent);
                l.AddRange(IdxItem.MetaDataLast);
                return l;
            }
        }

        public partial class SharedDBCommand : IDisposable
        {
            /// <summary>
            /// Static, so one archive user is looked up by name on the first GetNorneniaArchive
            /// call of any instance and reused by all later instances.
            /// </summary>
            private static PAUser s_FulltextUser;

            /// <summary>
            /// Cached archive access, created lazily by GetNorneniaArchive and kept for the life of
            /// this object.
            /// </summary>
            public INorneniaArchive _paa;
            public NorneniaDBConnection dbConn;
            public IDbTransaction dbTran;

            public NorneniaDBConnection dbConnArchive;
            public IDbTransaction dbTranArchive;

            /// <summary>
            /// The archive connection and transaction are optional; when the connection is null,
            /// GetNorneniaArchive does not bind a connection to the archive access.
            /// </summary>
            public SharedDBCommand(NorneniaDBConnection dbConnShared, IDbTransaction dbTranShared, NorneniaDBConnection dbConnArchiveShared = null, IDbTransaction dbTranArchiveShared = null)
            {
                dbConn = dbConnShared;
                dbTran = dbTranShared;
                this.dbConnArchive = dbConnArchiveShared;
                this.dbTranArchive = dbTranArchiveShared;
            }

            /// <summary>
            /// Connects only on the first call and caches the result; later calls return the cached
            /// instance whatever archiveId they pass. This means only the first archiveId is used
            /// to bind the shared connection.
            /// </summary>
            public INorneniaArchive GetNorneniaArchive(short archiveId)
            {
                if (_paa == null)
                {
                    if (s_FulltextUser == null)
                    {
                        s_FulltextUser = NorneniaArchiveAccessInt.Single.GetUserByName("sysfulltext@ip");
                    }
                    var paa = NorneniaArchiveAccessInt.Single.ConnectRaw(s_FulltextUser, Environment.MachineName);
                    // Binding the passed connection and transaction makes archive reads run on
                    // that connection for the given archive.
                    if (dbConnArchive != null)
                        paa.SetDbConnection(archiveId, dbConnArchive, dbTranArchive);
                    _paa = paa;
                    return paa;
                }
                return _paa;
            }

            public int hierarchyIdFolder;
            public int hierarchyIdDocument;

            public NorneniaDBCommand getDocumentByMinMax;
            public NorneniaDBCommand getFolder;
            public NorneniaDBCommand updateQItem;
            public NorneniaDBCommand deleteQItem;

            /// <summary>
            /// Queue items with their final status, waiting to be committed; null when nothing is
            /// pending.
            /// </summary>
            public List<QueueItem> itemsToCommit;

            /// <summary>
            /// The current index batch; null between batches, so AddItem can tell that a new batch
            /// starts and reset both counters.
            /// </summary>
            List<ItemToIndex> itemsToIndex;

            /// <summary>
            /// CountDocument counts batch items with body text; CountTotal counts all items added
            /// since the batch began.
            /// </summary>
            public int CountDocument { get; private set; }
            public int CountTotal { get; private set; }

            /// <summary>
            /// Writes the status onto the queue item itself before listing it, so the caller's
            /// object is changed too.
            /// </summary>
            public void AddItemToCommitList(QueueItem qItem,IndexStatus status)
            {
                if (itemsToCommit == null)
                {
                    itemsToCommit = new List<QueueItem>();
                }
                qItem.Status = status;
                itemsToCommit.Add(qItem);
            }

            /// <summary>
            /// True only when no index batch is open and at least one queue item is waiting.
            /// Committing therefore waits until GetAndClear has taken the indexed items.
            /// </summary>
            public bool ShouldBeCommited()
            {
                return itemsToIndex == null && itemsToCommit != null && itemsToCommit.Count > 0;
            }

            /// <summary>
            /// Hands the pending list to the caller and resets the field to null. An empty list is
            /// also returned as null, so callers need only a null check.
            /// </summary>
            public List<QueueItem> GetAndClearItemsForCommit()
            {
                if (itemsToCommit == null)
                    return null;
                var q = itemsToCommit;
                itemsToCommit = null;
                if (q.Count > 0)
                    return q;
                return null;
            }

            /// <summary>
            /// Converts the item right away. For example, three added items of which one has body
            /// text leave CountDocument 1 and CountTotal 3.
            /// </summary>
            public void AddItem(IndexItem item, DateTimeResolution dtResolution)
            {
                if (itemsToIndex == null)
                {
                    itemsToIndex = new List<ItemToIndex>(100);
                    CountDocument = 0;
                    CountTotal = 0;
                }
                var i = new ItemToIndex(item, dtResolution);
                // ItemToIndex sets Body only for non-whitespace body text, so this counts items
                // that carry text.
                if (!string.IsNullOrEmpty(i.Body))
                    CountDocument++;
                CountTotal++;
                itemsToIndex.Add(i);
            }

            /// <summary>
            /// Takes the batch and resets the counters. It returns null both when no batch exists
            /// and when the batch is empty.
            /// </summary>
            public List<ItemToIndex> GetAndClear()
            {
                if (itemsToIndex == null)
                    return null;
                var l = itemsToIndex;
                itemsToIndex = null;
                CountDocument = 0;
                CountTotal = 0;
                if (l.Count > 0)
                    return l;
                return null;
            }

            /// <summary>
            /// Disposes only the four prepared commands and nulls each one, so a second call does
            /// nothing. Connections, transactions and the archive access are left untouched.
            /// </summary>
            public void Dispose()
            {
                if (getDocumentByMinMax != null)
                {
                    getDocumentByMinMax.Dispose();
                    getDocumentByMinMax = null;
                }
                if (getFolder != null)
                {
                    getFolder.Dispose();
                    getFolder = null;
                }
                if (updateQItem != null)
                {
                    updateQItem.Dispose();
                    updateQItem = null;
                }
                if (deleteQItem != null)
                {
                    deleteQItem.Dispose();
                    deleteQItem = null;
                }
            }
        }

        /// <summary>
        /// Cuts a URI into a sequence of parts, one for the path before the first link level and
        /// one per link target. Each part records how many of its trailing levels belong to the
        /// original path.
        /// </summary>
        public class SplittedUri
        {
            /// <summary>
            /// A full URI plus how many of its last levels are visible as part of the split path.
            /// </summary>
            public class UriPart
            {
                public UriPart(string fullUri,int visibleLevels=-1) : this(new ItemURI(fullUri),visibleLevels)
                {
                }
                /// <summary>
                /// The default of -1, or any negative value, makes all levels visible.
                /// </summary>
                public UriPart(ItemURI fullUri, int visibleLevels = -1)
                {
                    FullUri = fullUri;
                    VisibleLevels = visibleLevels > -1 ? visibleLevels : FullUri.GetLevelCount();
                }
                public ItemURI FullUri { get; }
                public int VisibleLevels { get; }
                /// <summary>
                /// Index of the first visible level; for example, 5 levels with 2 visible give 3.
                /// </summary>
                public int VisibleStart
                {
                    get { return FullUri.GetLevelCount() - VisibleLevels; }
                }
                /// <summary>
                /// Joins only the visible levels with the URI's level delimiter, starting at
                /// VisibleStart.
                /// </summary>
                public override string ToString()
                {
                    var r = new StringBuilder();
                    var vs = VisibleStart;
                    for (int i = 0; i < VisibleLevels; i++)
                    {
                        if (r.Length > 0)
                            r.Append(FullUri.LevelDelimiter);
                        r.Append(FullUri.Hierarchy.Levels[i + vs]);
                    }

                    return $"Full: {FullUri} Visible: {r} - VisibleLevels: {VisibleLevels} ";
                }
            }
            public SplittedUri(ItemURI uri)
            {
                FullUri = uri;
                var levels = uri.Hierarchy.Levels;
                // FindIndex gives -1 when no level is a link, and 0 when the first level is one;
                // both cases take the unsplit branch.
                var startOfLinkLevel = levels.FindIndex(l => l.IsLink);
                if (startOfLinkLevel <= 0)
                {
                    // Without an element link the URI stays whole. With one, the second part is
                    // the linked element's URI with 0 visible levels.
                    if (uri.EidLink == null)
                        Parts = new UriPart[] { new UriPart(uri) };
                    else
                        Parts = new UriPart[] { new UriPart(uri.ShortItemUrl), new UriPart(uri.EidLink.GetLinkItemUri(), 0) };
                    return;
                }
                levels[startOfLinkLevel].TryGetLinkEntry();
                var restUri = uri.GetUri(startOfLinkLevel);
                var l = new List<UriPart>() { new UriPart(restUri) };
                var e = levels[startOfLinkLevel].GetLinkItemUri();
                // Counts visible levels of the current part, starting at 1 for the link level
                // itself. For levels [A, L1, B, C, L2, D], L2 closes L1's target with 3 visible
                // levels (L1, B, C), and the loop ends with L2's target holding 2 (L2, D).
                int vl = 1;
                for (int i = startOfLinkLevel + 1; i < levels.Count; i++)
                {
                    if (levels[i].IsLink)
                    {
                        levels[i].TryGetLinkEntry();
                        l.Add(new UriPart(e, vl));
                        e = levels[i].GetLinkItemUri();
                        vl = 0;
                    }
                    else
                    {
                        // Non-link levels after a link are appended to the current link target's
                        // hierarchy, so that target URI grows to mirror the path below the link.
                        e.Hierarchy.Levels.Add(levels[i]);
                    }
                    vl++;
                }

                // The last open part is always added. An element link adds one more part with 0
                // visible levels, while a plain element id is copied onto the last target first.
                if (uri.EidLink != null)
                {
                    l.Add(new UriPart(e, vl));
                    l.Add(new UriPart(uri.EidLink.GetLinkItemUri(), 0));
                }
                else if (uri.HasEid)
                {
                    e.Eid = uri.Eid;
                    l.Add(new UriPart(e, vl));
                }
                else
                {
                    l.Add(new UriPart(e, vl));
                }

                Parts = l.ToArray();
            }
            public UriPart[] Parts { get; }
            public ItemURI FullUri { get; }

            public int Count { get { return Parts.Length; } }
        }

        /// <summary>
        /// Search document built from one IndexItem, with ItemUri as its id.
        /// </summary>
        [ElasticsearchType(IdProperty = "ItemUri", RelationName = "inPoint")]
        public class ItemToIndex
        {
            /// <summary>
            /// The lookbehind keeps '#' out of the match; a tag needs an ASCII letter plus at least
            /// two word characters. For example, "#abc1 #ab" yields only "abc1".
            /// </summary>
            private static Regex fetchHashtags = new Regex(@"(?<=#)[a-zA-Z]\w{2,}", RegexOptions.Compiled);
            /// <summary>
            /// Leaves every dictionary empty but non-null, because the property initializers still
            /// run.
            /// </summary>
            public ItemToIndex()
            {
            }

            [Text(Analyzer = "analyzer_itemuri")]
            public string ItemUri { get; set; }
            public int[] AllowedUsers { get; set; }
            public int[] AllowedGroups { get; set; }
            [Number(NumberType.Integer, Store = false, Index = true)]
            public int AclId { get; set; }
            [Text(Store = false)]
            public string Body { get; set; }

            [Text(Store = true, Index = false)]
            public string Breadcrumb { get; set; }

            [Text(Store = true,Index=false)]
            public string ElementType { get; set; }
            /// <summary>
            /// Returns null when the stored name is unset or does not parse as an enum value.
            /// </summary>
            public ElementType? GetElementType()
            {
                if (ElementType == null)
                    return null;
                if (Enum.TryParse<ElementType>(ElementType, out var et))
                    return et;
                return null;
            }

            /// <summary>
            /// Same as GetElementType, applied to the ItemType string.
            /// </summary>
            public ItemType? GetItemType()
            {
                if (ItemType == null)
                    return null;
                if (Enum.TryParse<ItemType>(ItemType, out var itt))
                    return itt;
                return null;
            }

            [Number(NumberType.Integer, Store = true)]
            public int FormatId { get; set; }

            [Keyword(Store = true)]
            public string IndexStatus { get; set; }
            [Keyword(Store = true)]
            public string ShareName { get; set; }
            
            [Keyword(Store = true)]
            public string ItemType { get; set; }

            [Boolean(Store=true)]
            public bool Deleted { get; set; }

            [Keyword()]
            public List<string> Hashtags { get; set; }
            [Keyword()]
            public List<string> AllHashtags { get; set; }
            [Keyword( Index=true, Store=false)]
            public List<string> FileHashes { get; set; }

            [Number(NumberType.Integer, Store = false, Index = true)]
            public int? BrowseGroup { get; set; }

            [Number(NumberType.Integer, Store = false, Index = true)]
            public List<int> LinkId { get; set; }

            // Strings from metadata
            public Dictionary<string, List<string>> Strings { get; set; } = new Dictionary<string, List<string>>();
            // Dates from metadata truncated to the second
            public Dictionary<string, List<DateTime>> DatesOrg { get; set; } = new Dictionary<string, List<DateTime>>();
            // Dates for the element (this have cutoff by resolution of the model, else the aggregated Dictionary gets to large)
            public Dictionary<string, List<DateTime>> DatesSearch { get; set; } = new Dictionary<string, List<DateTime>>();
            // Decimals: float, double, decimal, int, long...
            public Dictionary<string, List<Decimal>> Decimals { get; set; } = new Dictionary<string, List<Decimal>>();

            // All Metadata entity values
            public Dictionary<string, List<string>> AllStrings { get; set; } = new Dictionary<string, List<string>>();
            // Dates from all entities: sortable dates
            public Dictionary<string, List<DateTime>> AllDatesSearch { get; set; } = new Dictionary<string, List<DateTime>>();
            // Decimals: float, double, decimal, int, long...
            public Dictionary<string, List<Decimal>> AllDecimals { get; set; } = new Dictionary<string, List<Decimal>>();

            public Dictionary<string, List<GeoLocation>> AllGeoPoint { get; set; } = new Dictionary<string, List<GeoLocation>>();
            public Dictionary<string, List<GeoLocation>> GeoPoint { get; set; } = new Dictionary<string, List<GeoLocation>>();

            public Dictionary<string, List<PolygonGeoShape>> AllGeoArea { get; set; } = new Dictionary<string, List<PolygonGeoShape>>();
            public Dictionary<string, List<PolygonGeoShape>> GeoArea { get; set; } = new Dictionary<string, List<PolygonGeoShape>>();

            public Dictionary<string, List<string>> GeoRaster { get; set; } = new Dictionary<string, List<string>>();
            public Dictionary<string, List<string>> AllGeoRaster { get; set; } = new Dictionary<string, List<string>>();

            /// <summary>
            /// Keeps each key's list free of duplicates, compared with Equals through a linear
            /// IndexOf scan. A missing key gets a new one-element list.
            /// </summary>
            private static void Append<T>(Dictionary<string, List<T>> dict, string key, T value)
            {
                if (dict.TryGetValue(key, out var v))
                {
                    if (v.IndexOf(value) < 0)
                        v.Add(value);
                }
                else
                {
                    v = new List<T>() { value };
                    dict.Add(key, v);
                }
            }

            /// <summary>
            /// Used for inherited metadata, whose tags count only toward AllHashtags.
            /// </summary>
            internal void AppendHashTags(HashSet<string> tags, string data)
            {
                foreach (Match m in fetchHashtags.Matches(data))
                    tags.Add(m.Value);
            }

            /// <summary>
            /// Used for the item's own text, whose tags go into both the all and the leaf sets.
            /// </summary>
            internal void AppendHashTags(HashSet<string> allTags, HashSet<string> leafTags, string data)
            {
                foreach (Match m in fetchHashtags.Matches(data))
                {
                    allTags.Add(m.Value);
                    leafTags.Add(m.Value);
                }
            }

            /// <summary>
            /// Expects exactly "latitude,longitude" parsed in invariant culture; for example,
            /// "48.2,16.37" gives 48.2 and 16.37. A null or empty string, a part count other than
            /// two, or an unparsable number each throw ArgumentException.
            /// </summary>
            private static void SplitLocationFromString(string latLong,out double latitude,out double longitude)
            {
                if (string.IsNullOrEmpty(latLong))
                    throw new ArgumentException("Invalid argument: null or empty latLong='" + latLong + "' is not allowed!");
                var l2 = latLong.Split(new[] { ',' });
                if (l2.Length != 2)
                    throw new ArgumentException("Invalid argument: string must be in the form of 'latitude,longitude' (" + latLong + ")!");
                if (!Double.TryParse(l2[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out latitude))
                    throw new ArgumentException("Invalid argument: Invalid latitude value (" + latLong + ")!");
                if (!Double.TryParse(l2[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out longitude))
                    throw new ArgumentException("Invalid argument: Invalid longitude value (" + latLong + ")!");
            }
            private static GeoLocation LocationFromString(string latLong)
            {
                double latitude, longitude;
                SplitLocationFromString(latLong,out latitude, out longitude);
                return new GeoLocation(latitude, longitude);
            }

            private static GeoCoordinate CoordFromString(string latLong)
            {
                double latitude, longitude;
                SplitLocationFromString(latLong, out latitude, out longitude);
                return new GeoCoordinate(latitude, longitude);
            }

            /// <summary>
            /// Points are separated by ';'. The ring is closed by appending the first point when
            /// the last one differs, and at least 4 coordinates must remain after closing. For
            /// example, "0,0;0,1;1,1" becomes 4 points and passes, while "0,0;0,1" becomes 3 and
            /// throws.
            /// </summary>
            private static IEnumerable<GeoCoordinate> PolyCoordFromString(string latLongList)
            {
                if (string.IsNullOrEmpty(latLongList))
                    throw new ArgumentException("Invalid argument: null or empty latLongList='" + latLongList + "' is not allowed!");
                var l3 = latLongList.Split(new[] { ';' }).Select(x => CoordFromString(x)).ToList();
                var start = l3[0];
                var end = l3[l3.Count - 1];
                if (start.Latitude != end.Latitude || start.Longitude != end.Longitude)
                    l3.Add(start);
                if (l3.Count < 4)
                    throw new ArgumentException($"Invalid argument: the list of points must be a at least a triangle (points found: {l3.Count - 1}, in '{latLongList}')!");

                return l3;
            }

            private static PolygonGeoShape PolyShapeFromString(string latLongList)
            {
                var l = PolyCoordFromString(latLongList);
                return new PolygonGeoShape(new List<IEnumerable<GeoCoordinate>> { l});
            }

            /// <summary>
            /// A case-insensitive "link" substring at a position after 0 gates the URI parse;
            /// otherwise null is returned. The result holds the link id of each link level whose
            /// entry resolves, plus the element link's id. It can be an empty list.
            /// </summary>
            public static List<int> GetLinkIds(string itemUri)
            {
                if (itemUri?.IndexOf("link",StringComparison.InvariantCultureIgnoreCase) > 0)
                {
                    var r = new List<int>();
                    var uri = new ItemURI(itemUri);
                    foreach (var l in uri.Hierarchy.Levels)
                        if (l.IsLink)
                        {
                            var ll = l.TryGetLinkEntry();
                            if (ll != null)
                                r.Add(ll.LinkId);
                        }
                    if (uri.EidLink != null)
                        r.Add(uri.EidLink.LinkId);
                    return r;
                }
                return null;
            }
            /// <summary>
            /// Parent metadata is read first and feeds only the All collections and AllHashtags;
            /// own metadata then sets the reserved properties and both leaf and All collections.
            /// Hashtags (l3) collects tags from own metadata and body text, while AllHashtags (l4)
            /// collects tags from everything.
            /// </summary>
            public ItemToIndex(IndexItem item, DateTimeResolution dtResolution)
            {
                ItemUri = item.ItemUri;
                var l3 = new HashSet<string>();
                var l4 = new HashSet<string>();
                Deleted = false;
                foreach (var md in item.MetaDataParent)
                {
                    if (md.Name == "deleted")
                    {
                        // Inherited "deleted" counts as set when its integer value is above 0.
                        // Deleted is only ever switched on, never back off.
                        if (Convert.ToInt32(md.Value) > 0)
                            Deleted = true;
                    }
                    else if (md.Name == "shareName")
                        ShareName = md.Value.ToString();
                    else
                        AddIndexItem(dtResolution, l4, l3, md, false);
                }
                // Reserved names map straight to properties. The direct (int) casts throw when the
                // boxed value has another type, while the 'as' conversions yield null instead.
                foreach (var md in item.MetaDataLast)
                {
                    if (md.Name == "body")
                    {
                        var bodytext = md.Value as string;
                        if (!string.IsNullOrWhiteSpace(bodytext))
                        {
                            Body = bodytext;
                            AppendHashTags(l4, l3, bodytext);
                        }
                    }
                    else if (md.Name == "allowedUsers")
                        AllowedUsers = md.Value as Int32[];
                    else if (md.Name == "allowedGroups")
                        AllowedGroups = md.Value as Int32[];
                    else if (md.Name == "aclId")
                        AclId = (int)md.Value;
                    else if (md.Name == "itemType")
                        ItemType = md.Value.ToString();
                    else if (md.Name == "formatId")
                        FormatId = (int)md.Value;
                    else if (md.Name == "elementType")
                        ElementType = md.Value.ToString();
                    else if (md.Name == "breadcrumb")
                        Breadcrumb = md.Value.ToString();
                    else if (md.Name == "shareName")
                        ShareName = md.Value.ToString();
                    else if (md.Name == "indexStatus")
                        IndexStatus = md.Value.ToString();
                    else if (md.Name == "fileHashes")
                        FileHashes = md.Value as List<string>;
                    else if (md.Name == "browseGroup")
                        BrowseGroup = (int)md.Value;
                    else if (md.Name == "deleted")
                    {
                        // Own "deleted" is read as a boolean, unlike the inherited entry, which is
                        // read as an integer.
                        if (Convert.ToBoolean(md.Value))
                            Deleted = true;
                    }
                    else
                        AddIndexItem(dtResolution, l4, l3, md, true);
                }

                // Computed from the URI string, not from metadata.
                LinkId = GetLinkIds(ItemUri);

                // Empty dictionaries are replaced by null, so the document carries null instead of
                // empty maps. An empty LinkId list is left as is; Trim nulls that one.
                if (Strings?.Count == 0) Strings = null;
                if (DatesSearch?.Count == 0) DatesSearch = null;
                if (DatesOrg?.Count == 0) DatesOrg = null;
                if (Decimals?.Count == 0) Decimals = null;
                if (AllStrings?.Count == 0) AllStrings = null;
                if (AllDatesSearch?.Count == 0) AllDatesSearch = null;
                if (AllDecimals?.Count == 0) AllDecimals = null;
                if (AllGeoPoint?.Count == 0) AllGeoPoint = null;
                if (GeoPoint?.Count == 0) GeoPoint = null;
                if (AllGeoArea?.Count == 0) AllGeoArea = null;
                if (GeoArea?.Count == 0) GeoArea = null;
                if (AllGeoRaster?.Count == 0) AllGeoRaster = null;
                if (GeoRaster?.Count == 0) GeoRaster = null;
                if (l3.Count == 0) Hashtags = null; else Hashtags = l3.ToList();
                if (l4.Count == 0) AllHashtags = null; else AllHashtags = l4.ToList();
            }

            /// <summary>
            /// Routes a value by the suffix of its name and strips the suffix plus the character
            /// just before it. For example, "price_Decimal" (13 chars) minus 8 gives "price".
            /// forLeaf is true only for the item's own metadata.
            /// </summary>
            private void AddIndexItem(DateTimeResolution dtResolution, HashSet<string> hashtagsAll, HashSet<string> hashtagsLeaf, NameValue md,bool forLeaf)
            {
                if (md.Name.EndsWith("String"))
                {
                    // A string array adds each element separately; any other value is cast to
                    // string, which throws for non-string values.
                    if (md.Value is string[] sArray)
                    {
                        foreach (var s in sArray)
                        {
                            AppendStringValue(hashtagsAll, hashtagsLeaf, md, forLeaf, s);
                        }
                    }
                    else
                    {
                        var tVal = (string)(md.Value);
                        AppendStringValue(hashtagsAll, hashtagsLeaf, md, forLeaf, tVal);
                    }
                }
                if (md.Name.EndsWith("DateTime"))
                {
                    // The cast throws when the value is not a DateTime.
                    var dataVal = (DateTime)(md.Value);
                    var fieldName = md.Name.Remove(md.Name.Length - 9);
                    var dateVal = dataVal.TruncateToSecond();
                    // The original value is truncated to the second and kept only in DatesOrg for
                    // leaf values; the search dictionaries get the value truncated to the
                    // resolution passed in.
                    var dateValTruncated = dataVal.Truncate(dtResolution);
                    if (forLeaf)
                    {
                        Append(DatesOrg, fieldName, dateVal);
                        Append(DatesSearch, fieldName, dateValTruncated);
                    }
                    Append(AllDatesSearch, fieldName, dateValTruncated);
                }
                if (md.Name.EndsWith("Decimal"))
                {
                    var dataVal = Convert.ToDecimal(md.Value);
                    var fieldName = md.Name.Remove(md.Name.Length - 8);
                    if (forLeaf)
                        Append(Decimals, fieldName, dataVal);
                    Append(AllDecimals, fieldName, dataVal);
                }
                if (md.Name.EndsWith("GeoPoint"))
                {
                    // Accepts a GeoLocation object or a "lat,long" string; any other type reaches
                    // the parser as null and throws.
                    var vval = md.Value as GeoLocation ?? LocationFromString(md.Value as string);
                    var fieldName = md.Name.Remove(md.Name.Length - 9);
                    if (forLeaf)
                        Append(GeoPoint, fieldName, vval);
                    Append(AllGeoPoint, fieldName, vval);
                }
                if (md.Name.EndsWith("GeoArea"))
                {
                    // Accepts a polygon object or a ';'-separated point list; any other type
                    // throws in PolyCoordFromString.
                    var vval = md.Value as PolygonGeoShape ?? PolyShapeFromString(md.Value as string);
                    var fieldName = md.Name.Remove(md.Name.Length - 8);
                    if (forLeaf)
                        Append(GeoArea, fieldName, vval);
                    Append(AllGeoArea, fieldName, vval);
                }
                if (md.Name.EndsWith("GeoRaster"))
                {
                    var fieldName = md.Name.Remove(md.Name.Length - 10);
                    // Raster values are stored as given, whether a single string or each element
                    // of a string array.
                    if (md.Value is string[] sArray)
                    {
                        foreach (var s in sArray)
                        {
                            if (forLeaf)
                                Append(GeoRaster, fieldName, s);
                            Append(AllGeoRaster, fieldName, s);
                        }
                    }
                    else
                    {
                        var vval = (string)(md.Value);
                        if (forLeaf)
                            Append(GeoRaster, fieldName, vval);
                        Append(AllGeoRaster, fieldName, vval);
                    }
                }
            }

            /// <summary>
            /// Null or whitespace-only values are skipped entirely, including for hashtags.
            /// </summary>
            private void AppendStringValue(HashSet<string> allTags, HashSet<string> leafTags, NameValue md, bool forLeaf, string val)
            {
                if (!string.IsNullOrWhiteSpace(val))
                {
                    var fieldName = md.Name.Remove(md.Name.Length - 7);
                    if (forLeaf)
                    {
                        Append(Strings, fieldName, val);
                        Append(AllStrings, fieldName, val);
                        // Local child hashtags for all the metadatas in this element
                        AppendHashTags(allTags,leafTags, val);
                    }
                    else
                    {
                        Append(AllStrings, fieldName, val);
                        // All child hashtags for all the metadatas in this element
                        AppendHashTags(allTags, val);
                    }
                }
            }

            public override string ToString()
            {
                return "ItemToIndex: " + ItemType + ": " + IndexStatus +": " + ItemUri;
            }

            /// <summary>
            /// Nulls empty collections again, including LinkId and both hashtag lists, which the
            /// constructor does not check this way. It can run after the document has been changed
            /// later.
            /// </summary>
            internal void Trim()
            {
                if (LinkId?.Count == 0) LinkId = null;
                if (Strings?.Count == 0) Strings = null;
                if (DatesSearch?.Count == 0) DatesSearch = null;
                if (DatesOrg?.Count == 0) DatesOrg = null;
                if (Decimals?.Count == 0) Decimals = null;
                if (AllStrings?.Count == 0) AllStrings = null;
                if (AllDatesSearch?.Count == 0) AllDatesSearch = null;
                if (AllDecimals?.Count == 0) AllDecimals = null;
                if (AllGeoPoint?.Count == 0) AllGeoPoint = null;
                if (GeoPoint?.Count == 0) GeoPoint = null;
                if (AllGeoArea?.Count == 0) AllGeoArea = null;
                if (GeoArea?.Count == 0) GeoArea = null;
                if (Hashtags?.Count == 0) Hashtags = null;
                if (AllHashtags?.Count == 0) AllHashtags = null;
            }
        }
    }
}

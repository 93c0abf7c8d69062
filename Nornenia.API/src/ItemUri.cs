using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Runtime.Serialization;
using System.ServiceModel;
using Nornenia.Archive.API;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Text;
using Nornenia.Archive;

namespace Nornenia.API
{
    /// <summary>
    /// Reference to a nornenia hierarchy to display the items structure.
    /// </summary>
    [Serializable]
    [KnownType(typeof(DBNull))]
    [DataContract]
    public partial class ItemURI : IUri
    {
        #region fields

        /// <summary>
        /// The module is the scheme prefix used when parsing and writing. It is reset to "nornenia-item"
        /// whenever ToString finds it empty.
        /// </summary>
        protected string module;
        /// <summary>
        /// Written as the "hierarchy" parameter. The int constructors reject 0, but the property
        /// setter, the string parser and the static factories accept it. A freshly built URI or a
        /// folder-style name leaves it 0.
        /// </summary>
        protected int hierarchyID;
        /// <summary>
        /// These three are written as "share=hierarchy|level|id" only when IsShare holds. IsShare
        /// throws when any of them is non-zero while the share hierarchy or share level id is zero,
        /// and ToString then throws as well.
        /// </summary>
        private int shareHierarchyId;
        private int shareLevelId;
        private int shareId;
        /// <summary>
        /// Set to an empty tree by the default constructor. It is replaced wholesale when a path
        /// parameter is parsed or when HierarchyPath or Hierarchy is set.
        /// </summary>
        protected HierarchyTree hierarchy;

        /// <summary>
        /// A non-zero workflowId turns this into a workflow URI. ToString then writes only
        /// "wf=workflowId|taskId" and leaves out the hierarchy and the path.
        /// </summary>
        private int workflowId;
        private int taskId;

        #region Search

        /// <summary>
        /// Non-zero marks a search form URI. It is written as "sf=id" after the hierarchy and share
        /// parameters, and the path parameter still follows.
        /// </summary>
        private int searchFormId;

        #endregion Search

        #region Desk

        /// <summary>
        /// When true, ToString writes only the bare key "desc" after the scheme, followed by any
        /// EID, and ignores workflow and path.
        /// </summary>
        private bool isDesk;

        #endregion Desk

        #region EidLink
        /// <summary>
        /// The property setters keep this in step with eid. Setting EidLink also sets eid to the
        /// link's EID, and setting Eid clears the link.
        /// </summary>
        private LinkDocEntry eidLink;
        #endregion EidLink

        #region Eid

        private Archive.EID eid;
        /// <summary>
        /// Written as the "version" parameter only when it is greater than 0 and an EID or EID link
        /// is being written.
        /// </summary>
        private int eidVersion = 0;

        #endregion Eid

        #endregion fields

        #region .ctor

        /// <summary>
        /// Every other constructor chains here. The string parser depends on that, because it
        /// matches the prefix against module.
        /// </summary>
        public ItemURI()
        {
            module = "nornenia-item";
            hierarchy = new HierarchyTree();
        }

        public ItemURI(int hierarchyId)
            : this()
        {
            // Only 0 is rejected, so negative ids pass.
            if (hierarchyId == 0)
                throw new ArgumentException("Hierarchy ID 0 not valid.");
            hierarchyID = hierarchyId;
        }

        public ItemURI(int hierarchyId, int shareHierarchyId, int shareLevelId, int shareId)
            : this(hierarchyId)
        {
            // shareId itself may be 0. Only the share hierarchy and level ids are required, the
            // same pair that IsShare needs to return true.
            if (hierarchyId == 0 || shareHierarchyId == 0 || shareLevelId == 0)
                throw new ArgumentException("Hierarchy ID 0 not valid.");
            this.shareHierarchyId = shareHierarchyId;
            this.shareLevelId = shareLevelId;
            this.shareId = shareId;
        }

        /// <summary>
        /// A null key list means any key the parser does not recognise makes it throw.
        /// </summary>
        public ItemURI(string url)
            : this(url, (string[])null)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="url"></param>
        /// <param name="allowedKeys">allowed uri keys that should not cause an argument exception</param>
        public ItemURI(string url, string[] allowedKeys)
            : this()
        {
            // Every failure inside the try is rethrown by the catch as an ArgumentException with
            // the original as inner exception. That includes FormatException or OverflowException
            // from Convert.ToInt32 and an index error from a short share or workflow value, so
            // callers need to catch only ArgumentException.
            try
            {
                // folder structure?
                if (string.IsNullOrEmpty(url) ||
                    url.Equals("ftpfolder") ||
                    url.Equals("folder") ||
                    url.Equals("workflowlist") ||
                    url.Equals("deleted"))
                    return;
                // The prefix is compared with module, which this() set to "nornenia-item",
                // ignoring case, and it must start at index 0.
                if (url.IndexOf(module, StringComparison.InvariantCultureIgnoreCase) != 0)
                    throw new ArgumentException("URI '" + url + "' does not start with nornenia-item://");
                // remove prefix
                url = url.Replace("://", "");
                string[] urlParts = url.Substring(module.Length).Split(PARAM_SEPARATOR);
                // path collects levelpages and pageNumber collects kidpage. Both are read only
                // when the path key is met, so they must come before path, which is the order
                // ToString writes them. If they come after it, the tree keeps no pages and a kid
                // page of 0.
                string path = null;
                int pageNumber = 0;
                bool corrected = true;

                for (var i = 0; i < urlParts.Length; i++)
                {
                    // Reset for each part. Only the share, workflow and allowed-key branches read
                    // it.
                    corrected = true;
                    // Each part must split into exactly one key and one value. A value containing
                    // "=" is therefore rejected. Only the desk key stands alone, as ToString writes
                    // it.
                    string[] entry = urlParts[i].Split('=');
                    if (entry.Length == 1 && string.Equals(entry[0], PARAM_DESK, StringComparison.InvariantCultureIgnoreCase))
                        entry = new string[] { entry[0], bool.TrueString };
                    if (entry.Length != 2)
                        throw new ArgumentException("URI '" + url + "' does not start with nornenia-item://");
                    string key = entry[0];
                    string value = entry[1];

                    if (string.Equals(key, PARAM_HIERARCHY, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Goes through the property, so "hierarchy=0" is accepted here even though
                        // ItemURI(int) rejects 0.
                        this.HierarchyID = Convert.ToInt32(value);
                        continue;
                    }
                    if (string.Equals(key, PARAM_LEVELPAGES, StringComparison.InvariantCultureIgnoreCase))
                    {
                        path = value;
                        continue;
                    }
                    if (string.Equals(key, PARAM_PATH, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Example: "levelpages=1,2@kidpage=3@path=3$7|4$9" gives two levels, level
                        // pages [1,2] and kid page 3.
                        this.hierarchy = new HierarchyTree(value, path, pageNumber);
                        continue;
                    }
                    if (string.Equals(key, PARAM_EID, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The Eid setter clears an eidLink that was already parsed, and the
                        // EidLink setter overwrites eid. Whichever of eid and eidLink comes last
                        // in the text decides the final state.
                        this.Eid = new Archive.EID(value);
                        continue;
                    }
                    if (string.Equals(key, PARAM_EIDLINK, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.EidLink = LinkDocEntry.Parse(value, false);
                        continue;
                    }
                    if (string.Equals(key, PARAM_VERSION, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.EidVersion = Convert.ToInt32(value);
                        continue;
                    }

                    if (string.Equals(key, PARAM_SHARE, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Expects three pipe-separated numbers, as in "share=2|3|4". Fewer pieces
                        // index past the array and end in the catch; extra pieces are ignored.
                        string[] shareParam = value.Split(_pipeSeparatorChar);
                        corrected = int.TryParse(shareParam[0], out this.shareHierarchyId);
                        if (corrected)
                        {
                            corrected = int.TryParse(shareParam[1], out this.shareLevelId);
                            if (corrected)
                                corrected = int.TryParse(shareParam[2], out this.shareId);
                        }
                        if (!corrected)
                            throw new ArgumentException(string.Format("Share parameter found but not parsable in {0}!", url));
                        continue;
                    }

                    if (string.Equals(key, PARAM_WORKFLOW, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Expects "wf=12|3". A workflow id that is 0 or not a number leaves
                        // workflowId at 0 and throws. A missing task part ends in the catch, while
                        // a task id of 0 is accepted.
                        string[] wfParam = value.Split(_pipeSeparatorChar);
                        corrected = int.TryParse(wfParam[0], out this.workflowId);
                        corrected = workflowId != 0;
                        if (corrected)
                        {
                            corrected = int.TryParse(wfParam[1], out this.taskId);
                        }
                        if (!corrected)
                            throw new ArgumentException(string.Format("Workflow Task parameter found but not parsable in {0}!", url));
                        continue;
                    }

                    if (string.Equals(key, PARAM_SEARCH, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // An empty value or 0 throws, and a non-numeric value fails in Convert and
                        // is rewrapped by the catch.
                        this.searchFormId = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
                        if (this.searchFormId == 0)
                            throw new ArgumentException(string.Format("Search parameter found but not parsable in {0}!", url));
                        continue;
                    }

                    if (string.Equals(key, PARAM_DESK, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Desk is set by any non-empty value or by the bare key "desc", as ToString
                        // writes it. An empty value, as in "desc=", leaves it false.
                        this.isDesk = string.IsNullOrEmpty(value) ? false : true;
                        continue;
                    }
                    if (string.Equals(key, PARAM_KIDPAGE, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // "kidpage=" with no value means page 1. Any number is taken as written
                        // and passed to the tree only if path comes later.
                        pageNumber = string.IsNullOrEmpty(value) ? 1 : Convert.ToInt32(value);
                        continue;
                    }

                    // Extra keys are matched exactly and case-sensitively, unlike the built-in
                    // keys, which are compared ignoring case. The value of an accepted extra key
                    // is discarded.
                    if (allowedKeys == null)
                        throw new ArgumentException(string.Format("unknown key {0}!", key));
                    corrected = allowedKeys.Contains(key);
                    if (!corrected)
                        throw new ArgumentException("URI '" + url + "' does not start with nornenia-item://");
                }
            }
            catch (Exception e)
            {
                // General exception catcher to be safe
                throw new ArgumentException("URI '" + url + "' does not start with nornenia-item://", e);
            }
        }

        public ItemURI(string itemTextUri, Archive.EID eid)
            : this(itemTextUri)
        {
            // The text is parsed first and then the eid field is set directly instead of through
            // Eid. An eidLink parsed from the text therefore stays, while eid is replaced.
            if (eid == null)
                throw new ArgumentException("Invalid ItemUri - EID -");
            this.eid = eid;
        }

        public ItemURI(string itemTextUri, Archive.EID eid, int workflowId)
            : this(itemTextUri, eid)
        {
            // Replaces any workflow id read from the text. A task id from the text is kept.
            if (workflowId == 0)
                throw new ArgumentException("workflow id not valid.");
            this.workflowId = workflowId;
        }

        public ItemURI(string itemTextUri, Archive.EID eid, int workflowId, int taskId)
            : this(itemTextUri, eid)
        {
            // Both ids must be non-zero, and both replace any values parsed from the text.
            if (workflowId == 0 || taskId == 0)
                throw new ArgumentException("workflow id not valid.");
            this.workflowId = workflowId;
            this.taskId = taskId;
        }

        public ItemURI(int hierarchyId, HierarchyTree hierarchyTree)
            : this()
        {
            // No validation is done, so hierarchy id 0 and a null tree are accepted. The tree is
            // stored as given, so changes made through either reference show in both.
            this.HierarchyID = hierarchyId;
            this.hierarchy = hierarchyTree;
        }

        public ItemURI(int hierarchyId, List<int> levelIds, List<int> folderIds)
            : this(hierarchyId)
        {
            // Levels are built by pairing the lists by index, and passing both as null gives a URI
            // with no levels. Example: [3,4] with [7,9] gives the path "3$7|4$9".
            string exceptionMessage = "LevelIds and FolderIds must have the same count!";
            if (levelIds != null || folderIds != null)
            {
                if (levelIds == null || folderIds == null)
                {
                    throw new ArgumentException(exceptionMessage);
                }
                if (levelIds.Count != folderIds.Count)
                {
                    throw new ArgumentException(exceptionMessage);
                }
                for (int i = 0; i < levelIds.Count; i++)
                {
                    // The folder id becomes a single primary key with an empty name, written after
                    // the level id.
                    HierarchyLevel hl = new HierarchyLevel(levelIds[i], folderIds[i].ToString());
                    this.Hierarchy.Levels.Add(hl);
                }
            }
        }
        #endregion .ctor

        #region Constants
        public const string PARAM_PATH = "path";
        private const string PARAM_HIERARCHY = "hierarchy";
        private const string PARAM_LEVELPAGES = "levelpages";
        public const string PARAM_EID = "eid";
        public const string PARAM_EIDLINK = "eidLink";
        private const string PARAM_VERSION = "version";
        private const string PARAM_SHARE = "share";
        private const string PARAM_WORKFLOW = "wf";
        private const string PARAM_KIDPAGE = "kidpage";
        private const string PARAM_SEARCH = "sf";
        private const string PARAM_DESK = "desc";

        public const string RecycledDocumentsUri = "recycleddocuments";
        public const string SharedDocumentsUri = "shareddocuments";
        public const string FavoritesRootUri = "favorites";
        public const string FavoritesSearchRootUri = "favoritesearches";
        /// <summary>
        /// The text stops at the search key and its "=", with no form id after it.
        /// </summary>
        public const string FavoritesSearchUri = "nornenia-item://hierarchy=0@sf=";

        public static char _levelPkJoinChar = '$';
        /// <summary>
        /// These are static and not readonly. PARAM_SEPARATOR is used by both the parser and the
        /// writer, so changing it alters both for every instance at once.
        /// </summary>
        public static char PARAM_SEPARATOR = '@';
        public static char _pipeSeparatorChar = '|';
        #endregion Constants

        #region static
        static public ItemURI FromEid(string eid)
        {
            // These factories assign fields directly and skip the checks the constructors make. A
            // null or empty eid text leaves no EID.
            return new ItemURI() { TextEid = eid };
        }

        static public ItemURI FromSearchForm(int sfId)
        {
            return new ItemURI() { searchFormId = sfId };
        }

        static public ItemURI FromWorkflowId(int wfId)
        {
            // FromWorkflowId(12) writes "wf=12|0", and the parser accepts the 0 task id.
            return new ItemURI() { workflowId = wfId };
        }

        static public ItemURI FromWorkflowId(int wfId, int taskId)
        {
            return new ItemURI() { workflowId = wfId, taskId = taskId };
        }

        static public ItemURI FromDesk()
        {
            return new ItemURI() { isDesk = true };
        }

        static public ItemURI FromDesk(string eid)
        {
            return new ItemURI() { isDesk = true, TextEid = eid };
        }

        static public ItemURI CreateSimple(string itemUri)
        {
            ItemURI itemURI = new ItemURI(itemUri);
            // Simplify sets every level id to 0, so the path afterwards holds only primary keys,
            // and links are in simple form.
            itemURI.Simplify();
            return itemURI;
        }

        #endregion static

        #region properties

        /// <summary>
        /// Gets the real hierarchy level count. 
        /// If the level count is 1 but the primary key the level contains is empty so the level is not really used then 0 is returned.
        /// </summary>
        public int RealHierarchyLevelCount
        {
            get
            {
                // If the level count is 1 but the primary key the level contains is empty so the level is not really used then 0 is returned.
                if (Hierarchy?.Levels?.Count == 1 && string.IsNullOrEmpty(FirstPrimaryKeyAsString))
                    return 0;
                // A null Hierarchy or Levels gives int.MaxValue, so such a URI is never found to
                // be a parent by IsChild.
                return Hierarchy?.Levels?.Count ?? int.MaxValue;
            }
        }

        #endregion properties

        #region public methods - uris strings

        /// <summary>
        /// Checks if this uri is a child uri of parent uri
        /// </summary>
        /// <param name="childUri"></param>
        /// <returns></returns>
        public bool IsChild(ItemURI childUri)
        {
            // Desk, search form and workflow URIs are never parents. The parent must have strictly
            // fewer real levels than the child, and each of its levels must match the child's
            // level at the same position. Example: "3$7" is a parent of "3$7|4$9", but not of
            // "3$8|4$9" and not of itself.
            if (IsDesk || IsSearchForm || IsWorkflow)
                return false;
            if (this.HierarchyID != childUri.HierarchyID)
                return false;

            // check if child also contains the hierarchy path of the parent
            if (RealHierarchyLevelCount >= childUri.RealHierarchyLevelCount)
                return false;
            for (int i = 0; i < RealHierarchyLevelCount; i++)
            {
                // A different level id at the same position throws rather than returning false.
                if (Hierarchy.Levels[i].LevelId != childUri.Hierarchy.Levels[i].LevelId)
                    throw new ArgumentException("Invalid ItemUri combination found: " + this.ToString() + " and CompareUri: " + childUri.ToString() + ".");
                // Levels are compared by ToStringSimple, so only primary keys count, with links in
                // simple form.
                if (Hierarchy.Levels[i].ToStringSimple() != childUri.Hierarchy.Levels[i].ToStringSimple())
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Compares the uri paths up to the given level.
        /// Use compareUpToLevel to compare only the path down to a given parent level.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="compareUpToLevel"></param>
        /// <returns></returns>
        public bool IsPathEqual(ItemURI uri, int? compareUpToLevel = null)
        {
            // Without compareUpToLevel, the raw level counts must match and every level is
            // compared. With n, only the first n levels are compared. Example: n=1 makes "3$7|4$9"
            // and "3$7|4$2" equal.
            if (IsDesk || IsSearchForm || IsWorkflow)
                return false;
            if (this.HierarchyID != uri.HierarchyID)
                return false;
            if (compareUpToLevel == null && this.Hierarchy.LevelCount != uri.Hierarchy.LevelCount)
                return false;
            int level = compareUpToLevel ?? this.Hierarchy.LevelCount;
            for (int i = 0; i < level; i++)
            {
                if (Hierarchy.Levels[i].LevelId != uri.Hierarchy.Levels[i].LevelId)
                    throw new ArgumentException("Invalid ItemUri combination found: " + this.ToString() + " and CompareUri: " + uri.ToString() + ".");
                if (Hierarchy.Levels[i].ToStringSimple() != uri.Hierarchy.Levels[i].ToStringSimple())
                    return false;
            }

            return true;
        }

        public void Simplify()
        {
            // Changes this URI in place. Every level id becomes 0, and link paths inside levels or
            // the EID link are simplified too.
            this.Hierarchy.Simplify();
            if (this.eidLink != null)
            {
                this.eidLink.Simplify();
            }
        }

        #endregion public methods - uris strings

        #region publicmethods

        public bool IsSimple
        {
            get
            {
                // True when any level has id 0, when the EID has archive or archive unit 0, or
                // when the share hierarchy id is negative. A URI with no levels and no EID is not
                // simple.
                if (this.Hierarchy.Levels.Any(l => l.IsSimple))
                    return true;
                if ((this.eid != null && (this.eid.Archive == 0 || eid.ArchiveUnit == 0))
                    || ShareHierarchyId < 0)
                    return true;
                return false;
            }
        }

        public int GetLevelCount()
        {
            // This is the raw count, unlike RealHierarchyLevelCount.
            return this.hierarchy.LevelCount;
        }

        public string GetUri(int level)
        {
            // Uses long parameters, so level pages are written when there are any. The path is cut
            // to the first level levels and the EID is left out. GetHierarchy throws when level
            // exceeds the level count, or, when pages exist, exceeds the page count.
            return ToString(false, false, false, level, true);
        }

        public ItemURI GetLinkedItemUri()
        {
            if (EidLink != null)
            {
                // The result is the link's target with this URI's version. This URI's own levels
                // are not carried over.
                ItemURI uri = EidLink.GetLinkItemUri();
                uri.eidVersion = eidVersion;
                return uri;
            }
            else
            {
                // Otherwise the last link level in the path is followed. The result is the link
                // target's hierarchy, then the levels after the link, then this URI's EID and
                // version; levels before the link are dropped. Example: "3$7|link:2_5_4:9|6$1"
                // gives hierarchy 5 with path "4$9|6$1". With no link, this same instance is
                // returned, not a copy.
                var linkIndex = Hierarchy.Levels.FindLastIndex(l => l.IsLink);
                if (linkIndex < 0)
                    return this;
                else
                {
                    var levels = Hierarchy.Levels;
                    var linkInfo = LinkLevel.TryParseLinkLevel(levels[linkIndex].PrimaryKeys[0].Value);
                    if (linkInfo == null)
                        throw new ArgumentException("Invalid link URI");
                    ItemURI uri = linkInfo.GetLinkItemUri();
                    //also add additional levels
                    int i = linkIndex + 1;
                    while (i < levels.Count)
                    {
                        var level = levels[i];
                        uri.Hierarchy.AddChild(level.LevelId, level.PrimaryKeys);
                        ++i;
                    }
                    uri.eid = eid;
                    uri.eidVersion = eidVersion;
                    return uri;
                }
            }
        }

        public LinkLevel TryGetLinkEntry(int level)
        {
            if (level < 0)
                level = Hierarchy.LevelCount + level;//-1 = last level in this small convenience overload
            return Hierarchy.Levels[level].TryGetLinkEntry();
        }

        public bool HasLink
        {
            // True for an EID link or for any level holding a link key, wherever it sits in the
            // path.
            get { return eidLink != null || (Hierarchy.Levels.Any(l => l.IsLink)); }
        }

        public bool IsLinkItselve
        {
            get
            {
                // An EID link makes the item itself a link. A plain EID means the item is a
                // document, even when the path contains links. Otherwise only the last level
                // decides, and a URI with no levels gives false.
                if (EidLink != null)
                    return true;
                if (Eid != null)
                    return false;
                return Hierarchy.Levels.LastOrDefault()?.IsLink ?? false;
            }
        }

        public void ConvertToShare(int shareHierarchyId, int shareLevelId, int shareId)
        {
            // No validation is done. Inconsistent ids make IsShare, and with it ToString, throw
            // later.
            this.shareHierarchyId = shareHierarchyId;
            this.shareLevelId = shareLevelId;
            this.shareId = shareId;
        }

        public void RemoveShare()
        {
            this.shareHierarchyId = 0;
            this.shareLevelId = 0;
            this.shareId = 0;
        }

        public void RemovePaging()
        {
            if (this.hierarchy.LevelPages.Count > 0)
                this.hierarchy.LevelPages.Clear();
            // The kid page is set to 0, not to the 1 that a new tree starts with. With no pages,
            // the long form writes no kidpage anyway.
            this.hierarchy.KidPage = 0;
        }

        /// <summary>
        /// Creates a new derived item uri object from the type requested by the path prefix (i.e. ItemURI or XmlURI).
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static IUri NewUriType(string path)
        {
            // The prefix must start at index 0 and is compared case-sensitively. An unknown prefix
            // returns null here, whereas GetUriType throws.
            if (path.IndexOf("nornenia-item") == 0)
                return new ItemURI(path);
            else if (path.IndexOf("xml-item") == 0)
                return new XmlItemURI(path);

            return null;

        }

        public static Type GetUriType(string path)
        {
            if (path.IndexOf("nornenia-item") == 0)
                return typeof(ItemURI);
            else if (path.IndexOf("xml-item") == 0)
                return typeof(XmlItemURI);
            else
                throw new ArgumentException("Unknown URI type in " + path);
        }
        #endregion publicmethods

        #region EID

        public void CheckEidInUri()
        {
            if (!HasEid)
                throw new ArgumentException(string.Format("Uri '{0}' does not include EID field!", ToString()));
        }

        #endregion EID

        #region interface support
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // ShortUrl leaves out level pages and kid page, so text produced here carries no
            // paging.
            return ShortUrl;
        }



        public static implicit operator string(ItemURI itemUri)
        {
            // A null URI converts to a null string.
            return itemUri == null ? null : itemUri.ToString();
        }
        #endregion interface support

        #region Equals Override
        public bool Equals(ItemURI other, bool ignoreShare, StringComparison comparisonType)
        {
            // Paging is always ignored in this overload.
            return this.Equals(other, ignoreShare, true, comparisonType);
        }

        public bool Equals(ItemURI other, bool ignoreShare, bool ignorePaging, StringComparison comparisonType)
        {
            // Both sides are re-parsed from ShortUrl, which already drops level pages.
            // RemovePaging then clears what parsing set, such as the kid page. The comparison is
            // made on the resulting text.
            var me = new ItemURI(ToString());
            var you = new ItemURI(other.ToString());
            if (ignoreShare)
            {
                me.RemoveShare();
                you.RemoveShare();
            }
            if (ignorePaging)
            {
                me.RemovePaging();
                you.RemovePaging();
            }
            return String.Equals(me.ToString(), you.ToString(), comparisonType);
        }

        public override bool Equals(object obj)
        {
            // A null or non-ItemURI argument gives false.
            return this.Equals(obj as ItemURI);
        }

        public bool Equals(ItemURI obj)
        {
            if ((object)obj == null)
            {
                return false;
            }

            // Share ids count, paging is ignored, and text is compared case-sensitively with the
            // invariant culture.
            return this.Equals(obj, false, StringComparison.InvariantCulture);
        }

        public static bool operator ==(ItemURI a, ItemURI b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Return true if the fields match:
            return a.Equals(b);
        }

        public static bool operator !=(ItemURI a, ItemURI b)
        {
            return !(a == b);
        }

        public static bool operator >=(ItemURI a, ItemURI b)
        {
            // Only the path text is compared; hierarchy id, EID and share are not. a >= b holds
            // when a has at least as many levels and a's path text starts with b's. Example:
            // "3$7|4$9" >= "3$7" is true. Equal paths satisfy >= and <= but not > or <.
            if (a.Hierarchy.LevelCount >= b.Hierarchy.LevelCount)
                return a.HierarchyPath.IndexOf(b.HierarchyPath) == 0;
            return false;
        }

        public static bool operator <=(ItemURI a, ItemURI b)
        {
            // Mirror of >=: b must have at least as many levels, and b's path text must start with
            // a's.
            if (a.Hierarchy.LevelCount <= b.Hierarchy.LevelCount)
                return b.HierarchyPath.IndexOf(a.HierarchyPath) == 0;
            return false;
        }

        public static bool operator >(ItemURI a, ItemURI b)
        {
            // Like >= but a needs strictly more levels, so equal paths give false.
            if (a.Hierarchy.LevelCount > b.Hierarchy.LevelCount)
                return a.HierarchyPath.IndexOf(b.HierarchyPath) == 0;
            return false;
        }

        public static bool operator <(ItemURI a, ItemURI b)
        {
            // Like <= but b needs strictly more levels.
            if (a.Hierarchy.LevelCount < b.Hierarchy.LevelCount)
                return b.HierarchyPath.IndexOf(a.HierarchyPath) == 0;
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the re-parsed ShortUrl text with paging removed, which is the same text
            // Equals compares.
            var item = new ItemURI(ToString());
            item.RemovePaging();
            return item.ToString().GetHashCode();
        }
        #endregion


        #region uri manipulation

        public void AddNewLevelPage()
        {
            // A new level page starts at page 1.
            AddNewLevelPage(1);
        }

        public void AddNewLevelPage(int page)
        {
            // Pages are appended to the tree. Only the long forms write them: Url, RootUrl,
            // ItemUrl, GetUri and Parent.
            this.hierarchy.LevelPages.Add(page);
        }

        public string AppendItemToUri(int levelId, string pk)
        {
            // Works on a copy parsed from ShortUrl, so this URI stays unchanged and the returned
            // text has no level pages. The key is a single value with an empty name.
            var uriSourceItem = new ItemURI(this.ToString());
            var hierarchyTree = uriSourceItem.Hierarchy.AddChild(levelId, new NameValueStringList(new List<NameValue> { new NameValue("", pk) }));
            return uriSourceItem.ToString();
        }
        public void AddItem(int levelId, string pk)
        {
            // Unlike AppendItemToUri, this changes this URI's own path.
            var hierarchyTree = this.Hierarchy.AddChild(levelId, new NameValueStringList(new List<NameValue> { new NameValue("", pk) }));
        }

        public void AddLink(int linkid, ItemURI linkUri)
        {
            // Example: link id 2 to a URI with hierarchy 5 and path "4$9" adds a level with id 0
            // and key "link:2_5_4:9". IsLink recognises that key and GetLinkedItemUri follows it.
            LinkLevel linkLevel = new LinkLevel(linkUri, linkid);
            var hierarchyTree = this.Hierarchy.AddChild(0, linkLevel.ToString());
        }

        public string AppendItemToUri(int levelId, List<NameValue> primaryKeyValues)
        {
            var uriSourceItem = new ItemURI(this.ToString());
            // With more than one key, the level is written as "[name][value]!" pairs; a single key
            // is written as its value alone.
            var hierarchyTree = uriSourceItem.Hierarchy.AddChild(levelId, new NameValueStringList(primaryKeyValues));
            return uriSourceItem.ToString();
        }

        public int GetLastLevelPage()
        {
            // With no pages, page 1 is reported. GetFirstLevelPage does the same.
            if (this.hierarchy.LevelPages.Count == 0)
                return 1;
            return this.hierarchy.LevelPages[this.hierarchy.LevelPages.Count - 1];
        }

        /// <summary>
        /// Gets the first level page from the level pages or 1 if no level page is defined yet.
        /// </summary>
        public int GetFirstLevelPage()
        {
            if (this.hierarchy.LevelPages.Count == 0)
                return 1;
            return this.hierarchy.LevelPages[0];
        }

        public void ChangeLastLevelPage(int levelPageNumber)
        {
            // Does nothing when there are no pages; no page is created.
            if (this.hierarchy.LevelPages.Count == 0)
                return;
            this.hierarchy.LevelPages[this.hierarchy.LevelPages.Count - 1] = levelPageNumber;
        }

        public void RemoveLastLevelPage()
        {
            // Does nothing when there are no pages.
            if (this.hierarchy.LevelPages.Count > 0)
                this.hierarchy.LevelPages.RemoveAt(this.hierarchy.LevelPages.Count - 1);
        }


        #endregion uri manipulation


        #region privatemethods

        private string UrlWithoutPathAndOffsetForLevel()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendFormat("{0}://{1}={2}", module, PARAM_HIERARCHY, hierarchyID);

            // IsShare throws for inconsistent share ids, which stops the whole ToString.
            if (IsShare)
                sb.AppendFormat("{0}{1}={2}{3}{4}{3}{5}", PARAM_SEPARATOR, PARAM_SHARE, shareHierarchyId, _pipeSeparatorChar, shareLevelId, shareId);

            if (IsWorkflow)
                sb.AppendFormat("{0}{1}={2}{3}{4}", PARAM_SEPARATOR, PARAM_WORKFLOW, workflowId, _pipeSeparatorChar, taskId);

            if (IsSearchForm)
                sb.AppendFormat("{0}{1}={2}", PARAM_SEPARATOR, PARAM_SEARCH, searchFormId);

            return sb.ToString();
        }

        #endregion privatemethods

        #region properties

        #region Hierarchy

        [DataMember]
        public int HierarchyID
        {
            get { return hierarchyID; }
            set { hierarchyID = value; }
        }

        [DataMember]
        public string HierarchyPath
        {
            // Reading gives the path without paging. Setting parses the text into a new tree with
            // no pages and kid page 1.
            get { return hierarchy.ToString(); }
            set
            {
                this.hierarchy = new HierarchyTree(value);
            }
        }

        public string LevelDelimiter
        {
            get
            {
                // "|" is the same as HierarchyTree.separator. The delimiter is empty when there is
                // no path yet.
                if (string.IsNullOrEmpty(this.HierarchyPath))
                    return "";
                else
                    return "|";
            }
        }

        [DataMember]
        public HierarchyTree Hierarchy
        {
            get { return hierarchy; }
            set { hierarchy = value; }
        }

        public HierarchyLevel Level
        {
            // A URI with no levels returns a new empty level with id 0, not null.
            get { return this.hierarchy.Level; }
        }

        public int LevelID
        {
            get
            {
                return this.hierarchy.LevelId;
            }
        }

        public NameValueStringList PrimaryKeys
        {
            get { return this.hierarchy.PrimaryKeys; }
        }

        public string FirstPrimaryKeyAsString
        {
            get
            {
                // Null when there are no levels; otherwise the first key value of the last level.
                return this.hierarchy.IsRoot ? null : this.hierarchy.PrimaryKeys[0].Value.ToString();
            }
        }

        public string PrimaryKeysAsString
        {
            get
            {
                // The keys of the last level as a NameValueStringList renders them.
                return this.hierarchy.PrimaryKeys.ToString();
            }
        }
        #endregion Hierarchy

        #region Eid

        [IgnoreDataMember]
        public Archive.EID Eid
        {
            get { return eid; }
            set
            {
                // Setting Eid clears eidLink. To keep a link, set EidLink instead, which sets
                // both.
                eid = value;
                eidLink = null;
            }
        }

        [IgnoreDataMember]
        public LinkDocEntry EidLink
        {
            get { return eidLink; }
            set
            {
                eidLink = value;
                // Assigning a null link clears eid as well.
                eid = value?.Eid;
            }
        }

        public int EidVersion
        {
            get { return eidVersion; }
            set { eidVersion = value; }
        }

        public bool HasEid
        {
            // Also true for an EID link, because setting EidLink fills eid.
            get { return this.eid != null; }
        }

        [DataMember(Name = "Eid")]
        public string TextEid
        {
            get
            {
                // Only this text form is a data member, while Eid and EidLink are ignored, so a
                // link is not serialized, only its EID.
                return this.Eid == null ? null : this.Eid.TextEid;
            }
            set
            {
                // Null or empty text clears the EID and, through the Eid setter, any link.
                this.Eid = string.IsNullOrEmpty(value) ? null : new Archive.EID(value);
            }
        }

        #endregion Eid

        #region Share

        public int ShareHierarchyId
        {
            get { return shareHierarchyId; }
        }

        public int ShareLevelId
        {
            get { return shareLevelId; }
        }

        public int ShareId
        {
            get { return shareId; }
        }

        public bool IsShare
        {
            get
            {
                // Example: (2,3,0) is a share and (0,0,0) is not. (0,3,4) or (2,0,0) throws.
                if ((this.shareHierarchyId == 0) && (this.shareLevelId == 0) && (this.shareId == 0))
                    return false;
                if (this.shareHierarchyId != 0 && this.shareLevelId != 0)
                    return true;
                throw new ArgumentException("Found invalid share settings in uri!");
            }
        }

        #endregion Share

        #region Workflow

        public int WorkflowId
        {
            get { return workflowId; }
        }

        public bool IsWorkflow
        {
            get
            {
                return workflowId != 0;
            }
        }

        public int TaskId
        {
            get { return taskId; }
        }

        #endregion Workflow

        #region Search

        public int SearchFormId
        {
            get { return searchFormId; }
        }

        public bool IsSearchForm
        {
            get
            {
                return this.searchFormId != 0;
            }
        }

        #endregion Search

        #region Desk

        public bool IsDesk
        {
            get { return isDesk; }
        }

        #endregion Desk


        public string Module
        {
            get { return module; }
            set { module = value; }
        }
        public string EncodedUrl
        {
            get
            {
                // URL-encodes ShortUrl, so '@', '=', '|' and '$' can sit inside a query string.
                return HttpUtility.UrlEncode(ShortUrl);
            }
        }


        [Obsolete("Dont use this one! Use ShortUrl")]
        public string Url
        {
            // Long form: level pages and kid page are written when pages exist, and the EID is
            // included.
            get { return ToString(false, false, false, null, false); }
        }
        public string ShortUrl
        {
            // Short form: no paging, EID included. This is what ToString returns.
            get { return ToString(true, false, false, null, false); }
        }

        public string SimpleUrl
        {
            // Like ShortUrl, but the path uses ToStringSimple: level ids are dropped and links are
            // in simple form.
            get { return ToString(true, false, false, null, false, forceSimplePath: true); }
        }

        [Obsolete("Dont use this one! Use ShortRootUrl.")]
        public string RootUrl
        {
            // The path parameter is written empty and the EID is left out.
            get { return ToString(false, true, false, null, true); }
        }

        public string ShortRootUrl
        {
            get { return ToString(true, true, false, null, true); }
        }

        [Obsolete("Dont use this one! Use ShortItemUrl")]
        public string ItemUrl
        {
            // The full path is kept but the EID, link and version are left out.
            get { return ToString(false, false, false, null, skipEidParam: true); }
        }

        public string ShortItemUrl
        {
            get { return ToString(true, false, false, null, skipEidParam: true); }
        }

        public string SimpleItemUrl
        {
            get { return ToString(true, false, false, null, skipEidParam: true, forceSimplePath: true); }
        }


        string ToString(bool shortParams, bool isRootUri, bool isParentUri, int? showUntileLevel, bool skipEidParam, bool forceSimplePath = false)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Any later parse of the output needs this scheme, because the parser matches the
            // prefix against module.
            if (string.IsNullOrEmpty(module))
                module = "nornenia-item";

            // Desk takes precedence over workflow, and workflow over the hierarchy path. Their
            // text carries no hierarchy, and workflow text has no path, so the path is not kept.
            if (IsDesk)
            {
                //desk url
                sb.AppendFormat("{0}://{1}", module, PARAM_DESK);
            }
            else if (IsWorkflow)
            {
                //workflow the task for this reference
                sb.AppendFormat("{0}://{1}={2}{3}{4}", module, PARAM_WORKFLOW, workflowId, _pipeSeparatorChar, taskId);
            }
            else
            {
                string levelPages = null;
                int kidPage = 0;

                //build hierarchy options url parameters
                HierarchyTree showTree = isParentUri ? hierarchy.Parent : (!showUntileLevel.HasValue) ? hierarchy : hierarchy.GetHierarchy(showUntileLevel.Value);
                // showTree is the parent tree when isParentUri is set, the first showUntileLevel
                // levels when that is given, and the whole tree otherwise. Paging is read from it.
                sb.Append(UrlWithoutPathAndOffsetForLevel());
                // Example: pages [1,2] with kid page 3 write "@levelpages=1,2@kidpage=3" before
                // the path, which is the order the parser needs.
                if (!shortParams && showTree.LevelPages.Count > 0)
                {
                    levelPages = string.Join(",", showTree.LevelPages);
                    kidPage = showTree.KidPage;
                    sb.AppendFormat("{0}{1}={2}{0}{3}={4}", PARAM_SEPARATOR, PARAM_LEVELPAGES, levelPages, PARAM_KIDPAGE, kidPage);
                }

                // The path key is always written, empty for a root URI or a tree with no levels,
                // and it parses back to no levels.
                sb.AppendFormat("{0}{1}=", PARAM_SEPARATOR, PARAM_PATH);
                if (!isRootUri)
                {
                    if (forceSimplePath)
                        sb.Append(showTree.ToStringSimple());
                    else
                        sb.Append(showTree.ToString());
                }
            }

            // The EID follows the desk, workflow or hierarchy form alike. Root and parent forms
            // never include it.
            if (HasEid && !skipEidParam && !isRootUri && !isParentUri)
            {
                // With a link, the link text is written as eidLink in place of eid.
                // forceSimplePath makes the link's path simple too.
                if (EidLink == null)
                    sb.AppendFormat("{0}{1}={2}", PARAM_SEPARATOR, PARAM_EID, Eid.PathFormat());
                else
                    sb.AppendFormat("{0}{1}={2}", PARAM_SEPARATOR, PARAM_EIDLINK, EidLink.ToString(forceSimplePath));
                if (EidVersion > 0)
                    sb.AppendFormat("{0}{1}={2}", PARAM_SEPARATOR, PARAM_VERSION, EidVersion.ToString());
            }
            return sb.ToString();
        }

        public ItemURI Clone()
        {
            // The copy is parsed from ShortUrl, so it has no level pages. It throws for
            // inconsistent share ids.
            return new ItemURI(this.ToString());
        }

        public bool IsRoot
        {
            get
            {
                if (IsDesk)
                {
                    // A desk URI counts as root whatever levels it holds.
                    return true;
                }
                else
                {
                    return this.hierarchy.Levels.Count == 0;
                }
            }
        }


        /// <summary>
        /// get's the parent uri of this uri
        /// </summary>
        public IUri Parent
        {
            get
            {
                // Uses the long form, so paging is kept up to the parent, and the EID is dropped.
                // The parent of a URI with no levels is again an empty path, through
                // GetHierarchy(0).
                return new ItemURI(ToString(false, false, true, null, true));
            }
        }

        /// <summary>
        /// Gets or sets the kid page for the current uri which is the page for the childnodes.
        /// </summary>
        public int KidPage
        {
            // The kid page lives on the tree, so replacing Hierarchy or HierarchyPath resets it.
            get { return this.hierarchy.KidPage; }
            set { this.hierarchy.KidPage = value; }
        }

        #endregion properties

        #region HierarchyTree Class

        /// <summary>
        /// Class which represents the hierarchy path of an item uri
        /// </summary>
        [Serializable]
        [KnownType(typeof(DBNull))]
        [DataContract]
        public class HierarchyTree : IComparable<HierarchyTree>
        {
            #region constructors

            #region HierarchyTree
            public HierarchyTree()
            {
                levels = new List<HierarchyLevel>();
                LevelPages = new List<int>();
                // A new tree shows page 1 of its children.
                KidPage = 1;
            }

            public HierarchyTree(string hierarchyPath)
                : this()
            {
                if (!string.IsNullOrEmpty(hierarchyPath))
                {
                    // Separators are swapped for a placeholder before splitting on the whole
                    // placeholder, so the letters of a key are kept.
                    string[] parts = hierarchyPath.Replace(separator, separator2).Split(new string[] { separator2 }, System.StringSplitOptions.RemoveEmptyEntries);
                    // Example: "3$7||4$9" gives two levels, because empty entries are removed.
                    foreach (string part in parts)
                    {
                        if (!string.IsNullOrEmpty(part))
                            levels.Add(new HierarchyLevel(part));
                    }
                }
            }
            #endregion

            #region HierarchyTreeWithLevelPagesKidPage
            public HierarchyTree(string hierarchyPath, string levelPages, int kidPage)
                : this(hierarchyPath)
            {

                if (!string.IsNullOrEmpty(levelPages))
                {
                    // "1,2,4" becomes [1,2,4]; a non-numeric entry throws FormatException.
                    this.LevelPages = levelPages.Split(new char[] { ',' }).Select(int.Parse).ToList();
                }
                // The kid page is stored as given, even 0, replacing the default of 1.
                this.KidPage = kidPage;

            }
            #endregion

            #region HierarchyTreeWithLevels
            public HierarchyTree(List<HierarchyLevel> hLevels)
                : this()
            {
                // The list is new but the level objects are the caller's, so changes to a level
                // show in both.
                this.levels.AddRange(hLevels);
            }

            #endregion

            #region HierarchyTreeWithLevelsLevelPagesKidPage

            public HierarchyTree(List<HierarchyLevel> hLevels, List<int> levelPages, int kidPage)
                : this(hLevels)
            {
                // The page list is stored as given, not copied.
                this.LevelPages = levelPages;
                this.KidPage = kidPage;
            }

            #endregion

            #endregion constructors

            #region constants
            /// <summary>
            /// Also used by ItemURI.LevelDelimiter. A '|' inside a key would split that key into
            /// two levels.
            /// </summary>
            public static readonly string separator = "|";
            static readonly string separator2 = "~<separator>~";
            #endregion constants


            #region disabled
            /// <summary>
            /// Entry i is taken as the kid page when the tree is cut to i levels by GetHierarchy.
            /// The first i entries stay as the cut tree's pages.
            /// </summary>
            [XmlArrayItem(typeof(int))]
            internal List<int> LevelPages;
            /// <summary>
            /// Page of the children below the last level.
            /// </summary>
            internal int KidPage;

            #endregion disabled

            #region properties
            #region conditional properties


            #region Levels

            private List<HierarchyLevel> levels;

            /// <summary>
            /// contains tree of folders and level ids
            /// </summary>
            public List<HierarchyLevel> Levels
            {
                get { return levels; }
            }

            public HierarchyLevel Level
            {
                get
                {
                    // With no levels, a fresh level is returned that is not stored, so setting
                    // PrimaryKeys on such a tree changes nothing.
                    return Levels.Count < 1 ? new HierarchyLevel() : Levels[Levels.Count - 1];
                }
            }

            public int LevelCount { get { return Levels.Count; } }

            public bool IsRoot
            {
                get { return LevelCount == 0; }
            }
            #endregion Levels

            #region LevelId

            public int LevelId
            {
                get
                {
                    return this.Level.LevelId;
                }
            }
            #endregion LevelId

            #region PrimaryKeys

            public NameValueStringList PrimaryKeys
            {
                get { return Level.PrimaryKeys; }
                set { Level.PrimaryKeys = value; }
            }

            public string FirstPrimaryKeyAsString
            {
                get
                {
                    // Same rule as ItemURI.FirstPrimaryKeyAsString: null with no levels.
                    return this.IsRoot ? null : this.PrimaryKeys[0].Value.ToString();

                }
            }
            #endregion PrimaryKeys


            public HierarchyTree Parent
            {
                get
                {
                    // One level fewer, and a tree with no levels stays empty. Paging follows the
                    // GetHierarchy rules.
                    return GetHierarchy(Math.Max(levels.Count - 1, 0));
                }
            }
            #endregion conditional properties



            #endregion properties

            #region methods

            #region uri methods
            #region strings
            public override string ToString()
            {
                // Example: levels 3 with key 7 and 4 with key 9 give "3$7|4$9".
                return ToString(false, separator, HierarchyLevel.separator);
            }

            public string ToLinkString(bool forceSimple)
            {
                // Link form with '_' between levels and ':' before keys. The same example gives
                // "3:7_4:9".
                return ToString(forceSimple, '_'.ToString(), ':');
            }


            protected string ToString(bool forceSimple, string separatorLevel, char separatorLevelId)
            {
                string hierarchyString = "";
                foreach (HierarchyLevel hierarchyItem in levels)
                {
                    // A separator is added only once earlier text exists, so a level that renders
                    // empty gets no separator before the next one.
                    if (levels.Count > 1)
                    {
                        if (!string.IsNullOrEmpty(hierarchyString))
                        {
                            hierarchyString += separatorLevel;
                        }
                    }
                    hierarchyString += forceSimple ? hierarchyItem.ToStringSimple() : hierarchyItem.ToString(separatorLevelId);
                }
                return hierarchyString;
            }

            public string ToStringSimple()
            {
                // The same example gives "7|9", since keys are written without level ids.
                System.Text.StringBuilder sb = new StringBuilder();
                foreach (HierarchyLevel hierarchyItem in levels)
                {
                    if (levels.Count > 1)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(separator);
                        }
                    }
                    sb.Append(hierarchyItem.ToStringSimple());
                }
                return sb.ToString();
            }
            #endregion strings

            public HierarchyTree AddRange(List<HierarchyLevel> itemUriLevels)
            {
                // Returns this, so calls can be chained.
                this.levels.AddRange(itemUriLevels);
                return this;
            }

            public HierarchyTree AddChild(int level, NameValueStringList primaryKeyValues)
            {
                // Adds the level as the new deepest level and returns this for chaining.
                this.levels.Add(new HierarchyLevel(level, primaryKeyValues));
                return this;
            }

            public HierarchyTree AddChild(int level, string primaryKeyValue)
            {
                this.levels.Add(new HierarchyLevel(level, primaryKeyValue));
                return this;
            }

            /// <summary>
            /// get hierarchy tree for a given level.
            /// </summary>
            /// <param name="level"></param>
            /// <returns></returns>
            public HierarchyTree GetHierarchy(int level)
            {
                // Example: three levels with pages [1,2,4]. GetHierarchy(2) gives two levels,
                // pages [1,2] and kid page 4. GetHierarchy(3) gives pages [1,2,4] and kid page 1.
                if (level <= this.Levels.Count)
                {
                    int kid = 1;
                    var lp = new List<int>();
                    if (this.LevelPages.Count > 0)
                    {
                        // When pages exist, there must be at least level of them, or GetRange
                        // throws.
                        lp = this.LevelPages.GetRange(0, level);
                        // kidpage not for last folder
                        kid = level == this.Levels.Count ? 1 : this.LevelPages[level];
                    }
                    // The level objects are shared with this tree, so simplifying the result
                    // changes this tree too.
                    return new HierarchyTree(this.Levels.GetRange(0, level), lp, kid);
                }
                else
                    throw new ArgumentException("Invalid level found.");
            }

            public int CompareTo(HierarchyTree other)
            {
                if (other == null)
                    return 1;

                // Compares the path text culture-sensitively; a null other sorts first.
                return string.Compare(this.ToString(), other.ToString());
            }

            internal void Simplify()
            {
                foreach (var item in this.levels)
                {
                    // Sets every level id to 0 and simplifies link keys.
                    item.Simplify();
                }
            }
            #endregion uri methods

            #endregion methods

        }

        #endregion HierarchyTreeClass

        #region [HierarchyLevel Class]

        /// <summary>
        /// class which represents all the (uri) information of a single result item
        /// </summary>
        [Serializable]
        [DataContract]
        [KnownType(typeof(DBNull))]
        public class HierarchyLevel
        {
            #region fields

            /// <summary>
            /// Id 0 marks a simple level, written without an id prefix.
            /// </summary>
            private int levelId;
            private NameValueStringList primaryKeys;

            #endregion fields

            #region .ctor
            public HierarchyLevel()
            {
                levelId = 0;
                primaryKeys = new NameValueStringList();
            }

            public HierarchyLevel(string levelInfo)
                : this()
            {
                // str is either simpleId or typeid$primarykeys
                string[] parts = levelInfo.Split(separator);
                // Example: "3$7" gives id 3 with key "7", and "7" gives id 0 with key "7". "3$4$5"
                // throws.
                string pkString = string.Empty;
                if (parts.Length == 2)
                {
                    // A non-numeric id throws FormatException.
                    levelId = Convert.ToInt32(parts[0]);
                    pkString = parts[1];
                }
                else if (parts.Length == 1)
                {
                    pkString = parts[0];
                }
                else
                {
                    throw new ArgumentException("Hierarchy entry '" + levelInfo + "' is not a valid nornenia uri hierarchy path");
                }

                // Example: "[a][1]![b][2]" gives the pairs (a,1) and (b,2).
                string[] pks = pkString.Split(pkSeparator);
                foreach (string pk in pks)
                {
                    // Captures the text between '[' and ']'. "[a][1]" yields "a" and "1".
                    var elements = Regex.Matches(pk, string.Format(@"(?<=[{0}])(.*?)(?=[{1}])", pkElementStart, pkElementEnd));
                    // With no brackets, the whole piece is one key with an empty name. Exactly two
                    // matches form a name and value; any other count throws.
                    if (elements.Count == 0)
                    {
                        //no name value pair but a single primary key
                        this.primaryKeys.Add(new NameValueString("", pk));
                    }
                    else if (elements.Count == 2)
                    {
                        string name = elements[0].Value.Replace(pkElementStart, "").Replace(pkElementEnd, "");
                        string value = elements[1].Value.Replace(pkElementStart, "").Replace(pkElementEnd, "");
                        this.primaryKeys.Add(new NameValueString(name, value));
                    }
                    else
                    {
                        // For a level with id 0 the message points to a missing level id;
                        // otherwise it points to malformed keys.
                        if (this.IsSimple)
                            throw new ArgumentException(string.Format("The item uri hierarchy entry '{0}' does not contain a level id (\"levelid{1}\", ex.: \"0{1}{2}field name{0}value{2}field name2{0}value2{2}\" or \"0{1}primary key{2}\"), so this entry seems to be simple.", levelInfo, separator, pkSeparator));
                        throw new ArgumentException(string.Format("The item uri hierarchy entry '{0}' does not contain valid pks (separated by '{1}')", levelInfo, pkSeparator));
                    }
                }
            }

            public HierarchyLevel(int level, NameValueStringList primaryKeyValues)
                : this()
            {
                this.levelId = level;
                // The list is stored as given.
                this.primaryKeys = primaryKeyValues;
            }

            public HierarchyLevel(int level, string primaryKeyValue)
                : this(level, new NameValueStringList { new NameValueString("", primaryKeyValue) })
            {
            }
            #endregion .ctor

            #region constants
            /// <summary>
            /// '$' goes between the level id and the keys, and '!' between the keys.
            /// </summary>
            public static readonly char separator = '$';
            public static readonly char pkSeparator = '!';
            /// <summary>
            /// default start tag in name value pair primary keys
            /// </summary>
            public static readonly string pkElementStart = "[";
            /// <summary>
            /// default end tag in name value pair primary keys
            /// </summary>
            public static readonly string pkElementEnd = "]";

            #endregion constants

            #region properties

            /// <summary>
            /// id of hierarchie entry, in nornenia, this is pointing you to an archieve object.
            /// </summary>
            public int LevelId
            {
                get
                {
                    return levelId;
                }
            }

            /// <summary>
            /// for example the folder&search uri
            /// </summary>
            public bool IsSimple
            {
                get
                {
                    return (levelId == 0);
                }
            }

            /// <summary>
            /// primary key(s) of item
            /// </summary>
            public NameValueStringList PrimaryKeys
            {
                get
                {
                    return this.primaryKeys;
                }
                set
                {
                    this.primaryKeys = value;
                }
            }


            public bool IsPkValid
            {
                get
                {
                    // False for a level with no keys, such as the empty level returned at the
                    // root.
                    return this.PrimaryKeys.Count > 0;
                }
            }

            public void Simplify()
            {
                // A link key is rewritten with its own levels simplified. Example: "link:2_5_4:9"
                // becomes "link:2_5_9". The level id is then set to 0 whether or not the key is a
                // link.
                var l = TryGetLinkEntry();
                if (l != null)
                {
                    l.Hierarchy.Simplify();
                    PrimaryKeys[0].Value = l.ToString();
                }
                levelId = 0;
            }
            #endregion properties

            #region methods

            #region uri methods

            #region strings
            public override string ToString()
            {
                return ToString(separator);
            }
            public string ToString(char separatorLevelId)
            {
                string pks = String.Empty;
                // A single key is written as its value alone, so its name is lost when the text is
                // parsed back. Example with more keys: level 3 with (a,1) and (b,2) gives
                // "3$[a][1]![b][2]".
                if (this.PrimaryKeys.Count == 1)
                {
                    pks = this.PrimaryKeys[0].Value;
                }
                else
                {
                    int pkcounter = 0;
                    foreach (NameValueString pk in this.PrimaryKeys)
                    {
                        ++pkcounter;
                        pks += string.Format("{0}[{1}][{2}]", pkcounter == 1 ? "" : pkSeparator.ToString(), pk.Name, pk.Value);
                    }
                }

                if (IsSimple)
                {
                    return pks;
                }
                else
                {
                    // The caller picks the id separator: '$' in paths, ':' inside link text.
                    return LevelId.ToString() + separatorLevelId.ToString() + pks;
                }
            }

            public string ToStringSimple()
            {
                // A single link key is written in simple form, and other single keys as their
                // value.
                if (this.PrimaryKeys.Count == 1)
                {
                    var l = TryGetLinkEntry();
                    if (l != null)
                        return l.ToString(true);
                    return PrimaryKeys[0].Value;
                }
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                int pkcounter = 0;
                foreach (NameValueString pk in this.PrimaryKeys)
                {
                    ++pkcounter;
                    sb.AppendFormat("{0}[{1}][{2}]", pkcounter == 1 ? "" : pkSeparator.ToString(), pk.Name, pk.Value);
                }
                return sb.ToString();
            }

            #endregion strings

            public bool IsLink
            {
                // A link needs exactly one key whose value starts with "link:".
                get { return this.PrimaryKeys.Count == 1 && this.PrimaryKeys[0].Value?.StartsWith(LinkLevel.LinkPrefix) == true; }
            }

            public LinkLevel TryGetLinkEntry()
            {
                // A level with several keys never yields a link.
                if (this.PrimaryKeys.Count == 1)
                    return LinkLevel.TryParseLinkLevel(this.PrimaryKeys[0].Value);
                return null;
            }

            public ItemURI GetLinkItemUri()
            {
                var link = TryGetLinkEntry();
                if (link == null)
                    return null;
                return link.GetLinkItemUri();
            }


            #endregion uri methods

            #endregion

        }

        #endregion HierarchyLevel Class

        #region LinkLevelClass
        public class LinkLevel
        {
            /// <summary>
            /// Format: "link:linkId_hierarchyId_level_level…", each level as "id:key", or just
            /// "key" for id 0. Example: "link:2_5_4:9".
            /// </summary>
            public const string LinkPrefix = "link:";
            public const char SplitPath = '_';
            public const char SplitLevelId = ':';
            public int LinkId;
            public int HierarchyId;
            public ItemURI.HierarchyTree Hierarchy;

            public LinkLevel(ItemURI uri, int linkId)
            {
                if (uri == null)
                    throw new ArgumentNullException(nameof(uri), "is null");
                // The URI's tree object is kept, not copied, so later changes to that URI's path
                // show in this link.
                Hierarchy = uri.Hierarchy;
                HierarchyId = uri.HierarchyID;
                LinkId = linkId;
            }

            public LinkLevel(string link)
            {
                // Throws for text that does not parse; the fields are filled by TryParse.
                if (!TryParse(link))
                    throw new ArgumentException("Link '" + link + "' is not a valid nornenia uri");
            }

            private LinkLevel() //for factory methods 
            {
            }

            public override string ToString()
            {
                return ToString(false);
            }
            public string ToString(bool forceSimple)
            {
                // A single-level example: "link:2_5_4:9". An empty path ends the text with "_".
                return string.Format("{0}{1}_{2}_{3}", LinkPrefix, LinkId, HierarchyId, Hierarchy.ToLinkString(forceSimple));
            }

            public static LinkLevel TryParseLinkLevel(string link)
            {
                // Checks the prefix before a LinkLevel is made, so ordinary keys return null
                // cheaply.
                if (string.IsNullOrEmpty(link) || !link.StartsWith(LinkPrefix))
                    return null;
                var l = new LinkLevel();
                if (l.TryParse(link))
                    return l;
                return null;
            }

            public ItemURI GetLinkItemUri()
            {
                // ItemURI(int) throws when the link's hierarchy id is 0.
                var uri = new ItemURI(HierarchyId);
                foreach (var level in Hierarchy.Levels)
                    uri.Hierarchy.AddChild(level.LevelId, level.PrimaryKeys);
                return uri;
            }

            private bool TryParse(string link)
            {
                if (string.IsNullOrEmpty(link))
                    return false;
                string url;
                if (link.StartsWith(LinkPrefix))
                    url = link.Substring(LinkPrefix.Length);
                else
                    return false;
                // Example: "2_5_3:7_4:9" splits into 2, 5, "3:7" and "4:9". At least the two ids
                // and one level part are required.
                string[] parts = url.Split(SplitPath);
                if (parts.Length < 3)
                    return false;
                if (!int.TryParse(parts[0], out LinkId) || !int.TryParse(parts[1], out HierarchyId))
                    return false;
                Hierarchy = new ItemURI.HierarchyTree();
                for (var i = 2; i < parts.Length; i++)
                {
                    var part = parts[i].Split(SplitLevelId);
                    // A piece with no ':' becomes a level with id 0. A non-numeric id or more than
                    // one ':' throws rather than returning false.
                    if (part.Length == 1)
                        Hierarchy.AddChild(0, part[0]);
                    else if (part.Length == 2)
                        Hierarchy.AddChild(Convert.ToInt32(part[0]), part[1]);
                    else
                        throw new ArgumentException("Link '" + link + "' is not a valid nornenia uri (" + parts[i] + " part does not contain a level id)");
                }
                return true;
            }

        }

        #endregion LinkLevel Class

        #region Eid Link Class
        public class LinkDocEntry
        {
            public const string LinkPrefixDoc = "@eidLink=";
            public const char SplitPath = '_';
            public const char SplitLevelId = ':';
            public int LinkId;
            public int HierarchyId;
            public ItemURI.HierarchyTree Hierarchy;

            private Archive.EID eid;
            public Archive.EID Eid
            {
                get { return eid; }
                set
                {
                    eid = value;
                }
            }

            /// <summary>
            /// Needs a URI that has an EID, and keeps that URI's tree object.
            /// </summary>
            public LinkDocEntry(ItemURI uri, int linkId)
            {
                if (uri == null)
                    throw new ArgumentNullException(nameof(uri), "is null");
                if (!uri.HasEid)
                    throw new ArgumentNullException(nameof(uri), "has no EID");
                Hierarchy = uri.Hierarchy;
                HierarchyId = uri.HierarchyID;
                LinkId = linkId;
                Eid = uri.Eid;
            }

            public LinkDocEntry(string link)
            {
                // Parses with errors thrown, so invalid text throws here.
                var res = TryParseLink(link, true);
            }

            private LinkDocEntry() //for factory methods 
            {
            }
            public override string ToString()
            {
                return ToString(false);
            }
            public string ToString(bool forceSimple)
            {
                // Format: "linkId_hierarchyId_levels_EID", with the levels as in LinkLevel and the
                // EID always last.
                return string.Format("{0}_{1}_{2}_{3}", LinkId, HierarchyId, Hierarchy.ToLinkString(forceSimple), Eid.PathFormat());
            }

            public string ToStringWithParam(bool forceSimple)
            {
                // The key is written without "=", and Parse with includeParam expects exactly that
                // form.
                return ItemURI.PARAM_EIDLINK + ToString(forceSimple);
            }

            /// <summary>
            /// tries to parse
            /// </summary>
            /// <param name="linkEID"></param>
            /// <returns></returns>
            public static LinkDocEntry TryParse(string linkEID, bool includeParam)
            {
                // Passes false, so invalid text gives null instead of throwing.
                return Parse(linkEID, includeParam, false);
            }

            /// <summary>
            /// create from string or throws if invalid or empty
            /// </summary>
            /// <param name="linkEID"></param>
            /// <returns></returns>
            public static LinkDocEntry Parse(string linkEID, bool includeParam)
            {
                // Passes true, so invalid or empty text throws.
                return Parse(linkEID, includeParam, true);
            }

            private static LinkDocEntry Parse(string link, bool includeParam, bool ignoreParsingError)
            {
                // In this method, a true ignoreParsingError makes every failure throw, and false
                // makes failures return null.
                if (string.IsNullOrEmpty(link))
                {
                    if (ignoreParsingError)
                        throw new ArgumentNullException(nameof(link), "is null");
                    return null;
                }

                if (includeParam)
                {
                    // With includeParam, the text must begin with the case-sensitive key
                    // "eidLink", which is then cut off.
                    if (!link.StartsWith(ItemURI.PARAM_EIDLINK))
                    {
                        if (ignoreParsingError)
                            throw new ArgumentException("Link does not have param link prefix '" + ItemURI.PARAM_EIDLINK + "': " + link);
                        return null;
                    }

                    link = link.Substring(ItemURI.PARAM_EIDLINK.Length);
                }

                LinkDocEntry l = new LinkDocEntry();
                if (l.TryParseLink(link, ignoreParsingError))
                    return l;
                return null;
            }

            /// <summary>
            /// convert back to an item uri from this link
            /// </summary>
            /// <returns></returns>
            public ItemURI GetLinkItemUri()
            {
                var uri = new ItemURI(HierarchyId);
                foreach (var level in Hierarchy.Levels)
                    uri.Hierarchy.AddChild(level.LevelId, level.PrimaryKeys);
                // Goes through the Eid setter, so the returned URI holds a plain EID and no link.
                uri.Eid = Eid;
                return uri;
            }

            private bool TryParseLink(string link, bool ignoreParsingError)
            {
                if (string.IsNullOrEmpty(link))
                {
                    if (ignoreParsingError)
                        throw new ArgumentNullException(nameof(link));
                    return false;
                }
                string[] parts = link.Split(SplitPath);
                // Four parts are the minimum: two ids, one or more level parts, and the EID. An
                // empty path still gives four parts, such as "2_5__" followed by the EID, and
                // yields one level with an empty key.
                if (parts.Length < 4) //minum 4 parameters
                {
                    if (ignoreParsingError)
                        throw new ArgumentException("Link '" + link + "' is not a valid nornenia uri");
                    return false;
                }
                if (!int.TryParse(parts[0], out LinkId) || !int.TryParse(parts[1], out HierarchyId))
                {
                    if (ignoreParsingError)
                        throw new ArgumentException("Link '" + link + "' is not a valid nornenia uri");//ID not valid
                    return false;
                }
                Hierarchy = new ItemURI.HierarchyTree();

                //eid always last part
                int toParse = parts.Length - 1;
                // The last part is kept for the EID, so only the middle parts become levels.
                for (var i = 2; i < parts.Length - 1; i++)
                {
                    var part = parts[i].Split(SplitLevelId);
                    if (part.Length == 1)
                        Hierarchy.AddChild(0, part[0]);
                    else if (part.Length == 2)
                        Hierarchy.AddChild(Convert.ToInt32(part[0]), part[1]);
                    else
                        throw new ArgumentException("Link '" + link + "' is not a valid nornenia uri (" + parts[i] + " part does not contain a level id '" + link + "')");
                }

                // A null result from EID.TryParse counts as a failure, and the hierarchy built
                // above is left in place.
                Eid = Archive.EID.TryParse(parts[toParse]);
                if (Eid == null)
                {
                    if (ignoreParsingError)
                        throw new ArgumentException("Link '" + link + "' is not a valid nornenia uri (EID  not valid)");
                    return false;
                }

                return true;
            }

            internal void Simplify()
            {
                // Sets the link's level ids to 0, so later text drops the "id:" prefixes.
                this.Hierarchy.Simplify();
            }
        }
        #endregion Eid Link Class

    }
}

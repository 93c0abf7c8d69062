/*
 * Extends ItemURI with a list of readable level names, carried in a "_namedpath" parameter whose
 * levels are separated by "//". Both constructors hand that parameter name to the ItemURI
 * constructor and fill levelNames through ParseNamedPath. GetLevelNameAndUri pairs each name with
 * the base URI for that level, and both breadcrumb methods walk levels 1 to GetLevelCount,
 * stripping "container:" and "view:" prefixes. NamedPath and Url rebuild the path from levelNames,
 * and Parent drops the last name to match the base parent URI.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

using Nornenia.API;

using SearchBoxCommon;

namespace SearchBoxCommon
{
    /// <summary>
    /// Wrapper of ItemURL, add two methods to support
    /// _namedpath to display meaningful breadcrumbs
    /// in admin website and sf website.
    /// For example, http://localhost/sf/itemview.aspx?_hid=10003&_rid=10004&_did=10011529
    /// Add _namedpath as the following:
    /// http://localhost/sf/itemview.aspx?_hid=10003&_rid=10004&DID=10011529&_namedpath=TestHier%20-%20TestRepo%20-%2010011529
    /// </summary>
    [Serializable]
    [DataContract]
    public class NamedItemURI : ItemURI
    {
        /// <summary>
        /// Index 0 holds the name of level 1. Because the NamedPath and Url setters discard their
        /// values, this field is what carries the names through data-contract serialization.
        /// </summary>
        [DataMember]
        private List<string> levelNames; // level start with 1

        /// <summary>
        /// URL-decodes the whole URI, then takes everything after the last "&amp;_namedpath=" as
        /// the named path, so "...&amp;_did=5&amp;_namedpath=Hier//Repo" gives ["Hier","Repo"].
        /// Only a marker preceded by '&amp;' is found; without one, levelNames stays empty.
        /// </summary>
        [Obsolete]
        public NamedItemURI(string uri)
            : base(uri, new string[] { PARAM_NAMED_PATH })
        {
            uri = HttpUtility.UrlDecode(uri);

            int indexNamedpath = uri.LastIndexOf(NAMED_PATH_PREFIX + "=");

            if (indexNamedpath != -1)
            {
                string namedPath = uri.Substring(indexNamedpath + (NAMED_PATH_PREFIX + "=").Length);

                levelNames = ParseNamedPath(namedPath);
                return;
            }
            levelNames = new List<string>();
        }



        /// <summary>
        /// The named path is parsed as given, without URL decoding. A null or empty namedPath
        /// leaves levelNames empty.
        /// </summary>
        public NamedItemURI(string uri, string namedPath)
            : base(uri, new string[] { PARAM_NAMED_PATH })
        {
            uri = uri + "&" + HttpUtility.UrlDecode(namedPath);

            if (!String.IsNullOrEmpty(namedPath))
            {
                levelNames = ParseNamedPath(namedPath);
                return;
            }
            levelNames = new List<string>();

        }

        /// <summary>
        /// These are public static fields rather than constants. NAMED_PATH_PREFIX is computed from
        /// PARAM_NAMED_PATH once, when the type is initialised.
        /// </summary>
        public static string PARAM_NAMED_PATH = "_namedpath";
        public static string NAMED_PATH_PREFIX = "&" + PARAM_NAMED_PATH;

        /// <summary>
        /// HtmlConnector is percent-encoded text (two spaces, '&gt;', two spaces) placed between
        /// HTML breadcrumb parts. TextConnector matches the separator that ParseNamedPath splits
        /// on.
        /// </summary>
        public static string HtmlConnector { get { return "%20%20%3E%20%20"; } }
        public static string TextConnector { get { return "//"; } }

        /// <summary>
        /// Splits on "//" from left to right and always adds at least one entry. For example,
        /// "A//B" gives ["A","B"], "A//" gives ["A",""] and "" gives [""]. On the last pass index
        /// is -1, so the length check keeps Substring in range before the loop exits.
        /// </summary>
        private List<string> ParseNamedPath(string namedPath)
        {
            List<string> result = new List<string>();

            int index = 0;
            string levelName = "";

            while (index >= 0)
            {
                index = namedPath.IndexOf("//");

                if (index >= 0) //there exists the deliminator
                {
                    levelName = namedPath.Substring(0, index);
                }
                else  // the last lelelName
                {
                    levelName = namedPath;
                }
                result.Add(levelName);

                //get the remaining string
                if (namedPath.Length < (index + 2))
                {
                    namedPath = "";
                }
                else
                {
                    namedPath = namedPath.Substring(index + 2); //2 is the deliminator length
                }
            }

            return result;
        }

        /// <summary>
        /// The URI always comes from the base GetUri. The name comes from levelNames[level - 1]
        /// only when level is at least 1 and the list is non-empty, so level 0 or an empty list
        /// gives "". When names exist, level must not exceed levelNames.Count, or the index throws.
        /// </summary>
        public void GetLevelNameAndUri(int level, out string name, out string uri)
        {
            name = string.Empty;
            uri = string.Empty;

            uri = GetUri(level);

            if (level > 0)
            {
                if (levelNames.Count > 0)
                {
                    name = levelNames[level - 1];
                }
            }
            else
            {
                name = "";
            }
        }

        /// <summary>
        /// Produces one trimmed, prefix-stripped name per base level, so names "container:Hier" and
        /// "view:Repo" give ["Hier","Repo"]. The count comes from GetLevelCount rather than
        /// levelNames, so the two must agree.
        /// </summary>
        public List<string> GetBreadCrumbList()
        {
            int count = GetLevelCount();
            List<string> result = new List<string>(count);

            if (count > 0)
            {
                for (int i = 1; i <= count; i++)
                {

                    string namedPath = "";
                    string url = "";
                    GetLevelNameAndUri(i, out namedPath, out url);

                    // remove the "container:"
                    namedPath = namedPath.Replace("container:", "").Replace("view:", "");
                    result.Add(namedPath.Trim());
                }
            }
            return result;
        }

        /// <summary>
        /// Walks the levels the same way as GetBreadCrumbList, but joins the names with
        /// HtmlConnector and does not trim them. "Hier" and "Repo" give "Hier%20%20%3E%20%20Repo",
        /// and zero levels return "" at once.
        /// </summary>
        public string GetBreadCrumbHtml()
        {
            int count = GetLevelCount();

            if (count == 0)
            {
                return "";
            }

            string result = "";

            for (int i = 1; i <= count; i++)
            {
                string breadcrumb = "";
                string uri = "";
                GetLevelNameAndUri(i, out breadcrumb, out uri);

                // remove the "container:"
                breadcrumb = breadcrumb.Replace("container:", "").Replace("view:", "");

                if (i > 1)
                {
                    result = result + HtmlConnector;
                }

                result += breadcrumb;
            }
            return result;
        }

        /// <summary>
        /// Joins every name except the last with "//" and pairs the result with the base Parent
        /// URL. With one name or none, the path is empty, so the parent has no level names.
        /// </summary>
        public NamedItemURI Parent
        {
            get
            {
                string namedpath = "";
                for (int i = 0; i < levelNames.Count - 1; i++)
                {
                    namedpath = namedpath + (string.IsNullOrEmpty(namedpath) ? "" : "//") + levelNames[i];
                }
                return new NamedItemURI(base.Parent.Url, namedpath);
            }
        }

        /// <summary>
        /// Joins levelNames with "//", but the separator is left out while the text built so far is
        /// empty, so leading empty names vanish: ["","B"] gives "B". The setter discards its value.
        /// </summary>
        [DataMember]
        public string NamedPath
        {
            get
            {
                var namedPath = "";
                for (int i = 0; i < levelNames.Count; i++)
                {
                    namedPath = namedPath + (string.IsNullOrEmpty(namedPath) ? "" : "//") + levelNames[i];
                }
                return namedPath;
            }
            set { }
        }

        /// <summary>
        /// Appends "&amp;_namedpath=" and the unencoded named path to the base URL. Declared
        /// without override, so a call through an ItemURI reference gets the base Url without the
        /// named path.
        /// </summary>
        [DataMember]
        public string Url
        {
            get { return base.Url + NAMED_PATH_PREFIX + "=" + NamedPath; }
            set { }
        }

    }
}

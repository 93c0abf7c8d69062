/*
 * Holds the state of one search: its session ID, the search form, the starting path, the sort
 * choices for child items and documents, and the result mode. The whole object round-trips as XML
 * through XmlSerializer. ParentPath parses the starting path into a URI object and returns the
 * parent, so results can be shown one level up. sortValues is left out of the XML and comes back
 * null after deserialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Nornenia.API;

namespace SearchBoxCommon
{
    [Serializable()]
    public class SearchContent
    {
        public string sessionID;
        public SearchForm searchForm;

        string path;

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public string ParentPath
        {
            get
            {
                //Search is starting out at some path -- return its parent so that we may display the search results
                IUri uri;
                // Any URI that is not an XmlItemURI is cast to ItemURI, so any other IUri type
                // throws InvalidCastException here.
                uri = ItemURI.NewUriType(path);

                if (uri is XmlItemURI)
                    return ((XmlItemURI)uri).ParentUrl();
                else
                    return ((ItemURI)uri).Parent.Url;
            }
        }
        public string orderKidsBy;
        public string orderKidsAscDesc;
        public string orderDocsBy;
        public string orderDocsAscDesc;
        public ResultModeType resultMode;
        /// <summary>
        /// XmlSerializer cannot handle Dictionary, so this field is left out of the XML.
        /// </summary>
        [XmlIgnore]
        public Dictionary<int, string> sortValues;

        public SearchContent()
        {
            // XmlSerializer also runs this constructor, so searchForm is non-null unless the XML
            // assigns it otherwise.
            searchForm = new SearchForm();
        }

        /// <summary>
        /// Each call builds a new serializer; malformed XML makes Deserialize throw
        /// InvalidOperationException.
        /// </summary>
        public static SearchContent deserialize(string xml)
        {
            StringReader sr = new StringReader(xml);
            XmlSerializer ser = new XmlSerializer(typeof(SearchContent));
            return (SearchContent)ser.Deserialize(sr);
        }

        public static string serialize(SearchContent sc)
        {
            StringWriter sw = new StringWriter();
            XmlSerializer ser = new XmlSerializer(typeof(SearchContent));
            ser.Serialize(sw, sc);
            string xml = sw.ToString();
            sw.Close();

            return xml;
        }
    }
}

/*
 * Reads a configuration section into a list of Interception records, one per Plugin child in
 * document order. Each record takes its interceptor, interceptee and point from the id, class and
 * event attributes.
 */
using System.Configuration;
using System.Xml;
using Nornenia;
using Nornenia.Archive;

namespace wpcommon
{
    public class Interception
    {
        public string interceptor;
        public string interceptee;
        public string point;

        public Interception()
        {
        }
        /// <summary>
        /// For example, id "x", class "y" and event "z" give "x-&gt;y/z".
        /// </summary>
        public override string ToString()
        {
            return interceptor + "->" + interceptee + "/" + point;
        }
    }

    public class InterceptorsSectionHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            XmlNodeList items = section.SelectNodes("Plugin");
            System.Collections.ArrayList list = new System.Collections.ArrayList();

            foreach (XmlNode i in items)
            {
                list.Add(Create(i));
            }
            return list;
        }

        /// <summary>
        /// If a Plugin element lacks any of the three attributes, the indexer returns null and the
        /// Value read throws NullReferenceException.
        /// </summary>
        private Interception Create(XmlNode plugin)
        {
            Interception item = new Interception();
            item.interceptor = plugin.Attributes["id"].Value;
            item.interceptee = plugin.Attributes["class"].Value;
            item.point = plugin.Attributes["event"].Value;
            return item;
        }

    }


}

using System;
using System.Configuration;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// Links into the web client for feeds, mails and notifications (UnifyWcf feed/share/reminder
    /// texts). The client's address is the appSetting "ApplicationPath" (the setting UnifyWcf
    /// already reads), "/" when it is missing; an item is opened with its item URI and, when
    /// known, its breadcrumb path.
    /// </summary>
    public static class UriLinkBuilder
    {
        private static string BaseUrl
        {
            get
            {
                string path = ConfigurationManager.AppSettings["ApplicationPath"];
                if (string.IsNullOrWhiteSpace(path)) path = "/";
                return path.EndsWith("/") ? path : path + "/";
            }
        }

        /// <summary>Href that opens the item in the web client, e.g. "/browse?itemUri=3%2F12&amp;path=Site%2FFolder".</summary>
        public static string BrowseItemUri(string itemUri, string breadcrumb)
        {
            string link = BaseUrl + "browse?itemUri=" + Uri.EscapeDataString(itemUri ?? string.Empty);
            if (!string.IsNullOrEmpty(breadcrumb))
            {
                link += "&path=" + Uri.EscapeDataString(breadcrumb);
            }
            return link;
        }

        /// <summary>The browse link of an item as a Uri (absolute when ApplicationPath is absolute, else relative).</summary>
        public static Uri BrowseItemUriUri(string itemUri)
        {
            return new Uri(BrowseItemUri(itemUri, null), UriKind.RelativeOrAbsolute);
        }
    }
}

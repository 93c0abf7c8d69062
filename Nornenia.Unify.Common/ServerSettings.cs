using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// The Unify server's own settings, stored inside <see cref="UnifyUserData"/> as public user data
    /// (UnifyWcf, SearchManager, NorneniaWCF.ServerSettings; the web API's
    /// PampamWebServiceCallbacks): the language of the notification templates ("DE" picks
    /// the German ones), the senders and templates of reminder and share mails, the mail addresses
    /// that get no share notification, and the archive options of the global sites.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class ServerSettings
    {
        /// <summary>Retention and storage scheme for the documents archived below one site.</summary>
        [Serializable]
        [DataContract]
        public partial class ArchiveOptions
        {
            /// <summary>Item URI of the site the options belong to.</summary>
            [DataMember] public string ItemUri { get; set; }
            /// <summary>null = the archive's own retention.</summary>
            [DataMember] public int? RetentionTimeMonth { get; set; }
            /// <summary>0 = the archive's own storage scheme.</summary>
            [DataMember] public int StorageScheme { get; set; }

            public override string ToString()
            {
                return $"ItemUri: {ItemUri}, RetentionTimeMonth: {RetentionTimeMonth}, StorageScheme: {StorageScheme}";
            }
        }

        public ServerSettings()
        {
            Language = "EN";
            SkipNotificationSenderEmails = new List<string>();
            SiteArchiveOptions = new List<ArchiveOptions>();
        }

        [DataMember] public string Language { get; set; }
        [DataMember] public List<string> SkipNotificationSenderEmails { get; set; }
        [DataMember] public List<ArchiveOptions> SiteArchiveOptions { get; set; }

        [DataMember] public string ReminderSenderName { get; set; }
        [DataMember] public string ReminderSenderAddress { get; set; }
        [DataMember] public string ReminderTitleDocumentDE { get; set; }
        [DataMember] public string ReminderTitleDocumentEN { get; set; }
        [DataMember] public string ReminderTitleElementDE { get; set; }
        [DataMember] public string ReminderTitleElementEN { get; set; }
        [DataMember] public string ReminderTemplateDocumentDE { get; set; }
        [DataMember] public string ReminderTemplateDocumentEN { get; set; }
        [DataMember] public string ReminderTemplateElementDE { get; set; }
        [DataMember] public string ReminderTemplateElementEN { get; set; }
        [DataMember] public string ReminderGroupTitleDocumentDE { get; set; }
        [DataMember] public string ReminderGroupTitleDocumentEN { get; set; }
        [DataMember] public string ReminderGroupTitleElementDE { get; set; }
        [DataMember] public string ReminderGroupTitleElementEN { get; set; }
        [DataMember] public string ReminderGroupTemplateDocumentDE { get; set; }
        [DataMember] public string ReminderGroupTemplateDocumentEN { get; set; }
        [DataMember] public string ReminderGroupTemplateElementDE { get; set; }
        [DataMember] public string ReminderGroupTemplateElementEN { get; set; }

        [DataMember] public string ShareSenderName { get; set; }
        [DataMember] public string ShareSenderAddress { get; set; }
        [DataMember] public string ShareTitleDocumentDE { get; set; }
        [DataMember] public string ShareTitleDocumentEN { get; set; }
        [DataMember] public string ShareTitleElementDE { get; set; }
        [DataMember] public string ShareTitleElementEN { get; set; }
        [DataMember] public string ShareTemplateDocumentDE { get; set; }
        [DataMember] public string ShareTemplateDocumentEN { get; set; }
        [DataMember] public string ShareTemplateElementDE { get; set; }
        [DataMember] public string ShareTemplateElementEN { get; set; }
        [DataMember] public string ShareGroupSenderName { get; set; }
        [DataMember] public string ShareGroupSenderAddress { get; set; }
        [DataMember] public string ShareGroupTitleDocumentDE { get; set; }
        [DataMember] public string ShareGroupTitleDocumentEN { get; set; }
        [DataMember] public string ShareGroupTitleElementDE { get; set; }
        [DataMember] public string ShareGroupTitleElementEN { get; set; }
        [DataMember] public string ShareGroupTemplateDocumentDE { get; set; }
        [DataMember] public string ShareGroupTemplateDocumentEN { get; set; }
        [DataMember] public string ShareGroupTemplateElementDE { get; set; }
        [DataMember] public string ShareGroupTemplateElementEN { get; set; }

        /// <summary>
        /// The archive options of the site that holds <paramref name="itemUri"/>: the entry whose site URI
        /// equals the item URI or is the longest prefix of it ending at a '/'; null when none fits.
        /// (An ItemURI converts implicitly to its text.)
        /// </summary>
        public ArchiveOptions ArchiveOptionFind(string itemUri)
        {
            if (string.IsNullOrEmpty(itemUri) || SiteArchiveOptions == null)
            {
                return null;
            }

            string uri = Normalize(itemUri);
            return SiteArchiveOptions
                .Where(o => o != null && !string.IsNullOrEmpty(o.ItemUri))
                .Where(o =>
                {
                    string site = Normalize(o.ItemUri);
                    return string.Equals(uri, site, StringComparison.OrdinalIgnoreCase)
                        || uri.StartsWith(site + "/", StringComparison.OrdinalIgnoreCase);
                })
                .OrderByDescending(o => Normalize(o.ItemUri).Length)
                .FirstOrDefault();
        }

        /// <summary>
        /// Sets the archive options of the site <paramref name="siteItemUri"/>, replacing earlier ones;
        /// null options remove them.
        /// </summary>
        public void ArchiveOptionSet(string siteItemUri, ArchiveOptions options)
        {
            if (string.IsNullOrEmpty(siteItemUri))
            {
                throw new ArgumentNullException(nameof(siteItemUri));
            }

            if (SiteArchiveOptions == null)
            {
                SiteArchiveOptions = new List<ArchiveOptions>();
            }

            string site = Normalize(siteItemUri);
            SiteArchiveOptions.RemoveAll(o => o == null || string.Equals(Normalize(o.ItemUri), site, StringComparison.OrdinalIgnoreCase));

            if (options != null)
            {
                SiteArchiveOptions.Add(new ArchiveOptions
                {
                    ItemUri = siteItemUri,
                    RetentionTimeMonth = options.RetentionTimeMonth,
                    StorageScheme = options.StorageScheme
                });
            }
        }

        private static string Normalize(string uri)
        {
            return (uri ?? string.Empty).TrimEnd('/');
        }
    }
}

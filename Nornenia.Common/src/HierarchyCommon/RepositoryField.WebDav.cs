using Nornenia.API;

namespace HierarchyCommon
{
    // Added for part 022 (NorneniaWCF.10.cs WebDAV document lookup, NorneniaWCF.11.cs folder field list).
    public partial class RepositoryField
    {
        /// <summary>The name of the field in WebDAV paths: its web link name, else its name.</summary>
        public string webdavName
        {
            get { return string.IsNullOrEmpty(WebLinkName) ? Name : WebLinkName; }
        }

        /// <summary>The field as an empty value of its column: name, database type, length and precision.</summary>
        public NameValueEx ToNameValueEx()
        {
            return new NameValueEx(ColumnName, null, DbType, DataLength, Scale ?? 0, DataPrecision);
        }
    }
}

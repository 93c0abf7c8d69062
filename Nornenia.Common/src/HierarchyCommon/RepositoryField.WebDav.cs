using Nornenia.API;

namespace HierarchyCommon
{
    // Used by NorneniaWCF's WebDAV document lookup and folder field list.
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

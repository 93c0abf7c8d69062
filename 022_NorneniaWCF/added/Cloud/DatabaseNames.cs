using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.DB;
using Nornenia.WCF.Cloud;
using static Nornenia.DB.DBAccess;

namespace Nornenia.WCF
{
    /// <summary>
    /// Database access of the O365 cloud-sync documents (NorneniaWCF.DocumentOperations.cs): the
    /// group of a document (its O365_ attributes) in table CloudSyncGroupOfDocument of the Nornenia
    /// schema (schema/325_wcf_cloudsync.sql), and the flag that keeps the fulltext conversion away
    /// from a new cloud document.
    /// </summary>
    public class DatabaseNames
    {
        /// <summary>Name of the document value that tells the text conversion to skip the new content.</summary>
        public const string NewContentToTextUnableName = "NEWCONTENT_TOTEXT_UNABLE";

        public DatabaseNames(string schema)
        {
            Schema = schema;
        }

        public string Schema { get; }

        private string Table
        {
            get { return (string.IsNullOrEmpty(Schema) ? "" : Schema + ".") + "CloudSyncGroupOfDocument"; }
        }

        /// <summary>The cloud-sync group of the document, or null when it has none.</summary>
        public CloudSyncO365 GetGroupOfDocument(NorneniaDBConnection db, IDbTransaction transaction, EID eid)
        {
            if (eid == null)
                return null;
            using (NorneniaDBCommand cmd = db.CreateCommand(transaction))
            {
                string pEid = cmd.AddParameterIn("eid", DbType.String, eid.TextEid);
                cmd.CommandText = "SELECT Attributes FROM " + Table + " WHERE Eid = " + pEid;
                object value = cmd.ExecuteScalar();
                if (value == null || value == DBNull.Value)
                    return null;
                var attributes = JsonConvert.DeserializeObject<Dictionary<string, object>>(Convert.ToString(value));
                return CloudSyncO365.TryCreate(attributes.Select(a => new NameValue(a.Key, a.Value)));
            }
        }

        /// <summary>Stores the cloud-sync group of a newly archived document; the id of the group row.</summary>
        public int InsertGroupOfDocument(NorneniaDBConnection db, IDbTransaction transaction, EID eid, CloudSyncO365 cloudSync)
        {
            if (eid == null)
                throw new ArgumentNullException(nameof(eid));
            if (cloudSync == null)
                throw new ArgumentNullException(nameof(cloudSync));
            var attributes = new Dictionary<string, object>();
            cloudSync.GetAttributes(attributes);
            using (NorneniaDBCommand cmd = db.CreateCommand(transaction))
            {
                string pEid = cmd.AddParameterIn("eid", DbType.String, eid.TextEid);
                string pAttributes = cmd.AddParameterIn("attributes", DbType.String, JsonConvert.SerializeObject(attributes));
                cmd.CommandText = "INSERT INTO " + Table + " (Eid, Attributes) VALUES (" + pEid + ", " + pAttributes + ")";
                cmd.ExecuteNonQuery();
            }
            using (NorneniaDBCommand cmd = db.CreateCommand(transaction))
            {
                string pEid = cmd.AddParameterIn("eid", DbType.String, eid.TextEid);
                cmd.CommandText = "SELECT GroupId FROM " + Table + " WHERE Eid = " + pEid;
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>Marks the document so that its new content is not converted to text (the cloud keeps the editable original).</summary>
        public void SetNewContentToTextUnable(IDocument document, bool unable)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));
            document.UserProps[NewContentToTextUnableName] = new DescValue(NewContentToTextUnableName, unable ? 1 : 0);
        }
    }
}

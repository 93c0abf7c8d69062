using System;
using System.Collections.Generic;
using System.Data;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.DB;
using Nornenia.WCF.Cloud;
using static Nornenia.DB.DBAccess;

namespace Nornenia.WCF
{
    /// <summary>
    /// Database access of the O365 cloud-sync documents (NorneniaWCF.DocumentCreateEx and others): the
    /// group of a document (its O365_ attributes), kept in the same store as the cloud-sync values
    /// that DocumentModify adds and the cloud-item lookup reads (Cloud.DataAccess, table
    /// NORNENIA_CLOUDSYNC, schema/330_wcf_cloudsync.sql), and the flag that keeps the fulltext
    /// conversion away from a new cloud document.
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

        /// <summary>The cloud-sync group of the document, or null when it has none.</summary>
        public CloudSyncO365 GetGroupOfDocument(NorneniaDBConnection db, IDbTransaction transaction, EID eid)
        {
            if (eid == null)
                return null;
            return new DALCloud(Schema).GetCloudSyncO365(db, transaction, eid);
        }

        /// <summary>Stores the cloud-sync group of a newly archived document; the number of values stored.
        /// A document that has a group already is refused.</summary>
        public int InsertGroupOfDocument(NorneniaDBConnection db, IDbTransaction transaction, EID eid, CloudSyncO365 cloudSync)
        {
            if (eid == null)
                throw new ArgumentNullException(nameof(eid));
            if (cloudSync == null)
                throw new ArgumentNullException(nameof(cloudSync));
            int written = new Cloud.DataAccess(Schema).AddCloudInfoIfDoesNotExist(db, transaction, eid, cloudSync);
            if (written == 0)
                throw new InvalidOperationException("The document " + eid.TextEid + " has a cloud-sync group already.");
            return written;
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

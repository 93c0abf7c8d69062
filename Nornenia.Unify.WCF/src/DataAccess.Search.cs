using System.Collections.Generic;
using System.Data;
using Nornenia.Unify.Common;
using Nornenia.DB;
using wpcommon;
using static Nornenia.DB.DBAccess;

namespace Nornenia.Unify.WCF
{
    public partial class DataAccess
    {
        /// <summary>
        /// Deletes the tenant's queued fulltext requests (IP_FULLTEXT) for items of one hierarchy: those whose item uri
        /// starts with the hierarchy's short root url (LIKE root + '%') (UnifyWcf.SearchRequestReIndex with clearFulltextTables).
        /// </summary>
        public int SearchDeleteQueueByHierarchyId(NorneniaDBConnection dbConn, IDbTransaction dbTran, int hierarchyId, int tenantId)
        {
            string rootUrl = new Nornenia.API.ItemURI(hierarchyId).ShortRootUrl;
            using (DBContext ctx = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, true))
            {
                using (NorneniaDBCommand cmd = ctx.Connection.CreateCommand(ctx.Transaction))
                {
                    cmd.CommandText = string.Format("DELETE FROM {0} WHERE {0}.{1} = {2} AND {0}.{3} LIKE {4}",
                        ipFulltext.TableName,
                        ipFulltext.TENANT_ID.Name,
                        cmd.AddParameterIn(ipFulltext.TENANT_ID, tenantId),
                        ipFulltext.FT_ITEMURI.Name,
                        cmd.AddParameterIn(ipFulltext.FT_ITEMURI, rootUrl + "%"));
                    return cmd.ExecuteNonQuery();
                }
            }
        }
    
        /// <summary>The tenant's search forms, read outside any transaction (UnifyWcf.ListSearchFormInfos).</summary>
        public List<SearchFormInfo> GetSearchFormInfos(NorneniaDBConnection con, int tenantId)
        {
            return GetSearchFormInfos(con, null, tenantId);
        }
    }
}

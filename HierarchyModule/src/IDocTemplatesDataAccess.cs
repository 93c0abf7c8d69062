/*
 * Declares the storage contract for per-tenant document template entries (create, read, filtered
 * find, update, delete) and for reading or changing an item status keyed by hierarchy id and
 * document id. The template methods take the connection and transaction last, as optional
 * arguments defaulting to null.
 */
using System.Collections.Generic;
using System.Data;

using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;


namespace HierarchyModule
{
    public interface IDocTemplatesDataAccess
    {
        DataAccess.DocTemplateEntry DocTemplate_Create(DataAccess.DocTemplateEntry newEntry, NorneniaDBConnection dbCon = null, IDbTransaction dbTrn = null);
        DataAccess.DocTemplateEntry DocTemplate_Read(int tenantId, long id, NorneniaDBConnection dbCon = null, IDbTransaction dbTrn = null);
        /// <summary>
        /// Only tenantId is required; isDefault, ids and templatePath are each optional and default
        /// to null.
        /// </summary>
        List<DataAccess.DocTemplateEntry> DocTemplate_Find(int tenantId, bool? isDefault = null, long[] ids = null, string templatePath = null, NorneniaDBConnection dbCon = null, IDbTransaction dbTrn = null);
        DataAccess.DocTemplateEntry DocTemplate_Update(DataAccess.DocTemplateEntry existingEntry, NorneniaDBConnection dbCon = null, IDbTransaction dbTrn = null);
        bool DocTemplate_Delete(int tenantId, long id, NorneniaDBConnection dbCon = null, IDbTransaction dbTrn = null);

        /// <summary>
        /// Unlike the template methods, the status methods take connection and transaction first
        /// with no defaults, so every call must pass both explicitly.
        /// </summary>
        Nornenia.Unify.Common.ItemStatuses ItemStatus_Get(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, string docId);
        int ItemStatus_Change(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, string docId, Nornenia.Unify.Common.ItemStatuses changeStatus, bool add);
    }
}

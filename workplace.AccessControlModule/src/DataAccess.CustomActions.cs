namespace workplace.AccessControlModule
{
    using System;
    using System.Data;
    using Nornenia.API;
    using wpcommon;
    using static Nornenia.DB.DBAccess;

    /// <summary>
    /// The custom action members of DataAccess that AccessControlModule calls and that the
    /// other DataAccess files do not hold. They work on the CustomAction table through the other custom
    /// action helpers of DataAccess: the "mode" flag of a predefined action marks it
    /// obsolete (SetPredefinedCustomActionsMode / DeleteModeCustomActions).
    /// </summary>
    public partial class DataAccess
    {
        /// <summary>The action with this id, or null (see GetCustomAction).</summary>
        internal CustomAction GetCustomActionById(int id)
        {
            return GetCustomAction(id);
        }

        /// <summary>
        /// Sets the obsolete flag (mode) of one predefined action (id) or, with a null id, of all
        /// predefined actions. Returns the number of rows changed.
        /// </summary>
        internal int MarkPreDefinedCustomAction(int? id, bool obsolete, DBConnectionLogger connection = null, IDbTransaction transaction = null)
        {
            return SetPredefinedCustomActionsMode(id, obsolete, connection, transaction);
        }

        /// <summary>
        /// Deletes the actions marked obsolete, on the caller's connection and transaction or on an own
        /// one that is committed here.
        /// </summary>
        internal void DeleteObsoleteCustomActions(DBConnectionLogger connection = null, IDbTransaction transaction = null)
        {
            using (DBContextLogger context = ConfigurationFileManager.CreateOrShareConnectionLogger(connection, transaction, true))
            {
                DeleteModeCustomActions((DBConnectionLogger)context.Connection, context.Transaction);
                context.Commit();
            }
        }

        /// <summary>
        /// Deletes the actions of a pagelet with this html id; predefined actions only when
        /// includeDefault is true. Returns the number of rows deleted.
        /// </summary>
        internal int DeleteAllCustomAction(string pagelet, string htmlId, bool includeDefault)
        {
            using (DBContext context = ConfigurationFileManager.CreateOrShareConnection(null, null, true))
            using (var delete = context.Connection.CreateDelete(context.Transaction, ConfigurationFileManager.NorneniaDbSchema + Constants.CustomActions))
            {
                delete.AddConditionEqual(Constants.CustomActions_Pagelet, DbType.String, pagelet ?? string.Empty);
                delete.AddConditionEqual(Constants.CustomActions_Html_id, DbType.String, htmlId ?? string.Empty);
                if (!includeDefault)
                {
                    delete.AddConditionEqual(Constants.CustomActions_Predefined, DbType.Boolean, false);
                }
                int rows = delete.Execute();
                context.Commit();
                return rows;
            }
        }

        /// <summary>
        /// Restores the defaults of a tenant: deletes the tenant's own (not predefined) actions, of one
        /// pagelet or, with an empty pagelet, of all pagelets. Returns the number of rows deleted.
        /// </summary>
        internal int ResetCustomAction(string pagelet, int tenantId)
        {
            using (DBContext context = ConfigurationFileManager.CreateOrShareConnection(null, null, true))
            using (var delete = context.Connection.CreateDelete(context.Transaction, ConfigurationFileManager.NorneniaDbSchema + Constants.CustomActions))
            {
                delete.AddConditionEqual(Constants.CustomActions_CiboTenantId, DbType.Int32, tenantId);
                delete.AddConditionEqual(Constants.CustomActions_Predefined, DbType.Boolean, false);
                if (!string.IsNullOrEmpty(pagelet))
                {
                    delete.AddConditionEqual(Constants.CustomActions_Pagelet, DbType.String, pagelet);
                }
                int rows = delete.Execute();
                context.Commit();
                return rows;
            }
        }

        /// <summary>
        /// Used for an explicit toolbar position on insert (the toolbar counterpart of GetIndexesPlanC):
        /// a position past the end of the page's toolbar of this tenant is moved to just after its last
        /// button. Writes nothing; returns 0.
        /// </summary>
        internal int GetTbButtonOrderPlanC(CustomAction customAction, NorneniaDBConnection dbconnect, IDbTransaction transaction)
        {
            using (NorneniaDBCommand command = dbconnect.CreateCommand(transaction))
            {
                command.CommandText = string.Format("select max({0}) from {1} where {2} = {3} and {4} = {5} and {6} <> {7}",
                    TB_ORDER,
                    ConfigurationFileManager.NorneniaDbSchema + Constants.CustomActions,
                    COLUMN_PAGE, command.AddParameterIn("page", DbType.Int32, Convert.ToInt32(customAction.Page)),
                    Constants.CustomActions_CiboTenantId, command.AddParameterIn("tenant", DbType.Int32, customAction.TenantId),
                    COLUMN_ID, command.AddParameterIn("id", DbType.Int32, customAction.Id));
                object result = command.ExecuteScalar();
                int last = (result == null || Convert.IsDBNull(result)) ? 0 : Convert.ToInt32(result);
                if (customAction.TbButtonOrder > last + 1)
                {
                    customAction.TbButtonOrder = Convert.ToInt16(last + 1);
                }
            }
            return 0;
        }
    }
}

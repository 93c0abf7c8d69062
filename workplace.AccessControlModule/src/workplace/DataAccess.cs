/*
 * Writes CustomAction rows for the access-control module: inserting and updating one action,
 * switching the mode flag on predefined actions, deleting rows whose mode is set, and copying a
 * row while menu items are placed. InsertCustomAction and UpdateCustomAction both map the action's
 * properties into a column-to-value dictionary. Empty strings, a zero AclId and a non-positive
 * GUID become DBNull, and the dictionary goes to a command builder from the Nornenia DB layer.
 * Each of the two picks the logging variant of the builder when the connection is a
 * DBConnectionLogger. In non-silent mode the insert works out menu and toolbar order from existing
 * rows through ExecuteScalar and GetIndexesPlanC on the caller's transaction, then commits that
 * transaction itself.
 */
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using wpcommon;

namespace workplace
{
    namespace AccessControlModule
    {
        public partial class DataAccess
        {
            /// <summary>
            /// Inserts one CustomAction row and returns customAction.Id, which is set from the
            /// generated key when the insert runs. When silent is true the caller's transaction is
            /// left open, order values and Html_id are written as given, and no duplicate check is
            /// made. Otherwise the method reads order values, may add a row through
            /// GetIndexesPlanC, and commits the transaction before returning. The passed object is
            /// changed in place: Predefined, GUID, both orders, Html_id and Id can all be
            /// overwritten.
            /// </summary>
            internal int InsertCustomAction(CustomAction customAction, NorneniaDBConnection dbconnect, IDbTransaction transaction, bool silent)
            {
                // Stays null in silent mode, which also turns off the duplicate check in the
                // insert loop below.
                CustomActionList customActionList = null;

                // zajistime, ze nebudeme klonovat nebo menit predefined akci
                if (customAction.TenantId != 0)
                {
                    // Only actions with tenant 0 keep the Predefined flag they arrive with.
                    customAction.Predefined = false;
                }

                // Values are captured here, before the order and Html_id adjustments further down.
                // Those entries are refreshed after the adjustments, before the insert is built.
                Dictionary<string, object> changedValues = new Dictionary<string, object>();
                // Null or empty strings are stored as DBNull rather than as an empty string; Icon,
                // Link and Condition below follow the same rule.
                if (string.IsNullOrEmpty(customAction.Title))
                {
                    changedValues.Add(Constants.CustomActions_Title, DBNull.Value);
                }
                else
                {
                    changedValues.Add(Constants.CustomActions_Title, customAction.Title);
                }
                if (string.IsNullOrEmpty(customAction.Icon))
                {
                    changedValues.Add(Constants.CustomActions_Icon, DBNull.Value);
                }
                else
                {
                    changedValues.Add(Constants.CustomActions_Icon, customAction.Icon);
                }
                if (string.IsNullOrEmpty(customAction.Link))
                {
                    changedValues.Add(Constants.CustomActions_LinkURI, DBNull.Value);
                }
                else
                {
                    changedValues.Add(Constants.CustomActions_LinkURI, customAction.Link);
                }
                // Page is stored as its integer value.
                changedValues.Add(Constants.CustomActions_Page, (int)customAction.Page);
                changedValues.Add(Constants.CustomActions_Pagelet, customAction.Pagelet);
                changedValues.Add(Constants.CustomActions_Visible, customAction.Visible);
                changedValues.Add(Constants.CustomActions_Html_id, customAction.Html_id);
                if (string.IsNullOrEmpty(customAction.Condition))
                {
                    changedValues.Add(Constants.CustomActions_Condition, DBNull.Value);
                }
                else
                {
                    changedValues.Add(Constants.CustomActions_Condition, customAction.Condition);
                }
                changedValues.Add(Constants.CustomActions_Mode, customAction.Mode);
                changedValues.Add(Constants.CustomActions_Predefined, customAction.Predefined);
                changedValues.Add(Constants.CustomActions_ShowAsButton, customAction.ShowAsButton);
                changedValues.Add(Constants.CustomActions_OnlyForTBButton, customAction.OnlyForTBButton);
                changedValues.Add(Constants.CustomActions_MenuItemOrder, customAction.MenuItemOrder);
                changedValues.Add(Constants.CustomActions_TBButtonOrder, customAction.TbButtonOrder);
                // An AclId of 0 is stored as DBNull.
                if (customAction.AclId == 0)
                {
                    changedValues.Add(Constants.CustomActions_AclId, DBNull.Value);
                }
                else
                {
                    changedValues.Add(Constants.CustomActions_AclId, customAction.AclId);
                }
                int tenantId = customAction.TenantId;
                // With no tenant but a positive DepartmentId, the department number becomes the
                // tenant column value; for example TenantId 0 and DepartmentId 12 give 12. The
                // insert loop later sets this same column again from lTenants.
                if (customAction.DepartmentId > 0 && customAction.TenantId == 0)
                {
                    tenantId = customAction.DepartmentId;
                }
                changedValues.Add(Constants.CustomActions_CiboTenantId, tenantId);

                // Zero or negative GUIDs are written as DBNull.
                if (customAction.GUID <= 0)
                {
                    changedValues.Add(Constants.CustomActions_GUID, DBNull.Value);
                }
                else
                {
                    changedValues.Add(Constants.CustomActions_GUID, customAction.GUID);
                }

                // lTenants holds a single entry, customAction.TenantId, so the insert loop below
                // runs exactly once.
                List<int> lTenants = new List<int>();
                lTenants.Add(customAction.TenantId);

                // The GUID returned by localization is written back to the action and to
                // changedValues.
                if (ConfigurationFileManager.CustomLocalization)
                {
                    customAction.GUID =
                        LocalizationUtilityDB.SaveLocalization(dbconnect, transaction, customAction.GUID,
                            customAction.Title);
                    // A non-positive GUID from localization maps to DBNull, the same rule applied
                    // above.
                    changedValues[Constants.CustomActions_GUID] = customAction.GUID <= 0 ? (object)DBNull.Value : customAction.GUID;
                }


                if (!silent)
                {
                    // Loaded with the Html_id as received, before the class tokens are stripped
                    // further down; the insert loop later searches it using the stripped Html_id,
                    // page, pagelet and tenant.
                    customActionList = this.GetCustomActions((int)Convert.ToInt32(customAction.Page), new List<string>() { customAction.Pagelet }, 0, 0, customAction.Html_id, false);

                    // Out-of-range values are clamped to 99, which then selects the max-query
                    // branch; for example an order of 150 or -3 becomes 99.
                    if (customAction.MenuItemOrder < 0 || customAction.MenuItemOrder > 99)
                    {
                        customAction.MenuItemOrder = 99;
                    }
                    if (customAction.TbButtonOrder < 0 || customAction.TbButtonOrder > 99)
                    {
                        // vlozit jako posledni na panelu
                        customAction.TbButtonOrder = 99;
                    }
                    // An order of 99 becomes the current maximum order1 for the page type,
                    // restricted to the tenant when TenantId is not 0, or 1 when there is no such
                    // row. For example, existing orders 2, 5 and 7 give 7. If ExecuteScalar
                    // returns null the value stays 99.
                    if (customAction.MenuItemOrder == 99)
                    {
                        string commandCustomAction = "";
                        if (customAction.TenantId == 0)
                        {
                            commandCustomAction = string.Format(@"select max(order1) from {0}CustomAction where pagetype={1}", ConfigurationFileManager.NorneniaDbSchema, Convert.ToInt32(customAction.Page));
                        }
                        else
                        {
                            commandCustomAction = string.Format(@"select max(order1) from {0}CustomAction where pagetype={1} and ciboTenant={2}", ConfigurationFileManager.NorneniaDbSchema, Convert.ToInt32(customAction.Page), customAction.TenantId);
                        }

                        object orderResult = dbconnect.ExecuteScalar(transaction, commandCustomAction);
                        if (orderResult != null)
                        {
                            if (Convert.IsDBNull(orderResult))
                                customAction.MenuItemOrder = 1;
                            else
                                customAction.MenuItemOrder = Convert.ToInt16(orderResult);
                        }

                    }
                    else
                    {
                        // Any other order from 0 to 98 is kept as given; GetIndexesPlanC may add a
                        // row to the table but does not change customAction, and its result is not
                        // used.
                        int rc = GetIndexesPlanC(customAction, dbconnect, transaction);
                    }

                    // The same rule applies to the toolbar order using max(tbbuttonorder); with no
                    // matching rows it becomes 1.
                    if (customAction.TbButtonOrder == 99)
                    {
                        string commandCustomAction = "";
                        if (customAction.TenantId == 0)
                        {
                            commandCustomAction = string.Format(@"select max(tbbuttonorder) from {0}CustomAction where pagetype={1}", ConfigurationFileManager.NorneniaDbSchema, Convert.ToInt32(customAction.Page));
                        }
                        else
                        {
                            commandCustomAction = string.Format(@"select max(tbbuttonorder) from {0}CustomAction where pagetype={1} and ciboTenant={2}", ConfigurationFileManager.NorneniaDbSchema, Convert.ToInt32(customAction.Page), customAction.TenantId);
                        }

                        object orderResult = dbconnect.ExecuteScalar(transaction, commandCustomAction);
                        if (orderResult != null)
                        {
                            if (Convert.IsDBNull(orderResult))
                                customAction.TbButtonOrder = 1;
                            else
                                customAction.TbButtonOrder = Convert.ToInt16(orderResult);
                        }
                    }
                    else
                    {
                        // An explicit toolbar order from 0 to 98 is kept and passed on; the
                        // returned value is not used.
                        int rc = GetTbButtonOrderPlanC(customAction, dbconnect, transaction);
                    }


                    // Removes these CSS class tokens from Html_id; UpdateCustomAction uses the
                    // same list. Replacements run left to right, so "save btn-light btn-lg"
                    // becomes "save btn-lg" and then "save " with the trailing space kept. Html_id
                    // must not be null here, or Replace throws.
                    customAction.Html_id = customAction.Html_id.Replace(" active", "").Replace("active ", "").Replace("cbButtonHover ", "").Replace(" cbButtonHover", "").Replace(" btn-light", "").Replace("btn-light", "").Replace("btn-lg", "").Replace("btn-lg", "").Replace("px-5", "").Replace("py-4", "")
                        .Replace("col-2", "").Replace("text-left", "").Replace("btn-outline-danger", "").Replace("btn-outline-dark", "").Replace("btn-outline-info", "").Replace("btn-outline-primary", "").Replace("btn-outline-success", "");

                }
                
                // In silent mode these three values are the ones captured at the top, so rewriting
                // them changes nothing.
                changedValues[Constants.CustomActions_MenuItemOrder] = customAction.MenuItemOrder;
                changedValues[Constants.CustomActions_TBButtonOrder] = customAction.TbButtonOrder;
                changedValues[Constants.CustomActions_Html_id] = customAction.Html_id;

                // A logging connection gets a logging insert builder. If that call returns null,
                // or the connection is not a logger, the plain CreateInsert of the same connection
                // is used.
                DBConnectionLogger dbContext = dbconnect as DBConnectionLogger;
                bool isLoggingConnection = dbContext != null;
                
                NorneniaDBCommandBuilder.Insert insert = isLoggingConnection
                ? dbContext.CreateInsertLogger(transaction,
                    ConfigurationFileManager.NorneniaDbSchema + Constants.CustomActions,
                    changedValues)
                : null;
                if (insert == null)
                {
                    insert = dbconnect.CreateInsert(transaction, ConfigurationFileManager.NorneniaDbSchema + Constants.CustomActions, changedValues);
                }

                using (insert)
                {
                    // Registers Id as the generated key so that AutoKeyValue can be read after
                    // Execute.
                    insert.SetAutoKeyParameter(Constants.CustomActions_Id, DbType.Int32,0);

                    foreach (int tenant in lTenants)
                    {
                        bool removeForJoin = false;

                        // nedavat vic nez je k danemu pagelet-u daro
                        if (!silent && customActionList != null)
                        {
                            // A match for this tenant skips the insert entirely and leaves
                            // customAction.Id as it was, so the method returns whatever Id the
                            // object already carried.
                            CustomAction existingCustomAction = customActionList.GetCustomActionByNameAndPageAndDep(customAction.Html_id, customAction.Page, customAction.Pagelet, tenant);
                            if (existingCustomAction != null)
                                removeForJoin = true;
                        }

                        if (!removeForJoin)
                        {
                            // Replaces the tenant column value placed in changedValues with the
                            // loop tenant.
                            insert.SetParamValue(Constants.CustomActions_CiboTenantId, tenant);

                            int number = insert.Execute();
                            // With the single tenant in lTenants, this condition holds whenever
                            // the insert runs.
                            if (tenant == customAction.TenantId || customAction.TenantId == 0)
                            {
                                int lastId = Convert.ToInt32(insert.AutoKeyValue);
                                customAction.Id = lastId;
                            }
                        }

                    }
                }

                // In silent mode nothing is committed here, and the caller decides the
                // transaction's outcome.
                if (!silent)
                {
                    // transaction is needed for GetIndexes a functions for ordering
                    transaction.Commit();
                }

                return customAction.Id;
            }

            /// <summary>
            /// Updates the row matched by Id and the action's TenantId and returns the count
            /// reported by the update's Execute, so 0 means no row matched. Unlike the insert, the
            /// tenant column is not among the SET values, orders are written as given, and silent
            /// has no effect. The work runs in a context created or shared from dbconnect and
            /// transaction, which is committed at the end.
            /// </summary>
            internal int UpdateCustomAction(CustomAction customAction, bool silent = false, NorneniaDBConnection dbconnect = null, IDbTransaction transaction = null)
            {
                int number = 0;
                DBConnectionLogger dbContext = dbconnect as DBConnectionLogger;
                bool isLoggingConnection = dbContext != null;
                // Exactly one of context and context2 is non-null: the logging context when
                // dbconnect is a DBConnectionLogger, the plain one otherwise. A using block with a
                // null resource skips disposal, so only the context that was created is released.
                using (DBContextLogger context = isLoggingConnection
                    ? ConfigurationFileManager.CreateOrShareConnectionLogger(dbContext, transaction, true)
                    : null)
                {
                    using (DBContext context2 = isLoggingConnection
                    ? null
                    : ConfigurationFileManager.CreateOrShareConnection(dbconnect, transaction, true))
                    {
                        // Same token stripping as in the insert, done every time here, so Html_id
                        // must be non-null.
                        customAction.Html_id = customAction.Html_id.Replace(" active", "").Replace("active ", "")
                            .Replace("cbButtonHover ", "").Replace(" cbButtonHover", "").Replace(" btn-light", "")
                            .Replace("btn-light", "").Replace("btn-lg", "").Replace("btn-lg", "").Replace("px-5", "")
                            .Replace("py-4", "")
                            .Replace("col-2", "").Replace("text-left", "").Replace("btn-outline-danger", "")
                            .Replace("btn-outline-dark", "").Replace("btn-outline-info", "")
                            .Replace("btn-outline-primary", "").Replace("btn-outline-success", "");

                        Dictionary<string, object> changedValues = new Dictionary<string, object>();

                        if (string.IsNullOrEmpty(customAction.Title))
                        {
                            changedValues.Add(Constants.CustomActions_Title, DBNull.Value);
                        }
                        else
                        {
                            changedValues.Add(Constants.CustomActions_Title, customAction.Title);
                        }

                        if (string.IsNullOrEmpty(customAction.Icon))
                        {
                            changedValues.Add(Constants.CustomActions_Icon, DBNull.Value);
                        }
                        else
                        {
                            changedValues.Add(Constants.CustomActions_Icon, customAction.Icon);
                        }

                        if (string.IsNullOrEmpty(customAction.Link))
                        {
                            changedValues.Add(Constants.CustomActions_LinkURI, DBNull.Value);
                        }
                        else
                        {
                            changedValues.Add(Constants.CustomActions_LinkURI, customAction.Link);
                        }

                        // Page is passed as the property value itself, whereas the insert casts it
                        // to int.
                        changedValues.Add(Constants.CustomActions_Page, customAction.Page);
                        changedValues.Add(Constants.CustomActions_Pagelet, customAction.Pagelet);
                        changedValues.Add(Constants.CustomActions_Visible, customAction.Visible);
                        changedValues.Add(Constants.CustomActions_Html_id, customAction.Html_id);


                        if (string.IsNullOrEmpty(customAction.Condition))
                        {
                            changedValues.Add(Constants.CustomActions_Condition, DBNull.Value);
                        }
                        else
                        {
                            changedValues.Add(Constants.CustomActions_Condition, customAction.Condition);
                        }

                        changedValues.Add(Constants.CustomActions_Mode, customAction.Mode);
                        changedValues.Add(Constants.CustomActions_Predefined, customAction.Predefined);
                        changedValues.Add(Constants.CustomActions_ShowAsButton, customAction.ShowAsButton);
                        changedValues.Add(Constants.CustomActions_OnlyForTBButton, customAction.OnlyForTBButton);
                        changedValues.Add(Constants.CustomActions_MenuItemOrder, customAction.MenuItemOrder);
                        changedValues.Add(Constants.CustomActions_TBButtonOrder, customAction.TbButtonOrder);

                        if (customAction.AclId == 0)
                        {
                            changedValues.Add(Constants.CustomActions_AclId, DBNull.Value);
                        }
                        else
                        {
                            changedValues.Add(Constants.CustomActions_AclId, customAction.AclId);
                        }

                        int tenantId = customAction.TenantId;

                        if (customAction.DepartmentId > 0 && customAction.TenantId == 0)
                        {
                            tenantId = customAction.DepartmentId;
                        }


                        if (customAction.GUID <= 0)
                        {
                            changedValues.Add(Constants.CustomActions_GUID, DBNull.Value);
                        }
                        else
                        {
                            changedValues.Add(Constants.CustomActions_GUID, customAction.GUID);
                        }

                        // Both Id and the tenant column must match, so a row with the same Id
                        // under another tenant value is left unchanged.
                        Dictionary<string, object> whereValues = new Dictionary<string, object>();
                        whereValues.Add(Constants.CustomActions_Id, customAction.Id);
                        whereValues.Add(Constants.CustomActions_CiboTenantId, customAction.TenantId);

                        NorneniaDBCommandBuilder.Update update = context != null
                            ? context.Connection.CreateUpdateLogger(context.Transaction,
                                ConfigurationFileManager.NorneniaDbSchema + Constants.CustomActions,
                                changedValues, whereValues)
                            : context2.Connection.CreateUpdate(context2.Transaction,
                                ConfigurationFileManager.NorneniaDbSchema + Constants.CustomActions,
                                changedValues, whereValues);
                        using (update)
                        {
                            number = update.Execute();
                        }

                        // Commits whichever context was created, before the using blocks dispose
                        // it.
                        if (isLoggingConnection)
                        {
                            context.Commit();
                        }
                        else
                        {
                            context2.Commit();
                        }
                    }

                    return number;
                }
            }

            // hromadna operace na vsechny akce prednastaveni
            internal int SetPredefinedCustomActionsMode(int? tenantId, bool setMode, DBConnectionLogger dbconnect = null, IDbTransaction transaction = null)
            {
                // Sets the mode column to setMode on every row with Predefined = 1 and returns the
                // affected-row count. A positive tenantId narrows the update to the row whose Id
                // column equals it; null, 0 or a negative value leaves all predefined rows in
                // scope. The change is committed through the created or shared logging context.
                int numberOfRows = 0;

                using (DBContextLogger context = ConfigurationFileManager.CreateOrShareConnectionLogger(dbconnect, transaction, true))
                {
                    using (var cmd = context.Connection.CreateUpdateLogger(context.Transaction, string.Format(@"{0}CustomAction", ConfigurationFileManager.NorneniaDbSchema)))
                    {
                        cmd.AddSet("mode", setMode);
                        cmd.AddConditionEqual(Constants.CustomActions_Predefined, 1);

                        if (tenantId != null && tenantId > 0)
                            cmd.AddConditionEqual(Constants.CustomActions_Id, tenantId);

                        numberOfRows = cmd.Execute();
                        context.Commit();
                    }
                }

                return numberOfRows;
            }

            /// <summary>
            /// Deletes every CustomAction row whose mode is true through the given logging
            /// connection and transaction, without committing, so the caller decides the outcome.
            /// The builder is disposed in finally even if Execute throws, and the affected-row
            /// count is not returned.
            /// </summary>
            internal void DeleteModeCustomActions(DBConnectionLogger dbconnect = null, IDbTransaction transaction = null)
            {
                int rowsAffected = 0;

                DBCommandBuilderLogger.Delete delete = dbconnect.CreateDeleteLogger(transaction,
                    string.Format(@"{0}CustomAction", ConfigurationFileManager.NorneniaDbSchema));
                try
                {
                    delete.AddConditionEqual("mode", DbType.Boolean, true);

                    rowsAffected = delete.Execute();
                }
                finally
                {
                    if (delete != null)
                        ((IDisposable)delete).Dispose();
                }
            }

            /// <summary>
            /// Looks up the highest order1 among rows other than this action (by Id) that have the
            /// same page type and tenant, mode 1 and ordercustomnumber 0. If that maximum is
            /// positive, it inserts a copy of one row. The copied row is the first by
            /// ordercustomnumber among rows of the page type and tenant with order1 = 0 and mode 1.
            /// Returns ExecuteNonQuery's result, or 0 when no insert runs; customAction itself is
            /// not changed.
            /// </summary>
            internal int GetIndexesPlanC(CustomAction customAction, NorneniaDBConnection dbconnect, IDbTransaction transaction)
            {

                int rc = 0;

                string commandCustomAction = string.Format(@"select max(order1) from {0}customaction where pagetype = {1} and ordercustomnumber = 0 and mode = 1 and ciboTenant = {3} and id != {4}", ConfigurationFileManager.NorneniaDbSchema, Convert.ToInt32(customAction.Page), customAction.MenuItemOrder, customAction.TenantId, customAction.Id);
                object orderResult = dbconnect.ExecuteScalar(transaction, commandCustomAction);
                // A DBNull maximum (no matching rows), or a maximum of 0 or less, skips the insert
                // and leaves rc at 0.
                if (orderResult != null && !Convert.IsDBNull(orderResult))
                {
                    int readedOrderNumber = Convert.ToInt32(orderResult);
                    if (readedOrderNumber > 0)
                    {
                        // Because the source rows have order1 = 0, the copy's ordercustomnumber is
                        // 0. Type is fixed at 0, and buttonhighlightnumber takes the source's
                        // showasbuttonnum. The row_no = 1 filter limits the copy to at most one
                        // row, and none when no row has order1 = 0.
                        rc = dbconnect.ExecuteNonQuery(transaction, string.Format(@"INSERT INTO {0}customaction  (condition, ordercustomnumber, pagelet, page, type, visible, htmlcontent, mode, predefined, htmlid, showasbutton, buttonhighlightnumber,updateby, updateddate)
                            (select final.condition, final.order1, final.pagelet, final.pagetype, 0, final.visible, final.htmlcontent, final.mode, final.predefined, final.htmlid, final.showasbutton, final.showasbuttonnum,final.updateby, final.updateddate  FROM 
                                (SELECT row_number() OVER (Order by ordercustomnumber) AS row_no, * FROM {0}customaction where pagetype = {1} and order1 = 0 and mode = 1 and ciboTenant = {3}) as final where final.row_no = 1 )", ConfigurationFileManager.NorneniaDbSchema, Convert.ToInt32(customAction.Page), customAction.MenuItemOrder, customAction.TenantId, customAction.Id));
                    }
                }

                return rc;
            }

        }
    }
}

/*
 * Reads and deletes custom action records for the DataAccess class. The reset methods run the
 * command from CmdResetCustomActions inside a transaction, binding a page value either once or
 * once per CustomActionPage value. The list query builds a WHERE clause from optional page,
 * pagelet, CT level, visibility, ACO-right and user filters, then maps each row to a CustomAction
 * added to a CustomActionList. The two short GetCustomActions overloads fix some of those filters
 * and delegate to the full overload. GetCustomAction loads one row by id and maps its columns by
 * name instead of by position.
 */
using log4net;
using Nornenia.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Security;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using wpcommon;
using Nornenia.API;
using HierarchyModule;

namespace workplace.AccessControlModule
{
    public partial class DataAccess
    {
        #region Custom actions

        /// <summary>
        /// Deletes all custom action configuration stored for specified page
        /// </summary>
        /// <param name="page">Page of which actions should be deleted.</param>
        [Obsolete("Use PageletIds instead")]
        public int ResetCustomActions(CustomActionPage page)
        {
            // Holds the affected row count reported by ExecuteNonQuery, which is what the method
            // returns.
            int res = 0;

            using (NorneniaDBConnection norneniaConn = Connection)
            {
                // The transaction is disposed in the finally block; if ExecuteNonQuery throws,
                // Commit is never reached before that disposal.
                IDbTransaction tran = norneniaConn.BeginTransaction();
                try
                {
                    using (NorneniaDBCommand cmd = CmdResetCustomActions(norneniaConn))
                    {
                        cmd.Transaction = tran;
                        // The enum is converted to Int16 for the page parameter, so its numeric
                        // value must fit in a short or Convert throws OverflowException.
                        cmd.SetParamValue(COLUMN_PAGE, Convert.ToInt16(page));
                        res = cmd.ExecuteNonQuery();
                    }

                    tran.Commit();
                }
                finally
                {
                    if (tran != null)
                    {
                        tran.Dispose();
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Deletes all custom action configuration stored for all possible pages
        /// </summary>
        public int ResetAllCustomActions()
        {
            // Only the final assignment of res reaches the caller.
            int res = 0;

            using (NorneniaDBConnection norneniaConn = Connection)
            using (IDbTransaction tran = norneniaConn.BeginTransaction())
            {
                using (NorneniaDBCommand cmd = CmdResetCustomActions(norneniaConn))
                {
                    cmd.Transaction = tran;

                    // One command is reused for every CustomActionPage value, changing only the
                    // page parameter; all deletes share one transaction and are committed together
                    // after the loop.
                    foreach (CustomActionPage page in Enum.GetValues(typeof(CustomActionPage)))
                    {
                        cmd.SetParamValue(COLUMN_PAGE, Convert.ToInt16(page));
                        // res is overwritten on each pass, so only the last page's count is kept,
                        // and it is replaced again below.
                        res = cmd.ExecuteNonQuery();
                    }
                }

                tran.Commit();
            }

            // The method returns 1 whenever it completes, whatever number of rows was deleted; an
            // exception propagates instead of returning.
            res = 1;
            return res;
        }

        /// <summary>
        /// Retrieves all custom acctions for specified page enabled for specified ACO or
        /// all custom acctions for specified page
        /// </summary>
        /// <param name="page">Page where custom action is displayed.</param>
        /// <param name="usrId">Id of the user to be impersonified for permission checking.</param>
        /// <param name="aco">Id of the action control object for which custom actions are loaded.</param>
        /// <returns>List of user defined custom actions.</returns>
        [Obsolete("Use GetCustomActions(string pagelet, ...) instead")]
        internal CustomActionList GetCustomActions(int page, int usrId, int aco)
        {
            // Passes a null pagelet list and an empty ct_levels string, so only the page, ACO and
            // user filters apply.
            return this.GetCustomActions(page, (List<string>)null, usrId, aco, string.Empty);
        }

        internal CustomActionList GetCustomActions(List<string> pagelet, int usrId, int aco)
        {
            // Page -1 switches off the page filter, leaving the pagelet, ACO and user filters.
            return this.GetCustomActions(-1, pagelet, usrId, aco, string.Empty);
        }

        /// <summary>
        /// Builds one SELECT over CustomAction left-joined to asc_t, collecting filter clauses in
        /// sb that each start with "and". Page is skipped when below 0, pagelet when null, CT
        /// levels when the string is empty, and visibility unless only_visible is true. A null
        /// ct_levels is not treated as empty and would reach Split.
        /// </summary>
        internal CustomActionList GetCustomActions(int page, List<string> pagelet, int usrId, int aco, string ct_levels, bool only_visible = false)
        {
            CustomActionList res = new CustomActionList();

            using (NorneniaDBConnection norneniaConn = ConfigurationFileManager.NorneniaDbConnection)
            using (NorneniaDBCommand cmd = norneniaConn.CreateCommand())
            {
                StringBuilder sb = new StringBuilder();

                //filter by page
                if (page > -1)
                {
                    // AddParameterInValue adds the value to cmd and returns the placeholder text
                    // that is spliced into the SQL.
                    sb.AppendFormat(@"
                        and acs.[{0}] = {1}
                        ", COLUMN_PAGE, cmd.AddParameterInValue(COLUMN_PAGE, page));
                }

                //filter by DOM element scope (aka pagelet)
                if (pagelet != null) 
                {
                    //don't search for any custom action if an empty list is passed
                    if (pagelet.Count > 0)
                    {
                        //build a list of parameters
                        string itemList = wpcommon.DBUtility.GetListConditionForIN(norneniaConn, null, pagelet.ToArray());

                        //filter by pagelet
                        sb.AppendFormat(@"
                        and {0} in ({1})
                        ", "acs." + PAGELET, itemList);
                    }
                }

                //filter by CT Level value
                if (ct_levels != string.Empty)
                {
                    // Example: ct_levels "3, 5" splits into "3" and " 5", which are trimmed and
                    // bound as ctLevel0 and ctLevel1. An action passes if any CustomActionCTLevel
                    // row links it to either level. The levels are bound as strings.
                    sb.AppendFormat(@"
                        and (
                            exists(
                                select 1 from [CustomActionCTLevel] acl
                                where
                                   acl.[custom_action_id] = acs.[Id]
						           and acl.[CTLevel] in ({0})
                            )
                        )
                        ", string.Join(",", ct_levels.Split(',').Select((lvl, i) => cmd.AddParameterInValue("ctLevel" + i, lvl.Trim()))));
                }

                //filter visible entries
                if (only_visible)
                {
                    // The visible flag is bound as the parameter "visible" with value 1.
                    sb.AppendFormat(@"
                        and [{0}] = {1}
                        ", COLUMN_VISIBLE, cmd.AddParameterInValue("visible", 1));
                }


                //get ACO filter
                string acoFilter;

                // An aco of 0 means no ACO restriction; the "0=0" placeholder in the else branch
                // keeps the final "and {1}" in the query valid.
                if (aco != 0)
                {
                    // get all ACOs which meet the requirements
                    int id = aco;
                    string schema = ConfigurationFileManager.NorneniaDbSchema;
                    string rActionEnabled = "ACL";

                    // The action menu's Use right id, the ACO id and the world group id are bound
                    // here and together select a RightACAA grant.
                    string rActionEnabledPar = cmd.AddParameterInValue("rActionEnabled", ActionMenuAcl.Use.RightId);
                    string acIdPar = cmd.AddParameterInValue("aco_id", id);
                    string groupIdPar = cmd.AddParameterInValue("group_id", HierarchyModule.HierarchyModule.NorneniaWorldGroupId);

                    // The action passes only if the Use right of the action menu is granted on
                    // this ACO to the group held in NorneniaWorldGroupId, with d and g both 0.
                    acoFilter = string.Format(@"
                    exists (
                                select 1 from [{0}].[RightACAA] {1} 
                                where {1}.[right_id] = {2} and {1}.[o_id] = {3} and {1}.[g_id] = {4} and {1}.[d] = 0 and {1}.[g] = 0
                    )", schema, rActionEnabled, rActionEnabledPar, acIdPar, groupIdPar);
                }
                else
                {
                    // no ACOs available, we want all acls displayed
                    acoFilter = @" 0=0 ";
                }

                // The user id is always bound, because both branches below reference it.
                string usr_id = cmd.AddParameterIn("usr_id", DbType.Int32, usrId);

                // With usrId 0, the comparison uses that bound 0, so only rows whose predefined
                // column equals 0 pass.
                if (usrId == 0)
                {
                    sb.AppendFormat(@"
                        and {1} = {0}
                    ", usr_id, "acs.[predefined]");
                }
                else
                {
                    // For a non-zero user, predefined rows always pass. Other rows must have this
                    // user as author, and a RightACAA row must exist with g_id equal to the user
                    // id and d and g both 0. That row must link to an asct row that is not deleted
                    // and whose active_from/active_to window contains the current UTC time.
                    sb.AppendFormat(@"
                        and (
                            acs.[predefined] = 1
                            or 
                            (
                                acs." + COLUMN_AUTHOR + @" = {0}
                                and exists
                                    (select 1
                                    from [{1}].[RightACAA] acl
				                    left join [asct] as3 on as3.Id = acl.[o_id] and as3.[del_time] = 0 and as3.[version_deleted]=0
                                    where acl.[g_id] = {0}
                                        and acl.[d] = 0
                                        and acl.[g] = 0
                                        and as3.[active_to] > getutcdate()
                                        and as3.[active_from] < getutcdate()
                                    )
                            )
                        )
                        ", usr_id, ConfigurationFileManager.NorneniaDbSchema);
                }

                // Formatting runs in two stages: interpolation fills the column constants and
                // turns {{0}}, {{1}}, {{2}} into {0}, {1}, {2}, then string.Format inserts the
                // schema, acoFilter and the sb clauses. The reader below indexes columns by
                // position, so adding or reordering selected columns means updating those indices.
                string strSql = string.Format(
                    $@"
                    select acs.[{COLUMN_ID}],
		                   acs.[{COLUMN_TITLE}],
                           acs.[{COLUMN_ICON}],
                           acs.[{COLUMN_LINK}],
                           acs.[{COLUMN_PAGE}],
                           acs.[{PAGELET}],
                           acs.[{COLUMN_VISIBLE}],
                           isnull(aco.id, 0),
                           acs.[{HTML_ID}],
                           acs.[{"condition"}],
                           acs.[{"mode"}],
                           acs.[{"predefined"}],
                           acs.[object_behaviour_id],
                           aco.[name],
                           acs.[tenant_id],
                           acs.[entered_guid]
                           ,[{SHOW_AS_BUTTON}]
                           ,[{ONLY_FOR_TB_ITEM}]
                           ,[{MENU_ORDER}]
                           ,[{TB_ORDER}]
                        from [{{0}}].[CustomAction]  as acs  with (nolock)
                        left join
                        [{{0}}].[asc_t] aco on
                            acs.[object_behaviour_id] = aco.id
                            and aco.[del_time] = 0
                            and aco.[version_deleted]=0
                    where acs.[del_time] = 0
                        {{2}}
                        and {{1}};

                    ", ConfigurationFileManager.NorneniaDbSchema, acoFilter, sb);
                cmd.CommandText = strSql;
                // Each row becomes a new CustomAction appended to res; an empty result yields an
                // empty list, not null.
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    CustomAction customAction = null;

                    while (reader.Read())
                    {
                        customAction = new CustomAction();
                        // Columns are read by position: 0 to 6 and 8 to 11 map to the action's own
                        // fields, 12 is object_behaviour_id, 13 the joined asc_t name, 14
                        // tenant_id, 15 entered_guid, and 16 to 19 the button and order columns.
                        // The third argument is the fallback value, typed to match each property,
                        // hence Convert.ToInt16(0) for the order columns.
                        customAction.Id = DBAccess.ConvertValue(reader, 0, 0);
                        customAction.Title = DBAccess.ConvertValue(reader, 1, "");
                        customAction.Icon = DBAccess.ConvertValue(reader, 2, "");
                        customAction.Link = DBAccess.ConvertValue(reader, 3, "");
                        customAction.Page = (CustomActionPage)DBAccess.ConvertValue(reader, 4, 0);
                        customAction.Pagelet = DBAccess.ConvertValue(reader, 5, "");
                        customAction.Visible = DBAccess.ConvertValue(reader, 6, true);
                        customAction.Html_id = DBAccess.ConvertValue(reader, 8, "");
                        customAction.Condition = DBAccess.ConvertValue(reader, 9, "");
                        customAction.Mode = (CustomActionMode)DBAccess.ConvertValue(reader, 10, 0);
                        customAction.Predefined = DBAccess.ConvertValue(reader, 11, true);
                        customAction.ShowAsButton = DBAccess.ConvertValue(reader, 16, true);
                        customAction.OnlyForTBButton = DBAccess.ConvertValue(reader, 17, true);
                        customAction.MenuItemOrder = DBAccess.ConvertValue(reader, 18, Convert.ToInt16(0));
                        customAction.TbButtonOrder = DBAccess.ConvertValue(reader, 19, Convert.ToInt16(0));

                        // AclId is read from the action's own object_behaviour_id column, not from
                        // the joined asc_t row.
                        customAction.AclId = DBAccess.ConvertValue(reader, 12, 0);
                        customAction.AclName = DBAccess.ConvertValue(reader, 13, "");
                        customAction.TenantId = DBAccess.ConvertValue(reader, 14, 0);
                        // Column 7 is isnull(aco.id, 0), so AclEnabled is true when
                        // object_behaviour_id matches a joined asc_t row that is not deleted. For
                        // example, object_behaviour_id 42 with no such asc_t row compares 42 with
                        // 0 and gives false.
                        customAction.AclEnabled = customAction.AclId == DBAccess.ConvertValue(reader, 7, 0);
                        customAction.GUID = DBAccess.ConvertValue(reader, 15, 0);
                        res.Add(customAction);
                    }


                }





            }

            return res;
        }

        /// <summary>
        /// Retrieves single custom action with specified ID
        /// </summary>
        /// <param name="id">ID of the requested custom action.</param>
        /// <returns>Custom action with specified ID or null if ID is not valid.</returns>
        internal CustomAction GetCustomAction(int id)
        {
            CustomAction res = null;

            // The trailing COLUMN_ID and id arguments supply the value for the @-placeholder in
            // the WHERE clause. The column order differs from the list query, which is harmless
            // here because values are read by name.
            using (NorneniaDBConnection norneniaConn = ConfigurationFileManager.NorneniaDbConnection)
            using (IDataReader reader = norneniaConn.ExecuteSelect(null, string.Format($@"
                    select acs.[{COLUMN_ID}],
		                   acs.[{COLUMN_TITLE}],
                           acs.[{COLUMN_ICON}],
                           acs.[{COLUMN_LINK}],
                           acs.[{COLUMN_PAGE}],
                           acs.[object_behaviour_id],
                           acs.[{COLUMN_VISIBLE}],
                           null,
                           acs.[{HTML_ID}],
                           acs.[condition],
                           acs.[mode],
                           acs.[predefined],
                           acs.[tenant_id],
                           null as [name],
                           acs.[entered_guid],
                           acs.[{SHOW_AS_BUTTON}],
                           acs.[{ONLY_FOR_TB_ITEM}],
                           acs.[{MENU_ORDER}],   
                           acs.[{TB_ORDER}],                        
                           acs.[{PAGELET}]
                        from [{{0}}].[CustomAction] acs  with (nolock)
                    where acs.[{COLUMN_ID}] = @{COLUMN_ID}
                        ",
                        ConfigurationFileManager.NorneniaDbSchema), COLUMN_ID, id))
            {
                // If no row matches, res stays null; if several rows matched, the last one read
                // would win.
                while (reader.Read())
                {
                    res = new CustomAction();
                    res.Id = (reader.IsDBNull(reader.GetOrdinal(COLUMN_ID)) ? 0 : Convert.ToInt32(reader[COLUMN_ID]));
                    res.Title = (reader.IsDBNull(reader.GetOrdinal(COLUMN_TITLE)) ? "" : Convert.ToString(reader[COLUMN_TITLE]));
                    res.Icon = (reader.IsDBNull(reader.GetOrdinal(COLUMN_ICON)) ? "" : Convert.ToString(reader[COLUMN_ICON]));
                    res.Link = (reader.IsDBNull(reader.GetOrdinal(COLUMN_LINK)) ? "" : Convert.ToString(reader[COLUMN_LINK]));
                    // Page, visible, mode, predefined and the button and order columns have no
                    // DBNull check, so a NULL in any of them makes Convert throw
                    // InvalidCastException.
                    res.Page = (CustomActionPage)(Convert.ToInt32(reader[COLUMN_PAGE]));
                    res.Pagelet = (reader.IsDBNull(reader.GetOrdinal(PAGELET)) ? "" : Convert.ToString(reader[PAGELET]));
                    res.Visible = Convert.ToBoolean(reader[COLUMN_VISIBLE]);
                    res.Html_id = (reader.IsDBNull(reader.GetOrdinal(HTML_ID)) ? "" : Convert.ToString(reader[HTML_ID]));
                    res.Condition = (reader.IsDBNull(reader.GetOrdinal("condition")) ? "" : Convert.ToString(reader["condition"]));
                    res.Mode = (CustomActionMode)Convert.ToInt32(reader["mode"]);
                    res.Predefined = Convert.ToBoolean(reader["predefined"]);
                    res.ShowAsButton = Convert.ToBoolean(reader[SHOW_AS_BUTTON]);
                    res.OnlyForTBButton = Convert.ToBoolean(reader[ONLY_FOR_TB_ITEM]);
                    res.MenuItemOrder = Convert.ToInt16(reader[MENU_ORDER]);
                    res.TbButtonOrder = Convert.ToInt16(reader[TB_ORDER]);
                    // AclId comes from object_behaviour_id, and AclEnabled is never set in this
                    // method.
                    res.AclId = (reader.IsDBNull(reader.GetOrdinal("object_behaviour_id")) ? 0 : Convert.ToInt32(reader["object_behaviour_id"]));
                    // The query selects null as [name], so AclName is always the empty string
                    // here.
                    res.AclName = (reader.IsDBNull(reader.GetOrdinal("name")) ? "" : Convert.ToString(reader["name"]));
                    res.TenantId = (reader.IsDBNull(reader.GetOrdinal("tenant_id")) ? 0 : Convert.ToInt32(reader["tenant_id"]));

                    // entered_guid is converted with Convert.ToInt32 and falls back to 0 when
                    // NULL.
                    res.GUID = (reader.IsDBNull(reader.GetOrdinal("entered_guid")) ? 0 : Convert.ToInt32(reader["entered_guid"]));
                }
            }

            return res;
        }

        #endregion
    }
}

/*
 * Creates, renames, parameterizes and deletes security rules, and links ACLs to them. Rules are
 * kept either per item site, in the rule tables of the hierarchy level's repository, or per folder
 * format, in securityrulefolder. Item rules are located by resolving the ItemURI's hierarchy and
 * level to a HierarchyLevel, whose repository supplies the table names; the site id is the URI's
 * first primary key. Each method either works within the caller's connection and transaction or
 * opens its own, and the hand-written try/finally methods commit only when they supplied the
 * connection or the transaction. A rule's type and ACL are fixed when its first parameter is
 * defined, and parameter definitions, single-rule deletions and ACL assignments clear the security
 * cache afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Security;
using Nornenia.Unify.Common;

using HierarchyCommon;
using HierarchyModule;

using workplace.plugin;
using workplace.AccessControlCommon;
using workplace.server;

namespace workplace.AccessControlModule
{
   public partial class AccessControlModule : IModuleModel
   {
      /// <summary>
      /// Adds a rule row for a site or a folder format and returns the id reported by the insert's
      /// auto key. It first reads the highest ruleid for that site or format. When one exists, the
      /// inserted row is given max+1 and any ACL_WITH_RULES row of the same owner is moved to
      /// max+2. Example: ids 3 and 5, with 5 being ACL_WITH_RULES, give the new row 6 and move the
      /// ACL_WITH_RULES row to 7.
      /// </summary>
      public int RepositoryCreateSecurityRule(bool isFormatRule,
                                               ItemURI uri,
                                               int? formatId,
                                               string name,
                                               string description,
                                               NorneniaDBConnection connection,
                                               IDbTransaction transaction,
                                               SecurityRuleType ruleType = SecurityRuleType.ANY,
                                               int? currentAclId = null)
      {
         // A format rule is keyed by formatId and an item rule by the URI, so each mode requires
         // only its own key.
         if (isFormatRule && !formatId.HasValue)
         {
            throw new System.ArgumentNullException("formatId");
         }
         else if (!isFormatRule && uri == null)
         {
            throw new System.ArgumentNullException("uri");
         }

         // The MAX query, the ruleid update and the insert all run on this one context, and the
         // Commit at the end covers them together.
         using (var context = wpcommon.ConfigurationFileManager.CreateOrShareConnection(connection, transaction))
         {
            int ruleIdNew = 0;
            int nSiteId = 0;
            HierarchyLevel hl = null;

            // For item rules the site id must parse as an integer. hl stays null for format rules
            // and is only dereferenced on the item path.
            if (!isFormatRule)
            {
               nSiteId = Convert.ToInt32(uri.FirstPrimaryKeyAsString);
               hl = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
            }

            using (var command = context.Connection.CreateCommand(context.Transaction))
            {
               // The insert targets the same table that the MAX query and the update below use.
               using (var ins = context.Connection.CreateInsert(context.Transaction, 
                  isFormatRule ? _dataaccess.o_SecurityRuleFormat.TableName : hl.Repository.FullSecurityRuleTableName))
               {
                  if (isFormatRule)
                  {
                     // Format rules are numbered per folderformatid; item rules are numbered per
                     // siteid in the level's rule table.
                     command.CommandText =
                        "SELECT MAX(RULEID) FROM " + _dataaccess.o_SecurityRuleFormat.TableName +
                        " WHERE folderformatid=" +
                        command.AddParameterIn("folderformatid", DbType.Int64, formatId);
                  }
                  else
                  {  
                     command.CommandText = 
                        "SELECT MAX(RULEID) FROM "       + hl.Repository.FullSecurityRuleTableName + 
                        " WHERE siteid=" + 
                        command.AddParameterIn("siteid", DbType.Int32, nSiteId);
                  }

                  // MAX over no rows returns DBNull, so newRuleIdNew stays null, no update runs,
                  // and the insert gets a null ruleid value.
                  object result = command.ExecuteScalar();
                  int? newRuleIdNew = null;
                  if (result != DBNull.Value)
                  {
                     newRuleIdNew = Convert.ToInt32(result) + 1;

                     // Only rows of the same site or format whose aclobjecttype is ACL_WITH_RULES
                     // are renumbered, which keeps them numbered above the row inserted below.
                     using (var updCommand = context.Connection.CreateUpdate(context.Transaction,  
                           isFormatRule ? _dataaccess.o_SecurityRuleFormat.TableName : hl.Repository.FullSecurityRuleTableName))
                     {
                        if (isFormatRule)
                        {
                           updCommand.AddConditionEqual("folderformatid", DbType.Int64, formatId);
                        }
                        else
                        {
                           updCommand.AddConditionEqual("siteid", DbType.Int32, nSiteId);
                        }

                        updCommand.AddConditionEqual("aclobjecttype", DbType.Int16, (int)SecurityRuleType.ACL_WITH_RULES);
                        updCommand.AddSet("ruleid", DbType.Int32, newRuleIdNew + 1);
                        updCommand.Execute();
                     }
                  }

                  // Name and description are both passed with a size of 100.
                  ins.AddValue("name", DbType.String, name, 100);
                  ins.AddValue("description", DbType.String, description, 100);
                  if (isFormatRule)
                  {
                     ins.AddValue(_dataaccess.o_SecurityRuleFormat.FORMAT_ID, formatId);
                  }
                  else
                  {
                     ins.AddValue("siteid", DbType.Int32, nSiteId);
                  }
                  // This is null when the site or format had no rules yet.
                  ins.AddValue("ruleid", DbType.Int32, newRuleIdNew);
                  // Only ACL_WITH_RULES rows get aclobjecttype and aclid here. Other rows get
                  // their type later, from the first parameter in
                  // RepositoryDefineSecurityRuleParameters. An item rule of this type needs
                  // currentAclId, and the throw comes after the ruleid update has executed but
                  // before Commit.
                  if (ruleType == SecurityRuleType.ACL_WITH_RULES)
                  {
                     ins.AddValue("aclobjecttype", DbType.Int16, (int)ruleType);
                     if (currentAclId.HasValue)
                        ins.AddValue("aclid", DbType.Int32, currentAclId.Value);
                     else if (!isFormatRule)
                        throw new ArgumentException("Must have ACL id for upward/downward propagation rules.");
                  }
                  // The returned id is the auto key value read back after Execute, not
                  // newRuleIdNew.
                  ins.SetAutoKeyParameter("ruleid", DbType.Int32, 0);
                  ins.Execute();
                  ruleIdNew = Convert.ToInt32(ins.AutoKeyValue);
               }
            }

            context.Commit();

            return ruleIdNew;
         }
      }

      /// <summary>
      /// Updates the name and description of one item rule, matched by ruleid alone, in the level's
      /// repository rule table. A null connection makes the method open and commit its own context;
      /// otherwise the caller's connection and transaction are wrapped.
      /// </summary>
      public void RepositorySetItemSecurityRuleName(ItemURI uri,
                                              SecurityRule rule,
                                              NorneniaDBConnection connection,
                                              IDbTransaction transaction)
      {
         HierarchyLevel hl = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
         var isExternalConnection = (connection != null);
         using (var context = isExternalConnection
                                 ? DBContext.CreateExternalDBContext(connection, transaction)
                                 : DBContext.CreateOwnDBContext(wpcommon.ConfigurationFileManager.NorneniaDbConnection))
         {
            using (var command = context.Connection.CreateUpdate(context.Transaction, hl.Repository.FullSecurityRuleTableName))
            {
               command.AddConditionEqual("ruleid", DbType.Int32, rule.RuleId);
               command.AddSet("name", rule.Name);
               command.AddSet("description", rule.Description);
               command.Execute();
            }

            context.Commit();
         }
      }

      /// <summary>
      /// Same update as RepositorySetItemSecurityRuleName, applied to the folder format rule table
      /// securityrulefolder, so no URI or hierarchy lookup is needed.
      /// </summary>
      public void RepositorySetElementFormatSecurityRuleName(SecurityRule rule,
                                              NorneniaDBConnection connection,
                                              IDbTransaction transaction)
      {
         var isExternalConnection = (connection != null);
         using (var context = isExternalConnection
                                 ? DBContext.CreateExternalDBContext(connection, transaction)
                                 : DBContext.CreateOwnDBContext(wpcommon.ConfigurationFileManager.NorneniaDbConnection))
         {
            using (var command = context.Connection.CreateUpdate(context.Transaction, wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + "securityrulefolder"))
            {
               command.AddConditionEqual("ruleid", DbType.Int32, rule.RuleId);
               command.AddSet("name", rule.Name);
               command.AddSet("description", rule.Description);
               command.Execute();
            }

            context.Commit();
         }
      }

      /// <summary>
      /// Inserts a folder format rule into securityrulefolder and returns its auto key ruleid; it
      /// computes no ruleid and sets no type or ACL. With no connection, the configured connection
      /// is used, a transaction is begun if none was given, and both are committed and disposed
      /// here. With a connection but no transaction, only the transaction begun here is committed
      /// and disposed. With both given, nothing is committed or disposed.
      /// </summary>
      public int RepositoryCreateElementFormatSecurityRule(int formatId,
                                                     string name,
                                                     string description,
                                                     NorneniaDBConnection connection,
                                                     IDbTransaction transaction)
      {
         NorneniaDBConnection localConnection = null;
         IDbTransaction localTransaction = null;
         try
         {
            int ruleIdNew = 0;

            if (connection == null)
            {
               localConnection = wpcommon.ConfigurationFileManager.NorneniaDbConnection;
            }
            else
            {
               localConnection = connection;
            }

            // If a connection is given but no transaction, a new transaction is begun on it and
            // committed and disposed here.
            if (transaction == null)
            {
               localTransaction = localConnection.BeginTransaction();
            }
            else
            {
               localTransaction = transaction;
            }

            // The insert runs on localTransaction, whichever of the cases above produced it.
            using (var ins = localConnection.CreateInsert(localTransaction, wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + "securityrulefolder"))
            {
               ins.AddValue("name", DbType.String, name, 100);
               ins.AddValue("description", DbType.String, description, 100);
               ins.AddValue("folderformatid", DbType.Int32, formatId);
               ins.SetAutoKeyParameter("ruleid", DbType.Int32, 0);
               ins.Execute();

               ruleIdNew = Convert.ToInt32(ins.AutoKeyValue);
            }

            // A transaction passed in with a null connection is also committed and disposed here.
            if (connection == null || transaction == null)
            {
               localTransaction.Commit();
            }

            return ruleIdNew;
         }
         finally
         {
            // Local resources are disposed when no connection was supplied, and a transaction
            // begun here is disposed as well.
            if (connection == null)
            {
               localTransaction.Dispose();
               localTransaction = null;
               localConnection.Dispose();
               localConnection = null;
            }
            else if (transaction == null && localTransaction != null)
            {
               localTransaction.Dispose();
               localTransaction = null;
            }
         }
      }

      /// <summary>
      /// Replaces every parameter row of a rule with securityRuleParams, inserted in list order. On
      /// the first parameter of an untyped (ANY) rule, it also fixes the rule's type and, for item
      /// rules, generates its ACL. An empty list only deletes the existing parameters. itemUri is
      /// required for item rules because it selects the hierarchy level's tables.
      /// </summary>
      public void RepositoryDefineSecurityRuleParameters(NorneniaUser currentUser,
                                                   bool isFormatRule,
                                                   int ruleId,
                                                   List<SecurityRuleParam> securityRuleParams,
                                                   NorneniaDBConnection connection,
                                                   IDbTransaction transaction,
                                                   ItemURI itemUri = null)
      {
         if (!isFormatRule && itemUri == null)
         {
            throw new System.ArgumentNullException("itemUri");
         }

         string tableName = null;
         string tableNameDefs = null;
         if (isFormatRule)
         {
            tableName = _dataaccess.o_SecurityRuleFormat.TableName;
            tableNameDefs = _dataaccess.o_SecurityRuleParameterFormat.TableName;
         }
         else
         {
            HierarchyLevel hl = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID);
            tableName = hl.Repository.FullSecurityRuleTableName;
            tableNameDefs = hl.Repository.FullSecurityRuleDefinitionTableName;
         }

         // The delete, the type lookup, the update and all the inserts share this context and are
         // committed together after the loop.
         using (var context = wpcommon.ConfigurationFileManager.CreateOrShareConnection(connection, transaction, false))
         {
            using (var insertCommand = context.Connection.CreateInsert(context.Transaction, tableNameDefs))
            {
               using (var delCommand = context.Connection.CreateDelete(context.Transaction, tableNameDefs))
               {
                  using (var updCommand = context.Connection.CreateUpdate(context.Transaction, tableName))
                  {
                     using (var queryCommand = context.Connection.CreateCommand(context.Transaction))
                     {
                        // The old definitions are deleted first, so the loop rebuilds the complete
                        // set instead of adding to it.
                        delCommand.AddConditionEqual("ruleid", DbType.Int32, ruleId);
                        delCommand.Execute();

                        // The rule's stored aclobjecttype decides whether parameters are checked
                        // against it or whether the first one sets it. A missing rule throws
                        // before any insert but after the delete above.
                        queryCommand.CommandText = string.Format("SELECT aclobjecttype FROM {0} WHERE ruleid={1}",
                                                                 tableName, queryCommand.AddParameterIn("ruleid", DbType.Int32, ruleId));
                        SecurityRuleType ruleType = SecurityRuleType.ANY;
                        using (var dataReader = queryCommand.ExecuteReader())
                        {
                           if (dataReader.Read())
                           {
                              ruleType = (SecurityRuleType)Nornenia.DB.DBAccess.ReadNumeric(dataReader, 0, 0);
                           }
                           else
                           {
                              throw new ArgumentException(string.Format("Cannot find security rule {0}.", ruleId));
                           }
                        }

                        // The update is only prepared here. It executes once, for the first
                        // parameter of an ANY rule.
                        updCommand.AddConditionEqual("ruleid", DbType.Int32, ruleId);

                        // One insert command is built with placeholder values and reused: each
                        // loop pass overwrites its parameters with SetParamValue and executes
                        // again.
                        insertCommand.AddValue("ruleid", DbType.Int32, ruleId);
                        insertCommand.AddValue("colname", DbType.String, "", 50); // Temporary value for insert.
                        insertCommand.AddValue("operator", DbType.String, "", 10); // Temporary value for insert.
                        insertCommand.AddValue("usenotoperator", DbType.Boolean, 0);
                        insertCommand.AddValue("occurenceinrule", DbType.Int16, 0); // Temporary value for insert.
                        insertCommand.AddValue("texttoken", DbType.String, null, 500);
                        insertCommand.AddValue("integertoken", DbType.Decimal, null);
                        insertCommand.AddValue("datetimetoken", DbType.DateTime, null);
                        insertCommand.AddValue("countfound", DbType.Int32, 0);

                        int i = 0;
                        // i counts parameters from 1, so i == 1 marks the first parameter of the
                        // list.
                        foreach (SecurityRuleParam param in securityRuleParams)
                        {
                           i++;
                           // A typed rule accepts only parameters of its own type. A mismatch
                           // throws before Commit, so the rows inserted earlier in this call are
                           // not committed here.
                           if (ruleType != SecurityRuleType.ANY)
                           {
                              if (ruleType != param.RuleParamType)
                              {
                                 throw new ArgumentException(string.Format("Security Rule (rule ID={0}) is {1}, but rule parameter {2} is not {1}, it is {3}.",
                                                                           ruleId, ruleType.ToString(), param.Name, param.RuleParamType.ToString()));
                              }
                           }

                           // ruleType is not changed by this block. For an ANY rule, the later
                           // parameters in the same call are therefore not compared with the first
                           // one's type.
                           if (i == 1 && ruleType == SecurityRuleType.ANY)
                           {
                              // This is the first rule condition being specified for a general rule.
                              // Now that it has been specified, we can set the type of the rule. 
                              // When we set this, we also create ACL for the rule:
                              AclObjectType aclType = (param.RuleParamType == SecurityRuleType.SECURIY_RULE_WITH_USERS ? AclObjectType.SECURIY_RULE_WITH_USERS : AclObjectType.SECURIY_RULE);
                              // aclId stays null for format rules, so their aclid is set to null
                              // below.
                              int? aclId = null;
                              if (!isFormatRule)
                              {
                                 // IPTV-35448 Create default SECURIY_RULE_WITH_USERS SYSTEM rule/ACL.
                                 // To build the ACL we need the security identity Ids for TEANANT ADMINISTRATOR:
                                 HierarchyInfo hier = HierarchyModule.HierarchyModule.GetServices().GetHierarchy(itemUri.HierarchyID);

                                 // The ACL grants full rights to principal id 1 and to the
                                 // tenant's admin group, which is found by the FQDN built from the
                                 // hierarchy's tenant id.
                                 string tenantAdminGroupFqdn = Nornenia.API.PrincipalInfo.TenantAdminGroupFqdn(hier.tenantId);
                                 Nornenia.API.IPrincipalInfo tenantAdminGroup = workplace.server.usermodule.Manager.GetGroupByFQDN(tenantAdminGroupFqdn, context.Connection, context.Transaction);
                                 List<AssignedRights> rights = AssignedRights.GetPrincipalFullRightList(null, new List<int>() { 1, tenantAdminGroup.Id });

                                 aclId = GetServices().GenerateACL(currentUser, aclType, rights, null, connection: connection, transaction: transaction);
                              }

                              // The rule takes the first parameter's type, which is what makes
                              // every later call take the checking path above.
                              updCommand.AddSet("aclobjecttype", (int)param.RuleParamType);
                              updCommand.AddSet("aclid", DbType.Int32, aclId);
                              updCommand.Execute();
                           }

                           insertCommand.SetParamValue("colname", param.Name);
                           insertCommand.SetParamValue("operator", param.SearchOp.Name);
                           insertCommand.SetParamValue("usenotoperator", param.UseNotOperator);
                           insertCommand.SetParamValue("occurenceinrule", (int)param.Occurance);
                           // countfound is filled with the parameter's rule type as an integer.
                           insertCommand.SetParamValue("countfound", (int)param.RuleParamType);
                           // Only one token column is set per value. A string goes to texttoken, a
                           // DateTime to datetimetoken, and anything else to integertoken. The
                           // other token columns are reset to null.
                           insertCommand.SetParamValue("texttoken", null);
                           insertCommand.SetParamValue("datetimetoken", null);
                           insertCommand.SetParamValue("integertoken", null);
                           // A null Values matches neither type test and falls to the last branch,
                           // which leaves integertoken null.
                           if (param.Values is string)
                           {
                              insertCommand.SetParamValue("texttoken", param.Values);
                           }
                           else if (param.Values is System.DateTime)
                           {
                              insertCommand.SetParamValue("datetimetoken", param.Values);
                           }
                           else
                           {
                              insertCommand.SetParamValue("integertoken", param.Values);
                           }

                           insertCommand.Execute();
                        }

                        // Committed once, after every parameter row has been inserted.
                        context.Commit();
                     }
                  }
               }
            }
         }

         // Clear security cache.
         SecurityManager.CacheClearSecurity(itemUri);
      }

      /// <summary>
      /// Deletes all rules of the URI's site with a stored procedure whose name joins the
      /// repository owner, DeleteSecurityRules_ and the site table prefix; owner O and prefix P
      /// give ODeleteSecurityRules_P. Only Repository and Collection hierarchies are affected, and
      /// other site types return without touching the database. This method does not clear the
      /// security cache.
      /// </summary>
      public void RepositoryDeleteAllItemSecurityRules(ItemURI uri, NorneniaDBConnection connection, IDbTransaction transaction)
      {
         HierarchyLevel hl = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
         HierarchyInfo hier = HierarchyModule.HierarchyModule.GetServices().GetHierarchy(uri.HierarchyID);
         if (hier.siteType != HierarchySiteType.Repository && hier.siteType != HierarchySiteType.Collection)
         {
            // Do not delete formats and folder security.
            return;
         }

         using (var context = wpcommon.ConfigurationFileManager.CreateOrShareConnection(connection, transaction))
         {
            using (var command = context.Connection.CreateCommand(context.Transaction))
            {
               command.CommandText = string.Format("{0}DeleteSecurityRules_{1}", hl.Repository.owner, hl.Repository.GetSiteTableNamePrefix());
               command.CommandType = CommandType.StoredProcedure;
               // The procedure takes the site id parsed from the URI's first primary key.
               command.AddParameterIn("siteid", DbType.Int32, Convert.ToInt32(uri.FirstPrimaryKeyAsString));
               command.ExecuteNonQuery();
            }

            context.Commit();
         }
      }

      /// <summary>
      /// Deletes one item rule by ruleid and returns the same id. The hierarchy level only selects
      /// the table.
      /// </summary>
      public int RepositoryDeleteItemSecurityRule(ItemURI uri,
                                                  int ruleId,
                                                  NorneniaDBConnection connection,
                                                  IDbTransaction transaction)
      {
         HierarchyLevel hl = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
         using (var context = wpcommon.ConfigurationFileManager.CreateOrShareConnection(connection, transaction))
         {
            using (var delCommand = context.Connection.CreateDelete(context.Transaction, hl.Repository.FullSecurityRuleTableName))
            {
               delCommand.AddConditionEqual("ruleid", DbType.Int32, ruleId);
               delCommand.Execute();

               // Check if this was the last (first) rule, we have to handle ACLs carefully when adding and removing rules:
               var rules = RepositoryGetSecurityRules(false, uri, null, 0, context.Connection, context.Transaction);
               // If exactly one rule remains and its type is not ANY, it is deleted too, by a
               // recursive call on the same connection and transaction. Example: rules 4 and 7,
               // with 7 being ACL_WITH_RULES. Deleting 4 leaves only 7, which is then deleted, and
               // the recursive call finds no rules and stops.
               if (rules != null && rules.Count == 1)
               {
                  var rule = rules.FirstOrDefault(r => r.RuleType != SecurityRuleType.ANY);
                  if (rule != null)
                  {
                     RepositoryDeleteItemSecurityRule(uri, rule.RuleId, context.Connection, context.Transaction);
                  }
               }

               // The security cache for the URI is cleared after this commit.
               context.Commit();

               // Clear security cache.
               SecurityManager.CacheClearSecurity(uri);
            }
         }

         return ruleId;
      }

      /// <summary>
      /// Deletes a folder format rule from securityrulefolder by ruleid and returns that id. The
      /// connection and transaction handling follows RepositoryCreateElementFormatSecurityRule. The
      /// cache clear takes no URI here, so it is not limited to one item.
      /// </summary>
      public int RepositoryDeleteElementFormatSecurityRule(int formatId,
                                             int ruleId,
                                             NorneniaDBConnection connection,
                                             IDbTransaction transaction)
      {
         NorneniaDBConnection localConnection = null;
         IDbTransaction localTransaction = null;

         try
         {
            if (connection == null)
            {
               localConnection = wpcommon.ConfigurationFileManager.NorneniaDbConnection;
            }
            else
            {
               localConnection = connection;
            }

            if (transaction == null)
            {
               localTransaction = localConnection.BeginTransaction();
            }
            else
            {
               localTransaction = transaction;
            }
         
            using (var delCommand = localConnection.CreateDelete(localTransaction, wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + "securityrulefolder"))
            {
               delCommand.AddConditionEqual("ruleid", DbType.Int32, ruleId);
               delCommand.Execute();
            }

            // Commits only when this method supplied the connection or began the transaction.
            if (connection == null || transaction == null)
            {
               localTransaction.Commit();
            }

            // Clear security cache.
            SecurityManager.CacheClearSecurity();

            return ruleId;
         }
         finally
         {
            // Disposal mirrors ownership: the connection and transaction are disposed when no
            // connection was given, and only a transaction begun here is disposed otherwise.
            if (connection == null)
            {
               localTransaction.Dispose();
               localTransaction = null;
               localConnection.Dispose();
               localConnection = null;
            }
            else if (transaction == null && localTransaction != null)
            {
               localTransaction.Dispose();
               localTransaction = null;
            }
         }
      }

      /// <summary>
      /// Sets aclid on one item rule, matched by ruleid, in the level's repository rule table, then
      /// clears the security cache for the URI. The connection and transaction handling follows
      /// RepositoryCreateElementFormatSecurityRule.
      /// </summary>
      public void AssignACLToRule(ItemURI uri, int ruleId, int newAclId, NorneniaDBConnection connection, IDbTransaction transaction)
      {
         NorneniaDBConnection localConnection = null;
         IDbTransaction localTransaction = null;

         try
         {
            if (connection == null)
            {
               localConnection = wpcommon.ConfigurationFileManager.NorneniaDbConnection;
            }
            else
            {
               localConnection = connection;
            }

            if (transaction == null)
            {
               localTransaction = localConnection.BeginTransaction();
            }
            else
            {
               localTransaction = transaction;
            }

            // The hierarchy level is resolved only after the transaction is in place, and only its
            // rule table name is used.
            HierarchyLevel hl = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);

            using (var command = localConnection.CreateUpdate(localTransaction, hl.Repository.FullSecurityRuleTableName))
            {
               command.AddConditionEqual("ruleid", DbType.Int32, ruleId);
               command.AddSet("aclid", newAclId);
               command.Execute();
            }

            // A transaction supplied together with a connection is left for the caller to commit.
            if (connection == null || transaction == null)
            {
               localTransaction.Commit();
            }
            
            // Clear security cache.
            SecurityManager.CacheClearSecurity(uri);
         }
         finally
         {
            if (connection == null)
            {
               localTransaction.Dispose();
               localTransaction = null;
               localConnection.Dispose();
               localConnection = null;
            }
            else if (transaction == null && localTransaction != null)
            {
               localTransaction.Dispose();
               localTransaction = null;
            }
         }
      }

      /// <summary>
      /// Same as AssignACLToRule for a folder format rule in securityrulefolder. No URI is
      /// involved, so the whole security cache is cleared.
      /// </summary>
      public void AssignACLToFormatRule(int ruleId, int newAclId, NorneniaDBConnection connection, IDbTransaction transaction)
      {
         NorneniaDBConnection localConnection = null;
         IDbTransaction localTransaction = null;

         try
         {
            if (connection == null)
            {
               localConnection = wpcommon.ConfigurationFileManager.NorneniaDbConnection;
            }
            else
            {
               localConnection = connection;
            }

            if (transaction == null)
            {
               localTransaction = localConnection.BeginTransaction();
            }
            else
            {
               localTransaction = transaction;
            }

            using (var command = localConnection.CreateUpdate(localTransaction, wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + "securityrulefolder"))
            {
               command.AddConditionEqual("ruleid", DbType.Int32, ruleId);
               command.AddSet("aclid", newAclId);
               command.Execute();
            }

            if (connection == null || transaction == null)
            {
               // Commits only when this method supplied the connection or began the transaction.
               localTransaction.Commit();
            }

            // Clear security cache.
            SecurityManager.CacheClearSecurity();
         }
         finally
         {
            // Disposes the connection and transaction when no connection was given, and otherwise
            // only a transaction begun here.
            if (connection == null)
            {
               localTransaction.Dispose();
               localTransaction = null;
               localConnection.Dispose();
               localConnection = null;
            }
            else if (transaction == null && localTransaction != null)
            {
               localTransaction.Dispose();
               localTransaction = null;
            }
         }
      }
   }
}

namespace workplace.AccessControlModule
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using log4net;
    using Nornenia.API;
    using Nornenia.Forms.Search;
    using workplace.AccessControlCommon;
    using static Nornenia.DB.DBAccess;

    public partial class DataAccess
    {
        /// <summary>The element format rule table (FORMAT_RULE): the rules of element formats.</summary>
        internal FORMAT_RULE o_SecurityRuleFormat
        {
            get { return norneniaFormatRule; }
        }

        /// <summary>The element format rule definition table (FORMAT_RULED): the conditions of those rules.</summary>
        internal FORMAT_RULED o_SecurityRuleParameterFormat
        {
            get { return norneniaFormatRuled; }
        }
    }

    public partial class AccessControlModule
    {
        /// <summary>The module's logger under the name ConvertDocumentsToInheritAclInTheSameContainer uses.</summary>
        private static ILog _log
        {
            get { return logger; }
        }

        /// <summary>
        /// Reads the security rules of a repository site (itemUri, keyed by the site id, its first
        /// primary key) or of an element format (formatId), each with its conditions, in rule order.
        /// ruleId 0 reads all rules, any other value only that rule. Returns null when no rule is found,
        /// so callers can take <c>?[0]</c>.
        /// </summary>
        public List<SecurityRule> RepositoryGetSecurityRules(bool isFormatRule, ItemURI uri, int? formatId, int ruleId, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            if (isFormatRule && !formatId.HasValue)
            {
                throw new ArgumentNullException("formatId");
            }
            else if (!isFormatRule && uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            string ruleTable;
            string definitionTable;
            long ownerId;
            if (isFormatRule)
            {
                ruleTable = _dataaccess.o_SecurityRuleFormat.TableName;
                definitionTable = _dataaccess.o_SecurityRuleParameterFormat.TableName;
                ownerId = formatId.Value;
            }
            else
            {
                HierarchyModule.HierarchyLevel hl = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
                ruleTable = hl.Repository.FullSecurityRuleTableName;
                definitionTable = hl.Repository.FullSecurityRuleDefinitionTableName;
                ownerId = Convert.ToInt64(uri.FirstPrimaryKeyAsString);
            }

            List<SecurityRule> rules = new List<SecurityRule>();
            using (var context = wpcommon.ConfigurationFileManager.CreateOrShareConnection(connection, transaction, false))
            using (NorneniaDBCommand command = _dataaccess.CmdGetSecurityRules(context.Connection, context.Transaction, isFormatRule, ruleTable, definitionTable, ruleId))
            {
                command.SetParamValue(isFormatRule ? "FORMAT_ID" : "TABLE_ID", ownerId);
                using (IDataReader reader = command.ExecuteReader())
                {
                    SecurityRule current = null;
                    while (reader.Read())
                    {
                        // One row per condition (or one row for a rule without conditions), sorted by
                        // rule order, so the rows of one rule follow each other.
                        int id = ConvertValue<int>(reader, "RULE_ID", 0);
                        if (current == null || current.RuleId != id)
                        {
                            current = new SecurityRule
                            {
                                RuleId = id,
                                Name = ConvertValue<string>(reader, "NAME", ""),
                                Description = ConvertValue<string>(reader, "DESCRIPTION", ""),
                                RuleType = (SecurityRuleType)ReadInt(reader, (int)SecurityRuleType.ANY, "RULE_TYPE", "RULEOBJECTTYPE", "ACLOBJECTTYPE"),
                                AclId = HasValue(reader, "ACL_ID") ? ConvertValue<int>(reader, "ACL_ID", 0) : (int?)null,
                                RuleOrder = ReadInt(reader, 0, "RULE_ORDER"),
                            };
                            rules.Add(current);
                        }

                        if (HasValue(reader, "COLUMN_NAME"))
                        {
                            string op = ConvertValue<string>(reader, "OPERATOR", "");
                            object value = HasValue(reader, "VALUE_TEXT") ? reader["VALUE_TEXT"]
                                : HasValue(reader, "VALUE_DATE") ? reader["VALUE_DATE"]
                                : HasValue(reader, "VALUE_NUMBER") ? reader["VALUE_NUMBER"]
                                : null;
                            current.Params.Add(new SecurityRuleParam
                            {
                                Name = ConvertValue<string>(reader, "COLUMN_NAME", ""),
                                RuleParamType = (SecurityRuleType)ReadInt(reader, (int)SecurityRuleType.ANY, "RULE_PARAM_TYPE"),
                                SearchOp = new SearchOperator(op, op),
                                UseNotOperator = ConvertValue<bool>(reader, "NOTOPERATOR", false),
                                Occurance = (SearchFieldOccurance)ReadInt(reader, 0, "OCCURANCE"),
                                Values = value,
                            });
                        }
                    }
                }
            }

            return rules.Count == 0 ? null : rules;
        }

        private static bool HasColumn(IDataRecord record, string column)
        {
            for (int i = 0; i < record.FieldCount; i++)
            {
                if (string.Equals(record.GetName(i), column, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool HasValue(IDataRecord record, string column)
        {
            return HasColumn(record, column) && !record.IsDBNull(record.GetOrdinal(column));
        }

        /// <summary>The first of the named columns that the row has and that is not null, as int; else defaultValue.</summary>
        private static int ReadInt(IDataRecord record, int defaultValue, params string[] columns)
        {
            foreach (string column in columns)
            {
                if (HasValue(record, column))
                {
                    return ConvertValue<int>(record, column, defaultValue);
                }
            }
            return defaultValue;
        }
    }
}

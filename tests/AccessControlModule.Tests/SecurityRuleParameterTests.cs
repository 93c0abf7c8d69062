/*
 * Checks against PostgreSQL that defining the first condition of a format security rule writes the
 * rule's object type and stores the condition's value. It creates two scratch tables, points the
 * module's data access at them by reflection, makes one call to the module, reads both tables
 * back, and drops the tables whether the assertions pass or throw.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Nornenia.DB;
using Nornenia.Forms.Search;
using workplace.AccessControlCommon;
using workplace.AccessControlModule;
using Xunit;
using static Nornenia.DB.DBAccess;
using Module = workplace.AccessControlModule.AccessControlModule;

namespace AccessControlModule.Tests
{
    /// <summary>Conditions of an element format's security rule (RepositoryDefineSecurityRuleParameters) on PostgreSQL.</summary>
    public class SecurityRuleParameterTests
    {
        /// <summary>
        /// NORNENIA_TEST_DB wins when it is set; otherwise the fixed local database is used.
        /// </summary>
        private static readonly string ConnectionString = Environment.GetEnvironmentVariable("NORNENIA_TEST_DB")
            ?? "Host=127.0.0.1;Port=5432;Database=nornenia;Username=nornenia;Password=nornenia";

        [Fact]
        public void TheFirstConditionSetsTheTypeOfAFormatRule()
        {
            using (NorneniaDBConnection con = ConnectNorneniaDB(ConnectionString, DatabaseType.PostgreSql))
            {
                // Both tables are created before the try block, so the finally block below drops
                // them whether the test passes or fails.
                con.ExecuteNonQuery(null, "CREATE TABLE nornenia.acltest_rule (ruleid integer, aclobjecttype smallint, aclid integer)");
                con.ExecuteNonQuery(null, "CREATE TABLE nornenia.acltest_ruled (ruleid integer, colname varchar(50), operator varchar(10), usenotoperator boolean, "
                    + "occurenceinrule smallint, texttoken varchar(500), integertoken numeric, datetimetoken timestamp, countfound integer)");
                try
                {
                    // Rule 3 starts with object type 0 and no ACL id, so the later check of
                    // aclobjecttype shows that the call overwrote the type.
                    con.ExecuteNonQuery(null, "INSERT INTO nornenia.acltest_rule VALUES (3, 0, NULL)");
                    var module = new Module();
                    // The two private fields are replaced so the module's data access reads and
                    // writes the scratch tables; if a field is renamed, GetField returns null and
                    // SetValue throws.
                    typeof(DataAccess).GetField("norneniaFormatRule", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(module.Dataaccess, new DataAccess.FORMAT_RULE("nornenia.acltest_rule", null));
                    typeof(DataAccess).GetField("norneniaFormatRuled", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(module.Dataaccess, new DataAccess.FORMAT_RULED("nornenia.acltest_ruled", null));
                    // One condition: column status, operator =, text value open.
                    var param = new SecurityRuleParam { Name = "status", RuleParamType = SecurityRuleType.Record, SearchOp = new SearchOperator("=", "="), Values = "open" };

                    // Rule id 3 matches the row inserted above, and the list holds a single
                    // condition, which is therefore the first one.
                    module.RepositoryDefineSecurityRuleParameters(null, true, 3, new List<SecurityRuleParam> { param }, con, null);

                    // Convert is used because the smallint and varchar columns come back as
                    // provider types, not as int and string.
                    Assert.Equal((int)SecurityRuleType.Record, Convert.ToInt32(con.ExecuteScalar(null, "SELECT aclobjecttype FROM nornenia.acltest_rule WHERE ruleid = 3")));
                    Assert.Equal("open", Convert.ToString(con.ExecuteScalar(null, "SELECT texttoken FROM nornenia.acltest_ruled WHERE ruleid = 3 AND colname = 'status'")));
                }
                finally
                {
                    con.ExecuteNonQuery(null, "DROP TABLE nornenia.acltest_rule");
                    con.ExecuteNonQuery(null, "DROP TABLE nornenia.acltest_ruled");
                }
            }
        }
    }
}

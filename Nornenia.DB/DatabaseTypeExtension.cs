/*
 * Tests which engine a DatabaseType names. The MSSQL and PostgreSql checks use a plain ==, which
 * holds for every alias because aliases share one value. Oracle needs a switch because its labels
 * carry distinct values.
 */
namespace Nornenia.DB
{
    /// <summary>Engine checks on a <see cref="DatabaseType"/>, covering every spelling of an engine.</summary>
    public static partial class DatabaseTypeExtension
    {
        /// <summary>
        /// A single comparison is enough: SqlServer, MsSql and the other aliases all compile to the
        /// value 1.
        /// </summary>
        public static bool IsMSSQL(this DatabaseType dbType) => dbType == DatabaseType.MSSQL;

        public static bool IsOracle(this DatabaseType dbType)
        {
            // The six Oracle labels hold the values 2 to 7, so each needs its own case. A new
            // Oracle label added to DatabaseType reports false until it is listed here.
            switch (dbType)
            {
                case DatabaseType.Oracle:
                case DatabaseType.ORA10G:
                case DatabaseType.ORA11G:
                case DatabaseType.ORA12C:
                case DatabaseType.OracleDV:
                case DatabaseType.OracleNoTTS:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsPostgreSql(this DatabaseType dbType) => dbType == DatabaseType.PostgreSql;
    }
}

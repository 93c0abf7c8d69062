namespace Nornenia.DB
{
    /// <summary>
    /// The database engine of an archive. The code names the engines under several spellings:
    /// spellings that are compared with == share one value, so every check agrees. The Oracle variants
    /// stand as separate labels of one switch and so keep values of their own; IsOracle() covers all of them.
    /// </summary>
    public enum DatabaseType
    {
        None = 0,
        Undefined = None,
        UNDEFINED = None,
        Unknown = None,

        MSSQL = 1,
        MSSql = MSSQL,
        MsSql = MSSQL,
        MSSQLSERVER = MSSQL,
        MsSqlServer = MSSQL,
        MicrosoftSqlServer = MSSQL,
        SQLServer = MSSQL,
        SqlServer = MSSQL,
        SqlClient = MSSQL,

        Oracle = 2,
        ORA10G = 3,
        ORA11G = 4,
        ORA12C = 5,
        OracleDV = 6,
        OracleNoTTS = 7,

        PostgreSql = 8,
        POSTGRESQL = PostgreSql,
        Postgres = PostgreSql,
        Postgresql = PostgreSql,

        MySql = 9,
        SQLite = 10,
        EF_InMemoryProvider = 11,
    }
}

namespace Nornenia.DB
{
    /// <summary>
    /// Placeholders in the configuration SQL scripts, replaced line by line before a script runs
    /// (see wpcommon.ConfigurationDBScript.GetLines): e.g. "CREATE TABLE %SCHEMA%.%AU_PREFIX%DOCS"
    /// becomes "CREATE TABLE dbo.PAMAU_DOCS".
    /// </summary>
    public static partial class NorneniaDBConstants
    {
        /// <summary>Schema the script works in (the given one, else the configured database schema).</summary>
        public const string SCHEMA_PREFIX = "%SCHEMA%";

        /// <summary>The configured database schema (of the tenant data), whatever schema the script works in.</summary>
        public const string TIENANT_PREFIX = "%TENANT_SCHEMA%";

        /// <summary>Component id, upper case.</summary>
        public const string COMPONENT_PREFIX = "%COMPONENT%";

        /// <summary>Tenant id as a number.</summary>
        public const string TENANTID_PREFIX = "%TENANTID%";

        /// <summary>Table name prefix of the archive unit.</summary>
        public const string ARCHIVEUNIT_PREFIX = "%AU_PREFIX%";
    }
}

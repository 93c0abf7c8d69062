namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>The ADO.NET provider that serves a <see cref="DatabaseType"/>.</summary>
        public enum DbProviderType
        {
            None = 0,
            SqlClient = 1,
            Oracle = 2,
            Npgsql = 3,
        }
    }
}

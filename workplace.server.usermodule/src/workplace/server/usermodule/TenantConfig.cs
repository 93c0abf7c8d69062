using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.DB;

namespace workplace.server.usermodule
{
  /// <summary>
  /// Class which holds the data about the tenant configuration.
  /// </summary>
  public class TenantConfig
  {
    /// <summary>
      /// Get the id of the tenant configuration.
      /// </summary>
    public int Id { get; internal set; }

    /// <summary>
    ///  Get the name of the tenant configuration.
    /// </summary>
    public string Name { get; internal set; }

    /// <summary>
    /// Get the id of the default archive for the tenant configuration.
    /// </summary>
    public short DefaultArchiveId { get; internal set; }

    /// <summary>
    /// Get the id of the user access group for the tenant administrator of the tenant configuration.
    /// </summary>
    public int TenantAdminGroup { get; internal set; }

    /// <summary>
    /// Get the id of the user for the tenant administrator of the tenant configuration.
    /// </summary>
    public int TenantAdminUser { get; internal set; }

    /// <summary>
    /// Get the schema of the tenant configurations database.
    /// </summary>
    public string DBScheme { get; internal set; }

    /// <summary>
    /// Get the information regarding the type of the database for the tenant configuration.
    /// </summary>
    internal DatabaseType dbType { get; set; }

    /// <summary>
    /// Get the connection string to the tenant configuration database.
    /// </summary>
    internal string connectionString { get; set; }

    /// <summary>
    /// Connect to the database of the tenant configuration.
    /// </summary>
    /// <returns>Database connection to the database of the tenant configuration.</returns>
    public NorneniaDBConnection GetDBConnection()
    {
      // Opens a connection on every call, so the caller owns the returned connection and must
      // dispose it. Both values have internal setters and are expected to be assigned before this
      // is called.
      return DBAccess.ConnectNorneniaDB(connectionString, dbType);
    }
  }
}

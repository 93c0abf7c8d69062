/*
 * Deletes extra-attribute user data for items inside one database transaction opened from a tenant
 * configuration. The constructor opens the connection, begins the transaction and builds the
 * delete command bound to both. Callers then call Prepare, call DeleteExtraAttributeData once per
 * item and call Commit. Dispose releases the command, then the transaction, then the connection.
 */
using Nornenia.API;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using workplace.server.usermodule;
using System.Data;

namespace AppCore
{
  #region class UserDataDeleter

  internal class UserDataDeleter : System.IDisposable
  {
    NorneniaDBConnection connection;
    IDbTransaction transaction;
    NorneniaDBCommand cmdUpdateUserData;

    public UserDataDeleter(TenantConfig config)
    {
      connection = config.GetDBConnection();
      transaction = connection.BeginTransaction();
      cmdUpdateUserData = DataAccess.CmdDeleteUserData(this.connection, this.transaction, config.Id, config.DBScheme, null);
    }

    public static UserDataDeleter Create(TenantConfig config)
    {
      // Returns null instead of throwing for a missing config, so callers must check the result
      // before use.
      return config == null ? null : new UserDataDeleter(config);
    }

    public void Prepare()
    {
      cmdUpdateUserData.Prepare();
    }

    public void DeleteExtraAttributeData(ItemURI Uri)
    {
      string uriEx = DataAccess.UserDataForExtraAttribute(Uri);
      // Parameter 0 of the command gets the key derived from the item URI; each call reuses the
      // same prepared command.
      cmdUpdateUserData.SetParamValue(0, uriEx);
      int result = cmdUpdateUserData.ExecuteNonQuery();
    }

    public void Commit()
    {
      transaction.Commit();
    }

    public void Dispose()
    {
      cmdUpdateUserData.Dispose();
      transaction.Dispose();
      connection.Dispose();
    }
  }

  #endregion
}

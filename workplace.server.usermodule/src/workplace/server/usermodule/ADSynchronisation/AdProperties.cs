using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using Nornenia.API;
using inPoint.Common;
using log4net;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Archive;

namespace workplace.server.usermodule.ADSynchronisation
{
  /// <summary>
  /// Implementation of properties which are checked in the synchronisation process.
  /// These properties determine if an active directory user is different from the internally stored user.
  /// </summary>
  public class AdProperties
  {
    /// <summary>
    /// Thumbnail Property of the users thumbnail photo attribute.
    /// </summary>
    public const string ThumbnailPhoto = "thumbnailPhoto";
    /// <summary>
    /// Thumbnail Property of the users telephone attribute.
    /// </summary>
    public const string TelephoneNumber = "telephoneNumber";
    /// <summary>
    /// Thumbnail Property of the users email attribute.
    /// </summary>
    public const string EMail = "mail";
  }
}

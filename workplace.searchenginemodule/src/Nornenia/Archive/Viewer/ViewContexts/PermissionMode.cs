/*
 * Declares three named permission modes, numbered zero to two by default.
 */
using Nornenia.Archive.API;

namespace Nornenia.Archive.Viewer.ViewContexts
{
  public enum PermissionMode
  {
    Normal,
    AllowAll,
    FixedConfigured,
  }
}

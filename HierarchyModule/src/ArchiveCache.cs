/*
 * Runs a one-time load of the archive access layer on a pool thread and exposes its progress
 * through a static status. Initialize sets InProgress, then resets the archive configuration from
 * the configuration file and opens an anonymous archive connection. On success the status becomes
 * Initialized. Any exception is logged, turns the status to Failed and is rethrown to the awaiting
 * caller.
 */
using Nornenia;
using Nornenia.Archive.Common;
using System;
using System.Threading.Tasks;

namespace HierarchyModule
{
  public class ArchiveCache
  {
    public enum ArchiveCacheStatus
    {
      NotInitialized,
      InProgress,
      Failed,
      Initialized
    };

    /// <summary>
    /// Shared by all callers; it reads NotInitialized until Initialize runs, because that is the
    /// enum's default value.
    /// </summary>
    private static ArchiveCacheStatus _status;
    public static ArchiveCacheStatus Status
    {
      get { return _status; }
      private set { _status = value; }
    }

    static ArchiveCache()
    { }

    /// <summary>
    /// Returns the load's task: a rethrown exception faults that task and reaches a caller that
    /// awaits it, instead of escaping to the synchronization context.
    /// </summary>
    public static async Task Initialize()
    {
      try
      {
        Status = ArchiveCacheStatus.InProgress;
        await Task.Run(() =>
        {
          // The stopwatch is disposed when the block exits, whether the load succeeds or throws.
          using (NorneniaStopWatch sw = new NorneniaStopWatch(HierarchyModule.SwLog, $"LoadArchiveCache_C"))
          {
            try
            {
              Nornenia.Archive.NorneniaArchiveAccessInt.ResetConfiguration(
                          wpcommon.ConfigurationFileManager.ConfigFile, true, false, true);
              // Only the call's side effect matters here; the returned instance is not kept.
              var archiveIntern = NorneniaArchiveConnect.GetNorneniaArchiveAnonymous();
            }
            catch (Exception e)
            {
              HierarchyModule.Log.Error("Fehler in " + System.Reflection.MethodBase.GetCurrentMethod() + "  \r\n" + e.ToString() + 
                        "\nArchvie evtl. nicht initialisiert");
              // Rethrowing faults the task, so the outer catch sets Failed rather than
              // Initialized.
              throw;
            }
          }
        });
        Status = ArchiveCacheStatus.Initialized;
      }
      catch (Exception)
      {
        Status = ArchiveCacheStatus.Failed;
        throw;
      }
    }
  }
}

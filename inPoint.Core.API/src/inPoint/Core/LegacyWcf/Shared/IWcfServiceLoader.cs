namespace inPoint.Core.LegacyWcf.Shared
{
  /// <summary>
  ///   Load WebServices
  /// </summary>
  public interface IWcfServiceLoader
  {
    /// <summary>
    /// Discovers the legacy web services and loads them for hosting.
    /// </summary>
    void LoadServices();
  }
}

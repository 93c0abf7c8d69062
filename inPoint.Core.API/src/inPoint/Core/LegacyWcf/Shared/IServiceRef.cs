namespace inPoint.Core.LegacyWcf.Shared
{
  /// <summary>
  /// Service Reference
  /// </summary>
  public interface IServiceRef
  {
    /// <summary>
    /// Start and Stop bracket the lifetime of one hosted service reference.
    /// </summary>
    void Start();
    void Stop();
  }

}

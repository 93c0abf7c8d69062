using System.Runtime.Caching;

namespace workplace
{
    /// <summary>
    /// A named dependency of cache entries (see <see cref="ServerCache.AddDependency"/>): entries
    /// stored with it are all removed by <see cref="Invalidate"/>. The name is only an identity
    /// (callers use descriptive patterns such as "^User.ID=[0-9]+"); it is not matched against keys.
    /// </summary>
    public sealed partial class ServerCacheDependency
    {
        internal ServerCacheDependency(string name, string region)
        {
            Name = name;
            Region = region;
        }

        public string Name { get; private set; }

        public string Region { get; private set; }

        /// <summary>Key of the marker entry the dependent entries watch.</summary>
        internal string MarkerKey
        {
            get { return "\u001edependency\u001f" + (Region ?? string.Empty) + "\u001f" + Name; }
        }

        /// <summary>Makes sure the marker entry exists, so that new dependents can watch it.</summary>
        internal void EnsureMarker()
        {
            MemoryCache.Default.AddOrGetExisting(MarkerKey, new object(), new CacheItemPolicy { Priority = CacheItemPriority.NotRemovable });
        }

        /// <summary>Removes every entry stored with this dependency.</summary>
        public void Invalidate()
        {
            MemoryCache.Default.Set(MarkerKey, new object(), new CacheItemPolicy { Priority = CacheItemPriority.NotRemovable });
        }
    }
}

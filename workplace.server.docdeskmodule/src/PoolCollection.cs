using System;
using System.Collections;

namespace workplace.server.docdeskmodule
{
    /// <summary>
    /// Represents a list of pools
    /// </summary>
    [Serializable]
    public class PoolCollection : ArrayList
    {
        /// <summary>
        /// Constructs a new empty collection;
        /// </summary>
        public PoolCollection()
            : base()
        {
        }

        /// <summary>
        /// Returns the Pool at the given zero-based index.
        /// </summary>
        public new Pool this[int index]
        {
            get
            {
                // The cast throws if a non-Pool object was added through the untyped ArrayList
                // methods.
                return (Pool)base[index];
            }
            set
            {
                base[index] = value;
            }
        }
        /// <summary>
        /// Returns the first Pool in the collection with the given name.
        /// </summary>
        public Pool this[string name]
        {
            get
            {
                // Linear scan with case-sensitive ordinal comparison; with duplicate names the
                // earliest added pool wins.
                foreach (Pool pool in this)
                {
                    if (pool.Name == name)
                        return pool;
                }

                // Null rather than an exception when no pool matches, so callers must check the
                // result.
                return null;
            }
        }
        /// <summary>
        /// Checks if a Pool with the given name is contained in the collection
        /// </summary>
        public bool Contains(string name)
        {
            // Same case-sensitive match as the name indexer, so the two always agree on which
            // names exist.
            foreach (Pool pool in this)
            {
                if (pool.Name == name)
                    return true;
            }

            return false;
        }
    }
}

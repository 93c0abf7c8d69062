using System;
using System.Configuration;

namespace Nornenia.Config
{
    /// <summary>
    /// Element of a <see cref="ConfigurationElementCollection{T}"/>. Entries are kept in the order
    /// of the file. Without an override of <see cref="GetElementKey"/> every element is its own
    /// key, so entries need no unique name or id.
    /// </summary>
    public abstract partial class ConfigurationElementForCollection : ConfigurationElement
    {
        private readonly Guid _collectionKey = Guid.NewGuid();

        /// <summary>
        /// Key of the element in its collection; two entries with the same key are a duplicate.
        /// </summary>
        public virtual object GetElementKey()
        {
            return _collectionKey;
        }
    }
}

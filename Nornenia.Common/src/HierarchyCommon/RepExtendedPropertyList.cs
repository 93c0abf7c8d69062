/*
 * Stores repository extended properties as string pairs keyed by the names of
 * RepExtendedPropertyKeys values, so enum-keyed and string-keyed access reach the same entries.
 */
using System;
using System.Runtime.Serialization;
using Nornenia.API;

namespace HierarchyCommon
{
    [Serializable]
    public class RepExtendedPropertyList : SerializableDictionary<string, string>
    {
        #region constructors
        public RepExtendedPropertyList() : base() { }

        /// <summary>
        /// This constructor hands the serialization info to the base dictionary, which restores
        /// the stored entries.
        /// </summary>
        public RepExtendedPropertyList(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion constructors

        public string this[RepExtendedPropertyKeys key]
        {
            // A missing key returns null instead of throwing; the setter adds the key or
            // overwrites its value.
            get
            {
                if (this.ContainsKey(key.ToString()))
				{
                    return this[key.ToString()];
				}
                return null;
            }
            set { this[key.ToString()] = value;}
        }

        public bool ContainsKey(RepExtendedPropertyKeys key)
		{
            return this.ContainsKey(key.ToString());
        }
    }
}

/*
 * Holds ObjectLevel entries looked up by integer level id. It also supplies the IComponentList
 * members: a name and an export list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Nornenia.API.Loader;
using Nornenia.Loader;

namespace HierarchyModule
{
	[Serializable]
	public class ObjectLevels : ComponentDictionary<ObjectLevel>, IComponentList
	{
        /// <summary>
        /// Deserialization constructor. It passes the state straight to the base dictionary.
        /// </summary>
        public ObjectLevels(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

		public ObjectLevels()
		{            
		}

		public bool Contains(int levelID)
		{
			return ContainsKey(levelID);
		}

		/// <summary>
		/// On an empty dictionary MoveNext returns false, and null is then returned.
		/// </summary>
		public ObjectLevel GetFirstLevel()
		{
			// The first level is the first in the base enumeration order, not necessarily the
			// lowest id.
			IDictionaryEnumerator e = this.GetEnumerator();
			if (!e.MoveNext())
				return null;
	        // as gives null if the stored value is not an ObjectLevel.
	        return e.Value as ObjectLevel;
		}

		public string Name => GetType().ToString();

	    /// <summary>
	    /// Returns a new empty list on every call.
	    /// </summary>
	    public List<IComponent> ExportableComponents()
	    {
	        var list = new List<IComponent>();
	        return list;
	    }
	}
}

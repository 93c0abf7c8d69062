using System;
using System.Collections.Generic;
using Nornenia.API.Loader;
using AppCore;

namespace HierarchyModule
{
	/// <summary>
	/// A collection of hierarchies that the system has.
	/// </summary>
	[Serializable]
	public class Hierarchies:Nornenia.Loader.ComponentDictionary<Hierarchy>, IComponentList
	{
		#region Constructors
		/// <summary>
		/// A constructor for serialization.
		/// </summary>
		/// <param name="info">serialization information /></param>
		/// <param name="context">serialization context</param>
		public Hierarchies( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ): base( info,context )
		{
		}

		///<summary>
		/// Constructor of the class.
		///</summary>
		public Hierarchies()
		{
		}
		#endregion

		#region Accesors

		/// <summary>
		/// Gets the description of the Hierarchy, selected by the hierarchy's
		/// id.
		/// </summary>
		public Hierarchy this[int hierarchyId]
		{
			// This is a linear scan over the values rather than a key lookup, so the dictionary
			// key does not have to equal HierarchyID. When several entries match, the first one
			// enumerated wins, and no match throws instead of returning null.
			get {
				
				foreach(KeyValuePair<int, Hierarchy> kvp in this)
					if(kvp.Value.HierarchyID == hierarchyId)
					return kvp.Value;

				throw new HierarchyNotFoundException(PackedStringTable.ReadString(101966) + hierarchyId.ToString() + PackedStringTable.ReadString(101993));
			}
		}


		/// <summary>
		/// Gets the description of the Hierarchy, selected by the hierarchy's
		/// name.
		/// </summary>
		public Hierarchy this[string hierarchyName]
		{
			// The name comparison is exact and case-sensitive. No match throws
			// HierarchyNotFoundException.
			get {
				
				foreach(KeyValuePair<int, Hierarchy> kvp in this)
					if(kvp.Value.HierarchyName == hierarchyName)
					return kvp.Value;
				
				throw new HierarchyNotFoundException(PackedStringTable.ReadString(102062) + hierarchyName + PackedStringTable.ReadString(101993));
			}
		}
		#endregion


		#region IComponentList
		/// <summary>
		/// Name of the component.
		/// </summary>
		public string Name
		{
			get {return this.GetType().ToString();}
		}

		/// <summary>
		/// List exportable components of you in the component.
		/// </summary>
		public List<IComponent>  ExportableComponents()
		{
			// The list is always empty, so this component exports nothing.
			List<IComponent> exportabelComponents = new List<IComponent>();

			return exportabelComponents;
		} 
		#endregion

		/// <summary>
		/// Determines whether the specified <see cref="HierarchyModule.Hierarchy"/> is in the <see cref="HierarchyModule.Hierarchies"/>.
		/// </summary>
		/// <param name="hierarchyID">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public bool Contains(int hierarchyID)
		{
			// This checks the dictionary key, not HierarchyID, so it can disagree with the int
			// indexer if the keys differ from the ids.
			return this.ContainsKey(hierarchyID);
		}
	}
}

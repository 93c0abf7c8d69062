/*
 * Presents a HierarchyLevel as an IComponent by passing each member through to the wrapped level.
 * The parameterless constructor leaves the level null until HierarchyLevel is assigned. Only the
 * ComponentID and InternalID setters check for null. Every other member reads the level directly,
 * so it must be set before they are used.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using Nornenia.API.Loader;
using Nornenia.API;

namespace HierarchyModule
{
	[Serializable]
	[DebuggerDisplay("levelName={HierarchyLevel.LevelName}, levelID={HierarchyLevel.LevelID}, repositoryName={HierarchyLevel.RepositoryName}")]
	public class ObjectLevel : IComponent
	{
		private HierarchyLevel hierarchyLevel;
		public ObjectLevel(HierarchyLevel hierarchyLevel)
		{
			this.hierarchyLevel = hierarchyLevel;
		}

		/// <summary>
		/// Leaves hierarchyLevel null. The XML attribute setters below then drop their values.
		/// </summary>
		public ObjectLevel()
		{

		}

		public HierarchyLevel HierarchyLevel
		{
			get { return hierarchyLevel; }
			set { hierarchyLevel = value; }
		}


		#region IComponent Members

		[XmlAttribute]
		public string ComponentID
		{
			get { return hierarchyLevel.ComponentID; }
			set {
                if (hierarchyLevel != null)
                {
                    hierarchyLevel.ComponentID = value;
                }
			}
		}

		[XmlAttribute]
		public string InternalID
		{
			get { return hierarchyLevel.InternalID; }
			set {
                if (hierarchyLevel != null)
                {
                    hierarchyLevel.InternalID = value;
                }
			}
		}

		/// <summary>
		/// ID and DependentObjects are kept out of XML and read or write the wrapped level
		/// directly.
		/// </summary>
		[XmlIgnore]
		public int ID
		{
			get { return hierarchyLevel.LevelID; }
			set { hierarchyLevel.LevelID = value; }
		}

	    [XmlIgnore]
		public DependentObjectList DependentObjects
		{
			get { return hierarchyLevel.DependentObjects; }
			set { hierarchyLevel.DependentObjects = value; }
		}

		public bool RemoveDependency(IComponent component)
		{
			return hierarchyLevel.RemoveDependency(component);
		}
		#endregion
	}
}

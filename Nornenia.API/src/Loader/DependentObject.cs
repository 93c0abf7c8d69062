/*
 * Records one dependency of a loader component on another. It stores the referenced component's
 * type names, ComponentID, InternalID and ID. MemberName names the property or field on the owning
 * component that holds the reference. DependentObjectList matches records by FullName, ComponentID
 * and InternalID, and its RemoveDependency writes through MemberName by reflection.
 */
#region using

using System;
using System.Xml.Serialization;

#endregion using

namespace Nornenia.API.Loader
{
    [Serializable]
    public class DependentObject
    {
        #region Properties

        /// <summary>
        /// Lookups compare this with the component's Type.FullName, so it must hold the full type
        /// name, not the assembly-qualified one.
        /// </summary>
        [XmlAttribute]
        public string FullName
        {
            get { return fullName; }
            set { fullName = value; }
        }

        [XmlAttribute]
        public string AssemblyQualifiedName
        {
            get { return assemblyQualifiedName; }
            set { assemblyQualifiedName = value; }
        }

        [XmlAttribute]
        public string MemberName
        {
            get { return memberName; }
            set { memberName = value; }
        }

        [XmlAttribute]
        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        [XmlAttribute]
        public string ComponentID
        {
            get { return componentID; }
            set { componentID = value; }
        }

        [XmlAttribute]
        public string InternalID
        {
            get { return internalID; }
            set { internalID = value; }
        }

        private string fullName;
        private string assemblyQualifiedName;
        private string memberName;
        private int id;
        private string componentID;
        private string internalID;
        #endregion Properties

        #region Constructor

        public DependentObject()
		{
		}

        /// <summary>
        /// The assembly-qualified name comes before the full name. Both are strings, so swapping
        /// them still compiles but breaks lookup.
        /// </summary>
        public DependentObject(string assemblyQualifiedName, string fullName, int id, string componentID, string internalID, string memberName)
        {
            this.assemblyQualifiedName = assemblyQualifiedName;
            this.fullName = fullName;
            this.id = id;
            this.componentID = componentID;
            this.internalID = internalID;
            this.memberName = memberName;
        }

        #endregion Constructor
    }
}

/*
 * Gives a loader component ComponentID, InternalID, ID, TenantId and Name attributes, plus a list
 * of dependency records. RemoveDependency checks that a record exists for the given component. It
 * then passes the list, that component and itself to DependentObjectList.RemoveDependency, which
 * writes the component's ID into this object's named member as an Int16 and deletes the matching
 * records.
 */
#region using

using System;
using System.Xml.Serialization;

#endregion using

namespace Nornenia.API.Loader
{
    /// <summary>
    /// Les objets ne devant pas être ignorés par le loader/moniteur doivent implanter cette interface (ou descendre d'une classe l'implantant ex.: ArchiveComponent)
    /// </summary>
    [Serializable]
    public class NorneniaArchiveComponent : IComponent
    {
        #region Constructeur

        public NorneniaArchiveComponent()
        {

        }

        #endregion Constructeur

        #region Propriétés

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

        [XmlAttribute]
        public int ID
        {
            get;
            set;
        }

        [XmlAttribute]
        public int TenantId
        {
            get;
            set;
        }

        [XmlAttribute]
        public string Name
        {
            get;
            set;
        }

        private string componentID;
        private string internalID;
        private DependentObjectList dependentObjects;

        #region DependentObjects

        /// <summary>
        /// Returns false without changes when no record matches the component's type FullName,
        /// ComponentID and InternalID.
        /// </summary>
        public bool RemoveDependency(IComponent component)
        {
            if (DependentObjects[component] != null)
            {
                return DependentObjectList.RemoveDependency(DependentObjects, component, this);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The list is created on first read, so the getter never returns null, even after null was
        /// assigned.
        /// </summary>
        public DependentObjectList DependentObjects
        {
            get
            {
                if (dependentObjects == null)
                {
                    dependentObjects = new DependentObjectList();
                }
                return dependentObjects;
            }
            set { dependentObjects = value; }
        }

        #endregion DependentObjects

        #endregion Propriétés
    }
}

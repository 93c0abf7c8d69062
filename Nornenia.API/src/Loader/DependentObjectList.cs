/*
 * Keeps a component's dependency records and finds them by type full name, ComponentID and
 * InternalID, searching linearly and taking the first match. The static RemoveDependency finds a
 * record through the indexer and writes the referenced component's ID into the named member of the
 * owner. It then removes that record and any duplicates with the same key.
 */
#region using

using System;
using System.Collections.Generic;
using System.Reflection;

#endregion using

namespace Nornenia.API.Loader
{
    [Serializable]
    public class DependentObjectList : List<DependentObject>
    {
        #region Constructor
        public DependentObjectList()
        {   
        }
        #endregion Constructor

        #region Recherche des objets dans la liste

        /// <summary>
        /// Returns the first record whose FullName, ComponentID and InternalID equal the
        /// component's type FullName, ComponentID and InternalID, or null if none match. The setter
        /// replaces that record at its index, or appends value when no record matches. Value is
        /// stored as given, even if its own keys differ.
        /// </summary>
        public DependentObject this[IComponent component]
        {
            get
            {
                foreach (DependentObject dep in this)
                {
                    if (component.GetType().FullName == dep.FullName)
                    {
                        if (component.ComponentID == dep.ComponentID)
                        {
                            if (component.InternalID == dep.InternalID)
                            {
                                return dep;
                            }
                        }
                    }
                }
                return null;
            }
            set
            {
                DependentObject existing = this[component];
                int index = existing == null ? -1 : IndexOf(existing);
                if (index >= 0)
                {
                    base[index] = value;
                }
                else
                {
                    Add(value);
                }
            }
        }

        /// <summary>
        /// Matches on the same three keys rather than by reference. Because this method hides the
        /// base one, a call through a List&lt;DependentObject&gt; reference uses the base
        /// comparison.
        /// </summary>
        public bool Contains(DependentObject component)
        {
            foreach (DependentObject dep in this)
            {
                if (component.FullName == dep.FullName)
                {
                    if (component.ComponentID == dep.ComponentID)
                    {
                        if (component.InternalID == dep.InternalID)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        #endregion Recherche des objets dans la liste

        #region Methode d'enlèvement de la référence

        /// <summary>
        /// dependentObjects is the owner's list, depComponent is the component depended on, and
        /// component is the owner whose member is written. Returns true whenever a matching record
        /// existed; otherwise it returns false and changes nothing.
        /// </summary>
        public static bool RemoveDependency(DependentObjectList dependentObjects, IComponent depComponent, IComponent component)
        {
            DependentObject dependentObject = dependentObjects[depComponent];
            DependentObject dependentObject2;
            bool result = false;

            if (dependentObject != null)
            {
                Type componentType = component.GetType();
                PropertyInfo componentProperty = componentType.GetProperty(dependentObject.MemberName);

                Object obj = null;
                // Archive components are written as a boxed Int16 and all others as Int32. The
                // target member must accept that boxed type, or SetValue throws.
                if (depComponent is NorneniaArchiveComponent)
                {
                    obj = (Int16)depComponent.ID;
                }
                else
                {
                    obj = (Int32)depComponent.ID;
                }

                if (componentProperty != null)
                {
                    componentProperty.SetValue(component, obj, null);
                }
                else
                {
                    FieldInfo componentField = componentType.GetField(dependentObject.MemberName);

                    if (componentField != null)
                    {
                        componentField.SetValue(component, obj);
                    }
                }

                dependentObjects.Remove(dependentObject);

                //Pour enlever les duplications de la reference.
                dependentObject = dependentObjects[depComponent];

                // The indexer returns only the first match, so this loop removes repeated records
                // with the same key one at a time until the lookup returns null.
                while (dependentObject != null)
                {
                    result = dependentObjects.Remove(dependentObject);
                    dependentObject = null;
                    dependentObject2 = dependentObjects[depComponent];
                    dependentObject = dependentObject2;
                }

                return true;
            }
            return false;
        }
        #endregion
    }
}

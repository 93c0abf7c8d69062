/*
 * Component wrapper around a Plugin for the loader. Its ID, ComponentID and InternalID are read
 * through to the wrapped plugin. It keeps its own list of dependent objects, created on first
 * access, and RemoveDependency passes that list, the given component and this wrapper to
 * DependentObjectList.RemoveDependency.
 */
namespace Nornenia.Loader.Plugins
{
    using System;
    using System.Xml.Serialization;

    using Nornenia.API.Loader;
    using Nornenia.Plugins;

    [Serializable]
    public class PluginComponent : IComponent
    {
        private DependentObjectList dependentObjects;
        private Plugin plugin;

        /// <summary>
        /// After this constructor Plugin is null until assigned, and reading ID, ComponentID or
        /// InternalID before then throws NullReferenceException.
        /// </summary>
        public PluginComponent()
        {   
        }
        
        public PluginComponent(Plugin plugin)
        {
            this.plugin = plugin;
        }



        #region Implemented Interfaces

        #region IComponent

        public bool RemoveDependency(IComponent component)
        {
            return DependentObjectList.RemoveDependency(this.DependentObjects, component, this);
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Returns the associated plugin.
        /// </summary>
        public Plugin Plugin
        {
            get { return this.plugin; }
            set { this.plugin = value; }
        }

        /// <summary>
        ///     Gets or sets DependentObjects.
        /// </summary>
        public DependentObjectList DependentObjects
        {
            // A new list is created on first read, even after null has been assigned, so the
            // getter never returns null.
            get
            {
                if (this.dependentObjects == null)
                {
                    this.dependentObjects = new DependentObjectList();
                }

                return this.dependentObjects;
            }

            set
            {
                this.dependentObjects = value;
            }
        }

        /// <summary>
        ///     Returns the component ID.
        /// </summary>
        [XmlAttribute]
        public string ComponentID
        {
            get
            {
                return this.plugin.ComponentID;
            }

            // The empty setter lets XmlSerializer write the property as an attribute while
            // discarding any value read back. The value therefore always comes from Plugin; the
            // same holds for InternalID and ID.
            set
            {
            }
        }

        /// <summary>
        /// Returns the InternalID.
        /// </summary>
        [XmlAttribute]
        public string InternalID
        {
            get { return this.plugin.InternalID; }

            set
            {
            }
        }

        /// <summary>
        ///     Returns the plugin ID.
        /// </summary>
        [XmlAttribute]
        public int ID
        {
            get
            {
                return this.plugin.ID;
            }

            set
            {
            }
        }

        #endregion
    }
}

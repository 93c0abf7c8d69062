/*
 * Defines serializable data holders: plain archive unit records and a list of them, table and
 * field-value pairs collected for building a URI, and an archive unit component. Tables4URI pairs
 * one table name with a Hashtable of field values, and Tables4URIList gives an ArrayList typed
 * indexing and a three-argument Add that builds those pairs. NorneniaArchiveUnitComponent extends
 * a base archive unit with component and internal IDs, lists of DDL and rollback DDL commands, its
 * tables, and a dependency list created on first read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using wpcommon;
using Nornenia.API.Loader;
using Nornenia.Forms;
using Nornenia.Plugins;

namespace HierarchyCommon
{
    [Serializable]
    public class ArchiveUnit
    {
        public int archiveUnitID;
        public string archiveUnitName;
        public string owner;
        public string archiveUnitDocTable;
        public string archiveUnitDescTableName;
        public string archiveUnitContTableName;
        public string archiveUnitConextTableName;
    }

    [Serializable]
    public class ArchiveUnitList : List<ArchiveUnit>
    {
        public ArchiveUnitList()
        {
        }
    }

    //the class to hold the necessary ingo to be able to get the uri
    [Serializable]
    public class Tables4URI
    {
        public Tables4URI()
        {
        }

        public Tables4URI(string tblName, string fName, object fValue)
        {
            tableName = tblName;
            // The Hashtable comes from the field initializer, which runs before this body, so the
            // indexer assignment has a table to write into; a later assignment with the same field
            // name replaces the earlier value.
            fieldValueList[fName] = fValue;
        }

        public string tableName;
        public Hashtable fieldValueList = new Hashtable();
    }

    [Serializable]
    public class Tables4URIList : ArrayList
    {
        public Tables4URIList()
        {
        }

        /// <summary>
        /// This hides the ArrayList indexer; the cast throws InvalidCastException if an element was
        /// added through the base Add(object) as some other type.
        /// </summary>
        public new Tables4URI this[int index]
        {
            get { return (Tables4URI) base[index]; }
            set { base[index] = value; }
        }

        public void Add(string tblName, string fName, object fValue)
        {
            // With one argument this resolves to ArrayList.Add(object), not to this overload, so
            // it does not recurse; the returned index is not used.
            int ret = this.Add(new Tables4URI(tblName, fName, fValue));
        }
    }

    [Serializable]
    public class NorneniaArchiveUnitComponent : Nornenia.Archive.Config.Client.Archive.Unit, IComponent
    {
        private string componentID;
        private string internalID;
        private DependentObjectList dependentObjects = null;

        /// <summary>
        /// The constructor creates all three lists, so a new instance never starts with them null.
        /// </summary>
        public NorneniaArchiveUnitComponent()
        {
            ArchiveUnitTables = new List<TableStructure>();
            AUDDLCommands = new List<string>();
            AURollbackDDLCommands = new List<string>();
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
        [XmlAttribute]
        public int ID
        {
            get { return Id; }
            // Convert.ToInt16 throws OverflowException for values outside -32768 to 32767, for
            // example 40000.
            set { Id = Convert.ToInt16(value); }
        }

        [XmlIgnore] public List<string> AUDDLCommands { get; set; }

        [XmlIgnore] public List<string> AURollbackDDLCommands { get; set; }

        [XmlIgnore] public bool ExecuteRollbackDDL { get; set; }

        [XmlIgnore] public bool ExecuteDropArchiveUnit { get; set; }

        [XmlAttribute] public short ArchiveId { get; set; }

        public List<TableStructure> ArchiveUnitTables { get; set; }

        public bool RemoveDependency(IComponent component)
        {
            // Returns false without calling the shared helper when looking up the component in the
            // list yields null.
            if (this.DependentObjects[component] != null)
            {
                return (DependentObjectList.RemoveDependency(this.DependentObjects, component, this));
            }
            else return false;
        }

        /// <summary>
        /// The getter creates the list on first read, and again after it has been set to null, so
        /// callers never receive null.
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
    }
}

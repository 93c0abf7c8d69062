/*
 * Models a named inbox filter that holds an ordered list of workflow members and acts as a loader
 * component through Loader.IComponent. ID reads and writes FilterId. The dependency list records
 * which other components this filter references. RemoveDependency drops a record only when one of
 * the filter's workflows has the same InternalID as the component. ComponentID and Guid are XML
 * attributes without DataMember, so data-contract serialization leaves them out.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Nornenia.API.Inbox
{
    [Serializable]
    [DataContract]
    public class InboxFilter : Loader.IComponent
    {

        private string displayName;
        private Loader.DependentObjectList _dependentobjects = new Loader.DependentObjectList();

        #region Ctor

        /// <summary>
        /// Leaves Workflows null, so Add needs Workflows to be assigned first.
        /// </summary>
        public InboxFilter() { }

        public InboxFilter(int filterId, string displayName, string internalId, int guid)
        {
            FilterId = filterId;
            Workflows = new List<InboxFilterMember>();
            InternalID = internalId;
            DisplayName = displayName;
            Guid = guid;
        }
        #endregion

        #region Properties

        [DataMember, XmlAttribute]
        public int FilterId { get; set; }


        [DataMember, XmlAttribute]
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        [DataMember, XmlAttribute]
        public string InternalID { get; set; }


        [XmlAttribute]
        public string ComponentID { get; set; }

        [DataMember]
        public List<InboxFilterMember> Workflows { get; set; }

        [XmlAttribute, DataMember]
        public bool IsDefault { get; set; }

        [XmlAttribute]
        public int Guid { get; set; }

        /// <summary>
        /// The explicit Name sets the contract name to the enum's own name, so it does not depend
        /// on the enclosing class.
        /// </summary>
        [DataContract(Name = "AdvancedInboxFilters")]
        public enum AdvancedInboxFilters
        {
            [EnumMember]
            NotSet = 0,
            [EnumMember]
            LockedTasks = 1,
            [EnumMember]
            DeputyTasks = 2,
            [EnumMember]
            TasksWithTimeLimit = 3,
            [EnumMember]
            TasksAssignedOnlyToUser = 4
        }

        [DataContract(Name = "PredefinedFilters")]
        public enum PredefinedFilters
        {
            [EnumMember]
            NotSet = 0,
            [EnumMember]
            AllTasks = -1,
            [EnumMember]
            AdHoc = -2
        }

        [DataContract(Name = "GroupSortFieldSource")]
        public enum GroupSortFieldSource
        {
            [EnumMember]
            ProcessTable = 0,
            [EnumMember]
            UserTaskTable = 1,
            [EnumMember]
            ObjectTable = 2
        }

        #endregion

        public void Add(InboxFilterMember wf)
        {
            Workflows.Add(wf);
        }

        /// <summary>
        /// Joins the name and the id with an opening bracket; for example, DisplayName "Open" and
        /// InternalID "F1" give "Open[F1".
        /// </summary>
        public override string ToString()
        {
            return displayName + "[" + InternalID;
        }

        #region IComponent

        #region DependentObjects

        /// <summary>
        /// Looks up the record keyed by the component's type FullName, ComponentID and InternalID.
        /// It removes that record only if some workflow's InternalID equals the component's, and
        /// the loop returns at the first such workflow. Otherwise it returns false and leaves the
        /// list unchanged. No member of the filter is rewritten.
        /// </summary>
        public bool RemoveDependency(Loader.IComponent component)
        {
            Loader.DependentObject dp = DependentObjects[component];

            if (dp != null)
            {
                foreach (var wf in Workflows)
                {
                    if (wf.InternalID == component.InternalID)
                    {
                        DependentObjects.Remove(dp);
                        return true;
                    }
                }
            }
            return false;
        }

        public Loader.DependentObjectList DependentObjects
        {
            get { return _dependentobjects; }
            set { _dependentobjects = value; }
        }

        #endregion DependentObjects

        #endregion IComponent

        #region IComponent Members


        public int ID
        {
            get { return FilterId; }
            set { FilterId = value; }
        }

        #endregion
    }
}

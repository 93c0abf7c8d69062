/*
 * Links a form to a user and a group. UserFormAssignments keeps these in a ComponentDictionary,
 * and Contains forwards to its ContainsKey. Only formID, userID and groupID survive binary
 * serialization. The component identity fields and the dependency list are NonSerialized, so after
 * deserialization the strings are null, id is 0 and the list is rebuilt on first access.
 */
using Nornenia;
using Nornenia.API.Loader;
using Nornenia.Loader;
using System;
using wpcommon;
using System.Runtime.Serialization;

namespace SearchBoxCommon
{
    [Serializable]
    public class UserFormAssignments : ComponentDictionary<UserFormAssignment>
    {
        /// <summary>
        /// Serialization constructor; the base dictionary restores the entries from the stream.
        /// </summary>
        public UserFormAssignments(SerializationInfo info, StreamingContext context) : base(info, context)
        { 
        }
        /// <summary>
        /// Parameterless constructor for ordinary creation; the other one is used only when
        /// deserializing.
        /// </summary>
        public UserFormAssignments()
        {
        }

        /// <summary>
        /// Checks for the ID among the dictionary keys, so the answer depends on which key each
        /// entry was added under.
        /// </summary>
        public bool Contains(int userFormID)
        {
            return ContainsKey(userFormID);
        }
    }

    [Serializable]
    public class UserFormAssignment : IComponent
    {
        int formID;
        int userID;
        int groupID;
        #region IComponent Members
        /// <summary>
        /// Excluded from binary serialization, like the three fields below it.
        /// </summary>
        [NonSerialized]
        private string componentID;

        [NonSerialized]
        private string internalID;
        [NonSerialized]
        private int id;
        [NonSerialized]
        private DependentObjectList dependentObjects;

        public UserFormAssignment()
        {
        }

        public int FormID
        {
            set { formID = value; }
            get { return formID; }
        }

        public int UserID
        {
            set { userID = value; }
            get { return userID; }
        }

        public int GroupID
        {
            set { groupID = value; }
            get { return groupID; }
        }
        public string ComponentID
        {
            get { return componentID; }
            set { componentID = value; }
        }

        public string InternalID
        {
            get { return internalID; }
            set { internalID = value; }
        }

        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Creating the list on demand covers the null left by deserialization or by assigning
        /// null.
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

        /// <summary>
        /// Passes this assignment as the owner to the shared static removal helper.
        /// </summary>
        public bool RemoveDependency(IComponent component)
        {
            return DependentObjectList.RemoveDependency(DependentObjects, component, this);
        }

        #endregion IComponent Members
    }
}

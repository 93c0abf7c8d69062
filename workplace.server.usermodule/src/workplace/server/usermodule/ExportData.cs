using System;
using System.Collections;

namespace workplace.server.usermodule
{
    /// <summary>
    /// Filled Dictionary for Filling a DL
    /// </summary>
    [Serializable]
    public class ExpDLFields : System.Collections.Specialized.ListDictionary
    {
        #region Constructors
        /// <summary>
        /// The key/value map of distribution-list properties. ListDictionary searches linearly,
        /// which suits small sets.
        /// </summary>
        public ExpDLFields()
        {
        }
        #endregion
    }


    /// <summary>
    /// Single Distribution List information container
    /// </summary>
    [Serializable]
    public class ExpDLInfo
    {
        #region Attributes

        /// <summary>
        /// Backing fields are protected so subclasses can set them directly.
        /// </summary>
        protected int   _gid;
        protected string _name; 
        /// <summary>
        /// Not created by the constructor, so PropertyFields is null until assigned.
        /// </summary>
        protected ExpDLFields _propertyFields; 

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for DistributionlistInfo class.
        /// </summary>
        public ExpDLInfo()  // 初始化
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The ID of the distribution list.
        /// </summary>
        public int GID
        {
            get { return _gid; }
            set { _gid = value; }
        }

        /// <summary>
        /// The name (display name) of a distribution list.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// A dictionary filled with current distribution list property data. The dictionary key is an instance of PropertySchema. 
        /// The value is the value of the property (i.e. boxed value type of the property schema).
        /// </summary>
        public ExpDLFields PropertyFields
        {
            get { return _propertyFields; }
            set { _propertyFields = value; }
        }

        #endregion
    }


    /// <summary>
    /// Summary description for DistributionlistInfoCollection.
    /// </summary>
    [Serializable]
    public class ExpDLCollection:System.Collections.SortedList
    {
        /// <summary>
        /// A collection of distribution lists that SortedList keeps ordered by key.
        /// </summary>
        public ExpDLCollection()
        {
        }
        /// <summary>
        /// The index is a position in the sorted order, not a key. The cast throws if a stored
        /// value is not an ExpDLInfo.
        /// </summary>
        public new ExpDLInfo this[int index]
        {
            get
            {
                return (ExpDLInfo)base[index];
            }
            set
            {
                base[index] = value;
            }
        }

    }
}

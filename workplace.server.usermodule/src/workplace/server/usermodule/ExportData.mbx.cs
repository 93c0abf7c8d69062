using System;

namespace workplace.server.usermodule
{
    /// <summary>
    /// A dictionary of filled with current user property data. This dictionary is 
    ///     required for filling a mailbox or a whole UserInfo instance.
    /// </summary>
    [Serializable]
    public class ExpMBXFields:System.Collections.Specialized.ListDictionary
    {
        public ExpMBXFields()
        {
        }
    }

    /// <summary>
    /// Single UserInfo information container
    /// </summary>
    [Serializable]
    public class ExpMBXInfo
    {
        #region Attributes

        protected int       _mbxid; 

        protected string    _name; 
        protected ExpMBXFields _propertyFields; 

        protected int _serverID;

        #endregion

        #region Constructors

        /// <summary>
        /// The constructor creates an empty property dictionary.
        /// </summary>
        public ExpMBXInfo()
        {
            // Unlike ExpDLInfo, the field dictionary is always created here, so PropertyFields
            // starts empty rather than null.
            _propertyFields = new ExpMBXFields();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The ID of the user. 
        /// </summary>
        public int MBXID
        {
            get { return _mbxid; }
            set { _mbxid = value; }
        }

        /// <summary>
        /// The name (account name) of a user.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// A dictionary filled with current user property data. The dictionary key is an instance of PropertySchema. 
        /// The value is the value of the property (i.e. boxed value type of the property schema).
        /// </summary>
        public ExpMBXFields PropertyFields
        {
            get { return _propertyFields; }
            set { _propertyFields = value; }
        }

        /// <summary>
        /// Kept next to the mailbox id, and not checked against any server.
        /// </summary>
        public int ServerID
        {
            get { return _serverID; }
            set { _serverID = value; }
        }
        #endregion

    }

    /// <summary>
    /// Summary description for UserInfoCollection.
    /// </summary>
    [Serializable]
    public class ExpMBXCollection : System.Collections.ArrayList  // 創建數組
    {
        /// <summary>
        /// Elements are kept in insertion order.
        /// </summary>
        public ExpMBXCollection()
        {
        }

        /// <summary>
        /// Gets an element from the collection.
        /// </summary>
        public new ExpMBXInfo this[int index]
        {
            get
            {
                // Throws InvalidCastException if any other object was added through the untyped
                // Add.
                return (ExpMBXInfo)base[index];
            }
            set
            {
                base[index] = value;
            }
        }

    }

}

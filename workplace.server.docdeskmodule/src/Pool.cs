using System;
using System.Data.Common;

namespace workplace.server.docdeskmodule
{
    #region Pool
    /// <summary>
    /// Represents a pool of esd users or groups
    /// </summary>
            [Serializable]
    public class Pool
    {
        public enum MemberTypeEnum
        {
            /// <summary>
            /// The numeric values are what callers persist and compare, so renumbering breaks
            /// existing stored pools.
            /// </summary>
            UserPool = 0,
            GroupPool = 1
        }

        private int poolID;
        private string name;
        private string description;
        private MemberTypeEnum memberType;
        /// <summary>
        /// Identifies the access list instance of the pool; zero when the stored row has no access
        /// list.
        /// </summary>
        private int aclID;
        /// <summary>
        /// constructs an empty instance of a pool
        /// </summary>
        public Pool()
            : base()
        {
        }

        /// <summary>
        /// Gets or sets the ID of the pool
        /// </summary>
        public int PoolID
        {
            get
            {
                return this.poolID;
            }
            set
            {
                this.poolID = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the pool
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        /// <summary>
        /// Gets or sets the description of the pool
        /// </summary>
        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the pool (user pool or group pool)
        /// </summary>
        public MemberTypeEnum MemberType
        {
            get
            {
                return this.memberType;
            }
            set
            {
                this.memberType = value;
            }
        }

        /// <summary>
        /// Key used by GetPoolById, which looks a pool up by this value rather than by PoolID.
        /// </summary>
        public int AclID
        {
            get { return this.aclID; }
            set { this.aclID = value; }
        }
    }
    #endregion
}

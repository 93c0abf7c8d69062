/*
 * Serializable containers for exporting distribution-list members and their settings. ExpItem
 * holds an id, a name and a type; ExpMailbox and ExpDistributionList fix the type and store their
 * id in the shared _id field. ExpMemberCollection is positional, while ExpDLConfigCollection and
 * ExpDLFullConfigCollection use their int argument as a SortedList key. ExpDLEnable is filled from
 * a data row with GID and ENABLED columns, and ExpDLJOBREF pairs a GID with a job id.
 */
using System;

namespace workplace.server.usermodule
{
    /// <summary>
    /// Summary description for DLMemberCollection.
    /// </summary>
    [Serializable]
    public class ExpMemberCollection : System.Collections.ArrayList
    {
        public ExpMemberCollection()
        {
        }

        /// <summary>
        /// Gets an element from the collection.
        /// </summary>
        public new ExpItem this[int index]
        {
            get
            {
                return (ExpItem)base[index];
            }
            set
            {
                base[index] = value;
            }
        }

    }

    /// <summary>
    /// For export member who id don't in the set list.
    /// </summary>
    [Serializable]
    public class ExpItem
    {
        /// <summary>
        /// ID has no setter, so only a subclass constructor gives an item its id; a plain ExpItem
        /// keeps 0.
        /// </summary>
        protected int _id;

        protected string _name;

        protected ExpItemType _type;

        public ExpItem()
        {
        }

        public ExpItemType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int ID
        {
            get { return _id; }
        }
    }

    [Serializable]
    public class ExpMailbox : ExpItem
    {
        /// <summary>
        /// Sets the type to Mailbox and stores the id in the shared _id, so MBXID and ID return the
        /// same value.
        /// </summary>
        public ExpMailbox(int MBXID)
        {
            _type = ExpItemType.Mailbox;
            _id = MBXID;
        }

        public int MBXID
        {
            get { return _id; }

        }
    }

    [Serializable]
    public class ExpDistributionList : ExpItem
    {
        /// <summary>
        /// Sets the type to DistributionList and stores the id in _id, so GID and ID return the
        /// same value.
        /// </summary>
        public ExpDistributionList(int GID)
        {
            _type = ExpItemType.DistributionList;
            _id = GID;
        }

        public int GID
        {
            get { return _id; }
        }
    }

    [Serializable]
    public class ExpDLConfigCollection : System.Collections.SortedList
    {
        public ExpDLConfigCollection()
        {
        }
        /// <summary>
        /// The int goes to SortedList as a key, not a position: get returns null when no entry has
        /// that key, and set adds or replaces the entry under that key.
        /// </summary>
        public new ExpDLEnable this[int index]
        {
            get
            {
                return (ExpDLEnable)base[index];
            }
            set
            {
                base[index] = value;
            }
        }
    }

    [Serializable]
    public class ExpDLEnable
    {
        protected int _gid;
        protected short _enabled;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger("HandlerSymPhysDLCfg");

        /// <summary>
        /// The direct casts need GID to hold an int and ENABLED to hold a short. A missing column,
        /// DBNull or another type is only logged, and any field not yet read keeps 0, which Enabled
        /// reports as false.
        /// </summary>
        public ExpDLEnable(System.Data.DataRow dbRow)
        {
            try
            {
                _gid = (int)dbRow["GID"];
                _enabled = (short)dbRow["ENABLED"];
            }
            catch (Exception e)
            {
                log.Warn("Read Row failed : " + e.Message);
            }
        }
        public int GID
        {
            get { return _gid; }
            set { _gid = value; }
        }

        /// <summary>
        /// Any non-zero stored value counts as enabled, so 2 reads back as true; the setter writes
        /// only 1 or 0.
        /// </summary>
        public bool Enabled
        {
            get
            {
                if (_enabled == 0)
                    return false;
                else
                    return true;
            }
            set
            {
                if(value==true)
                    _enabled = 1;
                else
                    _enabled = 0;
            }
        }
    }

    [Serializable]
    public class ExpDLJOBREF
    {
        protected int _gid;
        protected int _jobid;

        public int GID
        {
            get { return _gid; }
            set { _gid = value; }
        }
        public int JOBID
        {
            get { return _jobid; }
            set { _jobid = value; }
        }
    }

    [Serializable]
    public class ExpDLFullConfigCollection : System.Collections.SortedList
    {
        public ExpDLFullConfigCollection()
        {
        }
        /// <summary>
        /// As in ExpDLConfigCollection, the int is a SortedList key, and a missing key reads as
        /// null.
        /// </summary>
        public new ExpDLConfig this[int index]
        {
            get
            {
                return (ExpDLConfig)base[index];
            }
            set
            {
                base[index] = value;
            }
        }
    }
}

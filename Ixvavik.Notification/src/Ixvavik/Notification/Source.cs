/*
 * Suppresses compiler warnings 0618 and 0612 (use of obsolete members) and 0108 (a member hiding
 * an inherited one) for the rest of the file. Source is a plain mutable holder for one source
 * record: an integer id, a name, a description, an integer priority and an IntervalDB value, each
 * behind a get/set property with no checks.
 */
#pragma warning disable 0618, 0612, 0108

namespace Ixvavik.Notification
{
    public class Source
    {
        private int _Id;
        private string _Name;
        private string _Description;
        private int _Priority;
        private IntervalDB _Interval;

        /// <summary>
        /// .ctor to use when read existing database record
        /// </summary>
        public Source() { }

        /// <summary>
        /// Sets only the four scalar values, so Interval keeps its default until assigned through
        /// its property.
        /// </summary>
        public Source(int id, string name, string description, int priority)
        {
            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.Priority = priority;
        }

        #region Properties
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                _Id = value;
            }
        }

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }

        public int Priority
        {
            get
            {
                return _Priority;
            }
            set
            {
                _Priority = value;
            }
        }
        /// <summary>
        /// Neither constructor supplies a value, so callers must expect the type's default here
        /// unless it was set explicitly.
        /// </summary>
        public IntervalDB Interval
        {
            get
            {
                return _Interval;
            }
            set
            {
                _Interval = value;
            }
        }
        #endregion
    }
}

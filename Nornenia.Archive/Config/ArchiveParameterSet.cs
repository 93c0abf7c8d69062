using System;
using System.Collections.Generic;
using System.Globalization;

namespace Nornenia.Archive
{
    /// <summary>
    /// The numbered parameters of an archive object (process, repository or tenant). The subclasses name the
    /// parameter ids as properties (<c>p.parameters.Set(p.parameters.NumOfKeywords, 5)</c>); <see cref="Save"/>
    /// writes them to ARC_PARAMETER.
    /// </summary>
    public abstract partial class ArchiveParameterSet
    {
        private readonly string _objType;
        private readonly Func<int> _objId;
        private Dictionary<int, string> _values;

        protected ArchiveParameterSet(string objType, Func<int> objId)
        {
            _objType = objType;
            _objId = objId;
        }

        private Dictionary<int, string> Values
        {
            get
            {
                if (_values == null)
                {
                    int id = _objId();
                    _values = id > 0 ? ArchiveConfigDb.LoadParameters(_objType, id) : new Dictionary<int, string>();
                }
                return _values;
            }
        }

        /// <summary>Sets a parameter (saved by <see cref="Save"/>); bool is stored as 1/0, null removes it.</summary>
        public void Set(int parameterId, object value)
        {
            if (value == null)
            {
                Values.Remove(parameterId);
                return;
            }
            if (value is bool b)
                value = b ? 1 : 0;
            Values[parameterId] = value is DateTime dt
                ? dt.ToString("o", CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The parameter's text, or null when not set.</summary>
        public string Get(int parameterId)
        {
            return Values.TryGetValue(parameterId, out string v) ? v : null;
        }

        public int GetInt(int parameterId, int defaultValue = 0)
        {
            string v = Get(parameterId);
            return int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        }

        public bool IsSet(int parameterId)
        {
            return Values.ContainsKey(parameterId);
        }

        public void Save()
        {
            int id = _objId();
            if (id <= 0)
                throw new InvalidOperationException("The " + _objType + " object has no id yet; save it first.");
            ArchiveConfigDb.SaveParameters(_objType, id, Values);
        }

        /// <summary>Forgets the loaded values so that the next access reads them again.</summary>
        public void Reload()
        {
            _values = null;
        }
    }
}

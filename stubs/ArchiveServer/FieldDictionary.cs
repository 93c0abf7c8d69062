// Stand-in for the archive server (stubs/ArchiveServer): the index fields of a document or content.
using System;
using System.Collections.Generic;
using Nornenia.Archive;

namespace Nornenia.ArchiveServer.Stub
{
    /// <summary>
    /// Index fields by name (case-insensitive). The stand-in's units have no field definitions, so reading
    /// an unknown field through the indexer adds it empty (untyped), ready to be set; ContainsKey and
    /// TryGetValue report only the fields that are there.
    /// </summary>
    public partial class FieldDictionary : Dictionary<string, IDescValue>, IDictionary<string, IDescValue>
    {
        public FieldDictionary()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public new IDescValue this[string name]
        {
            get
            {
                IDescValue value;
                if (!TryGetValue(name, out value))
                {
                    value = new DescValue(name, null);
                    base[name] = value;
                }
                return value;
            }
            set { base[name] = value; }
        }

        IDescValue IDictionary<string, IDescValue>.this[string name]
        {
            get { return this[name]; }
            set { this[name] = value; }
        }

        public void CopyFrom(IDictionary<string, IDescValue> other)
        {
            if (other == null)
            {
                return;
            }
            foreach (KeyValuePair<string, IDescValue> pair in other)
            {
                IDescValue v = pair.Value;
                base[pair.Key] = new DescValue(pair.Key, v == null ? null : v.Value, v == null ? typeof(object) : v.Type);
            }
        }
    }
}

/*
 * Holds one named column value for data-contract serialization, with a Changed flag that every
 * value-setting constructor starts as false; KnownType lets a DBNull travel as Value.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Runtime.Serialization;
using Nornenia.Archive;

namespace Nornenia.API.Result
{
    [Serializable]
    [DebuggerDisplay("Name={Name} Value={Value}")]
    [DataContract]
    [KnownType(typeof(DBNull))]
    public class ColumnValue : IColumnValue
    {
        public ColumnValue()
        {
        }

        public ColumnValue(String name, object value)
        {
            Name = name;
            Value = value;
            Changed = false;
        }

        public ColumnValue(String name, IDocumentDescription pamdoc)
        {
            Name = name;
            // Reads the named column from the description, passing string.Empty as the second
            // argument of GetValue.
            Value = pamdoc.GetValue<object>(name, string.Empty);
            Changed = false;
        }

        [DataMember]
        public bool Changed { get; set; }

        /// <summary>
        /// Not a data member: it is worked out from Value on each read, and assignments are
        /// ignored.
        /// </summary>
        public bool HasValue
        {
            get { return Value != null; }
            set { }
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public object Value { get; set; }
    }
}

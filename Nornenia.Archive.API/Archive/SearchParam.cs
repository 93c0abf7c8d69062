/*
 * Holds one search condition as a data contract with four serialized members; the parameterless
 * constructor lets the serializer build it, and the other sets all four at once.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.Archive
{
    /// <summary>
    /// One condition of an archive search: field name, comparison, value and an optional negation.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class SearchParam
    {
        public SearchParam()
        {
        }

        public SearchParam(string name, bool not, SearchOperator searchOp, object value)
        {
            Name = name;
            Not = not;
            SearchOp = searchOp;
            Value = value;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool Not { get; set; }

        [DataMember]
        public SearchOperator SearchOp { get; set; }

        [DataMember]
        public object Value { get; set; }

        public override string ToString()
        {
            // With Not=true, Name "Name", SearchOp Like and Value "abc*" this gives "NOT Name Like
            // abc*".
            return string.Format("{0}{1} {2} {3}", Not ? "NOT " : "", Name, SearchOp, Value);
        }
    }
}

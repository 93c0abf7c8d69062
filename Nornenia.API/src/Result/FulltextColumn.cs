/*
 * Serializable descriptor for one full-text column: its name, whether its values are tokenized,
 * and whether it is left out of global search. The parameterless constructor leaves Name null and
 * both flags false.
 */
namespace Nornenia.API.Result
{
    using System.Diagnostics;
    using System.Runtime.Serialization;


    [DebuggerDisplay("Name={Name}")]
    [DataContract]
    public class FulltextColumn: IFulltextColumn
    {
        public FulltextColumn()
        {}

        public FulltextColumn(string name, bool tokenize, bool excludeGlobalSearch)
        {
            Name = name;
            Tokenize = tokenize;
            ExcludeGlobalSearch = excludeGlobalSearch;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool Tokenize { get; set; }

        [DataMember]
        public bool ExcludeGlobalSearch { get; set; }
    }
}

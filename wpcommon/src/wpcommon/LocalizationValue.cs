/*
 * Data contracts for localization: LocalizationValue pairs an integer id with its text, and
 * LocalizationCopy maps an old id to a new one. Both expose their properties as data members.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace wpcommon
{
    [DataContract]
    [DebuggerDisplay("Id:{Id} Value:{Value}")]
    public class LocalizationValue
    {
        public LocalizationValue(int id, string value) {
            Id = id;
            Value = value;
        }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Value { get; set; }


    }

    [DataContract]
    public class LocalizationCopy
    {
        public LocalizationCopy(int idOld, int idNew)
        {
            IdOld = idOld;
            IdNew = idNew;
        }

        /// <summary>
        /// For example, IdOld 5 and IdNew 9 give "5 -&gt; 9".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} -> {1}",IdOld,IdNew);
        }

        [DataMember]
        public int IdOld { get; set; }

        [DataMember]
        public int IdNew { get; set; }

    }

}

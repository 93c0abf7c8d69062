/*
 * Carries a data-contract payload of three lists: named field values, search conditions and
 * referenced level ids. Each list is exposed through a plain get/set property over a private
 * backing field.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Nornenia.API;

namespace Nornenia.FTSearch.API
{
    [DataContract()]
    public class FTData
    {
        /// <summary>
        /// These lists start as null because nothing here allocates them, so callers must assign a
        /// list before adding to it.
        /// </summary>
        List<NameValue> _Fields;
        List<SearchParam> _Conditions;
        List<int> _ReferencedLevelIds;

        [DataMember]
        public List<NameValue> Fields
        {
            get { return _Fields; }
            set { _Fields = value; }
        }

        [DataMember]
        public List<SearchParam> Conditions
        {
            get { return _Conditions; }
            set { _Conditions = value; }
        }

        [DataMember]
        public List<int> ReferencedLevelIds
        {
            get { return _ReferencedLevelIds; }
            set { _ReferencedLevelIds = value; }
        }

    }
}

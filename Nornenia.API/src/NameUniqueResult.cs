/*
 * A serializable pair of strings, a recommended name and a found item URI, each exposed through a
 * plain get/set property with no checks; the parameterless constructor leaves both null.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.API
{
    /// <summary>
    /// Moved to inPoint.Common.NameUnique
    /// </summary>
    [DataContract]
    [Obsolete("Moved to inPoint.Common.NameUnique")]
    public class NameUniqueResult
    {
        private string _recommendedName;
        private string _foundItemUri;

        public NameUniqueResult()
        {
        }

        [DataMember]
        public string RecommendedName
        {
            get { return _recommendedName; }
            set { _recommendedName = value; }
        }

        [DataMember]
        public string FoundItemUri
        {
            get { return _foundItemUri; }
            set { _foundItemUri = value; }
        }
    }
}

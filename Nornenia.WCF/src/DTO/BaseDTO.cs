/*
 * Serializable base contract carrying a string-keyed bag of extra values; the dictionary stays
 * null until a caller assigns one.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Nornenia.WCF.DTO
{
    [DataContract]
    public class BaseDTO
    {
        private Dictionary<string, object> _serverProps;

        public BaseDTO()
        {

        }

        [DataMember]
        public Dictionary<string, object> ExtendedProperties
        {
            get { return _serverProps; }
            set { _serverProps = value; }
        }
    }

}

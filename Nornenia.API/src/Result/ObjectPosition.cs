/*
 * Pairs an item URI string with an integer position, both public fields serialized as data
 * members; the parameterless constructor leaves Uri null and Position 0.
 */
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Nornenia.API.Result
{
    [DebuggerDisplay("Uri={Uri} Position={Position}")]
    [DataContract]
    public class ObjectPosition
    {
        [DataMember]
        public int Position;

        [DataMember]
        public string Uri;

        public ObjectPosition()
        {
        }

        public ObjectPosition(string uri, int position)
        {
            Uri = uri;
            Position = position;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Search.Geo
{
    /// <summary>An area given by the points of its outline, as a search value.</summary>
    [Serializable]
    [DataContract]
    public partial class GeoShape
    {
        [DataMember] public List<GeoPointValue> Points { get; set; } = new List<GeoPointValue>();

        public override string ToString()
        {
            return "POLYGON (" + string.Join(", ", Points) + ")";
        }
    }
}

using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Search.Geo
{
    /// <summary>A circle around a point (WGS84 degrees) with a radius in metres, as a search value.</summary>
    [Serializable]
    [DataContract]
    public partial class GeoCircle
    {
        [DataMember] public double Latitude { get; set; }
        [DataMember] public double Longitude { get; set; }
        [DataMember] public double Radius { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "CIRCLE ({0} {1} {2}m)", Longitude, Latitude, Radius);
        }
    }
}

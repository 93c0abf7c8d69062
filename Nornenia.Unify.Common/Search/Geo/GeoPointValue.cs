/*
 * Holds a latitude/longitude pair as a serializable search value. GeoShape joins these points for
 * its outline text, so ToString decides how each vertex reads there.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Search.Geo
{
    /// <summary>A point (WGS84 degrees), as a search value.</summary>
    [Serializable]
    [DataContract]
    public partial class GeoPointValue
    {
        public GeoPointValue() { }

        public GeoPointValue(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        [DataMember] public double Latitude { get; set; }
        [DataMember] public double Longitude { get; set; }

        public override string ToString()
        {
            // Invariant culture keeps the comma unambiguous: (52.5, 13.4) gives "52.5,13.4" even
            // where the current culture writes "52,5".
            return Latitude.ToString(CultureInfo.InvariantCulture) + "," + Longitude.ToString(CultureInfo.InvariantCulture);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using log4net;
using Nest;
using Nornenia.Unify.Common.Search;
using Nornenia.Unify.Common.Search.Geo;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Helpers of the fulltext searcher and indexer, under the name the code calls them
    /// by (Nornenia.Unify.Common.Extensions). The query helpers work on NEST types, which is why
    /// this class is part of the fulltext assembly and not of Nornenia.Unify.Common.
    /// </summary>
    public static partial class Extensions
    {
        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>Writes a debug line (built only when debug logging is on), prefixed with the method name.</summary>
        public static void DebugCmn(this ILog log, Func<string> message, string method)
        {
            if (log != null && log.IsDebugEnabled)
            {
                log.Debug(method + ": " + message());
            }
        }

        public static string ToStringJoin<T>(this IEnumerable<T> items, string separator)
        {
            return items == null ? string.Empty : string.Join(separator, items);
        }

        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key)
        {
            TValue value;
            return dict != null && key != null && dict.TryGetValue(key, out value) ? value : default(TValue);
        }

        public static TValue GetOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dict, TKey key)
        {
            TValue value;
            return dict != null && key != null && dict.TryGetValue(key, out value) ? value : default(TValue);
        }

        public static TValue GetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key)
        {
            return GetOrDefault((IDictionary<TKey, TValue>)dict, key);
        }

        public static TValue GetOrAddValue<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, Func<TKey, TValue> create)
        {
            TValue value;
            if (!dict.TryGetValue(key, out value))
            {
                value = create(key);
                dict[key] = value;
            }
            return value;
        }

        public static void Foreach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
                action(item);
        }

        /// <summary>"latitude,longitude" with invariant numbers.</summary>
        public static string ToInvariantString(this GeoLocation location)
        {
            return location.Latitude.ToString(CultureInfo.InvariantCulture) + "," + location.Longitude.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The polygon's rings as "lat,lon;lat,lon;..." (rings separated by "|").</summary>
        public static string ToInvariantString(this PolygonGeoShape shape)
        {
            return string.Join("|", shape.Coordinates.Select(ring => string.Join(";", ring.Select(c =>
                c.Latitude.ToString(CultureInfo.InvariantCulture) + "," + c.Longitude.ToString(CultureInfo.InvariantCulture)))));
        }

        /// <summary>The data type of a search parameter, geo types included.</summary>
        public static TypeEnum GetTypeEnumAll(SearchParam sp)
        {
            switch (sp.ValType)
            {
                case Search.ValueType.Geo:
                case Search.ValueType.GeoArea:
                case Search.ValueType.GeoIntersection:
                    return TypeEnum.GeoArea;
                case Search.ValueType.GeoPoint:
                    return TypeEnum.GeoPoint;
                case Search.ValueType.Decimal:
                case Search.ValueType.Integer:
                    return TypeEnum.Decimal;
            }
            return sp.GetTypeEnum();
        }

        /// <summary>Whether the parameter adds to the score (must or should, not must-not).</summary>
        public static bool IsMustOrShould(SearchParam sp)
        {
            return sp.Occurance == SearchOccurance.Must || sp.Occurance == SearchOccurance.Should;
        }

        /// <summary>A copy of a field query on another field with another boost.</summary>
        public static T Clone<T>(T query, string field, double? boost) where T : QueryBase, IFieldNameQuery
        {
            var copy = (T)memberwiseClone.Invoke(query, null);
            copy.Field = field;
            copy.Boost = boost;
            return copy;
        }

        /// <summary>A copy of a geo query (shape, distance or polygon) on another field with another boost.</summary>
        public static QueryBase CloneGeo(QueryBase query, string field, double? boost)
        {
            var copy = (QueryBase)memberwiseClone.Invoke(query, null);
            var fieldQuery = copy as IFieldNameQuery;
            if (fieldQuery != null)
                fieldQuery.Field = field;
            copy.Boost = boost;
            return copy;
        }

        public static GeoLocation ConvertToGeoLocation(GeoPointValue point)
        {
            return new GeoLocation(point.Latitude, point.Longitude);
        }

        public static GeoLocation ConvertToGeoLocation(GeoCircle circle)
        {
            return new GeoLocation(circle.Latitude, circle.Longitude);
        }

        public static IEnumerable<GeoLocation> ConvertToGeoLocations(GeoShape shape)
        {
            return shape.Points.Select(p => new GeoLocation(p.Latitude, p.Longitude)).ToList();
        }

        public static IGeoShape ConvertToGeoShape(GeoPointValue point)
        {
            return new PointGeoShape(new GeoCoordinate(point.Latitude, point.Longitude));
        }

        /// <summary>A closed polygon (the first point repeated at the end when needed).</summary>
        public static IGeoShape ConvertToGeoShape(GeoShape shape)
        {
            var ring = shape.Points.Select(p => new GeoCoordinate(p.Latitude, p.Longitude)).ToList();
            if (ring.Count > 0 && (ring[0].Latitude != ring[ring.Count - 1].Latitude || ring[0].Longitude != ring[ring.Count - 1].Longitude))
                ring.Add(new GeoCoordinate(ring[0].Latitude, ring[0].Longitude));
            return new PolygonGeoShape(new[] { ring });
        }
    }
}

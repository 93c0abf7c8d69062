/*
 * Compares two values by content, so that JSON tokens, plain .NET values and collections with the
 * same data count as equal. IsEqual first uses Unwrap to turn JSON tokens into plain values or
 * dictionaries, then checks, in order, plain equality, numeric value, strings, dictionaries and
 * sequences. IsEqual and DictionariesEqual call each other recursively, so nested objects and
 * arrays are compared at every level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace inPoint.Utils
{
    /// <summary>Comparison of values by content (used to check JSON patch "test" operations and unchanged values).</summary>
    public static partial class EqualityExtensions
    {
        /// <summary>
        /// True when both values hold the same content: both null; equal by Equals; numbers of any
        /// type with the same value (42 and 42.0m); JSON values by their content; dictionaries with
        /// the same keys and equal values; sequences with equal items in the same order. A string is
        /// compared as a whole, not as a sequence of characters.
        /// </summary>
        public static bool IsEqual(this object value, object other)
        {
            // Unwrapping first lets a JValue match its plain value: JValue 5 against int 5
            // compares 5 with 5. A JArray stays a token sequence, and its items are unwrapped when
            // IsEqual recurses on them.
            value = Unwrap(value);
            other = Unwrap(other);
            if (value == null || other == null)
            {
                // Unwrap has already turned JSON null and undefined into null, so a JSON null
                // equals a C# null and nothing else.
                return value == null && other == null;
            }
            if (ReferenceEquals(value, other) || value.Equals(other))
            {
                return true;
            }
            if (IsNumber(value) && IsNumber(other))
            {
                try
                {
                    // Decimal holds every integer type exactly, so 42 (int), 42L and 42.0m all
                    // become 42m and compare equal.
                    return Convert.ToDecimal(value, CultureInfo.InvariantCulture) == Convert.ToDecimal(other, CultureInfo.InvariantCulture);
                }
                catch (OverflowException)
                {
                    // A double beyond decimal's range, such as 1e30, makes ToDecimal throw. Both
                    // values are then compared as doubles instead.
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture).Equals(Convert.ToDouble(other, CultureInfo.InvariantCulture));
                }
            }
            if (value is string || other is string)
            {
                // Equals has already failed at this point. Returning here keeps a string from
                // being matched, character by character, against a char list.
                return false;
            }
            IDictionary leftMap = value as IDictionary;
            IDictionary rightMap = other as IDictionary;
            if (leftMap != null || rightMap != null)
            {
                // A dictionary only matches another dictionary, so a dictionary against a list
                // gives false.
                return leftMap != null && rightMap != null && DictionariesEqual(leftMap, rightMap);
            }
            IEnumerable left = value as IEnumerable;
            IEnumerable right = other as IEnumerable;
            if (left != null && right != null)
            {
                List<object> leftItems = left.Cast<object>().ToList();
                List<object> rightItems = right.Cast<object>().ToList();
                // Both sides are materialized so their counts can be checked before Zip, which
                // would otherwise stop at the shorter one. Items are paired by position, so [1,2]
                // and [2,1] are unequal.
                return leftItems.Count == rightItems.Count && leftItems.Zip(rightItems, IsEqual).All(equal => equal);
            }
            return false;
        }

        private static bool DictionariesEqual(IDictionary left, IDictionary right)
        {
            // Equal counts plus every left key found in right means both hold the same key set.
            // Key lookup uses right's own key comparer.
            if (left.Count != right.Count)
            {
                return false;
            }
            foreach (DictionaryEntry entry in left)
            {
                if (!right.Contains(entry.Key) || !IsEqual(entry.Value, right[entry.Key]))
                {
                    return false;
                }
            }
            return true;
        }

        private static object Unwrap(object value)
        {
            JValue json = value as JValue;
            if (json != null)
            {
                return json.Value;
            }
            JToken token = value as JToken;
            if (token != null && (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined))
            {
                return null;
            }
            if (token is JObject)
            {
                // Turning a JObject into a dictionary lets it match an IDictionary with the same
                // keys. The property values stay tokens and are unwrapped on recursion.
                return ((JObject)token).Properties().ToDictionary(p => p.Name, p => (object)p.Value);
            }
            return value;
        }

        private static bool IsNumber(object value)
        {
            // Char and Boolean are not numbers here, so 'A' and 65 compare unequal.
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }
    }
}

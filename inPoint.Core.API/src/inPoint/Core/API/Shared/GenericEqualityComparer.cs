/*
 * Builds an IEqualityComparer from two delegates and handles nulls and identical references
 * itself, so the equality delegate only sees two distinct non-null values and the hash delegate
 * one non-null value.
 */
using System;
using System.Collections.Generic;

namespace inPoint.Core.API.Shared
{
    /// <summary>An equality comparer made of two delegates (equality and hash code).</summary>
    public partial class GenericEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;
        private readonly Func<T, int> _getHashCode;

        public GenericEqualityComparer(Func<T, T, bool> equals, Func<T, int> getHashCode)
        {
            _equals = equals ?? throw new ArgumentNullException(nameof(equals));
            _getHashCode = getHashCode ?? throw new ArgumentNullException(nameof(getHashCode));
        }

        public bool Equals(T x, T y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return _equals(x, y);
        }

        /// <summary>
        /// Null hashes to 0, consistent with Equals treating two nulls as equal.
        /// </summary>
        public int GetHashCode(T obj) => obj == null ? 0 : _getHashCode(obj);
    }
}

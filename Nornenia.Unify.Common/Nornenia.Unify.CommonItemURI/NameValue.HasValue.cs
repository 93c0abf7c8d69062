using System;

namespace Nornenia.Unify.CommonItemURI
{
    // Read by UnifyWcf's document position look-up.
    public partial class NameValue
    {
        /// <summary>True when a value is set (not null, not DBNull).</summary>
        public bool HasValue => Value != null && !(Value is DBNull);

        /// <summary>True when the value is an empty or blank text.</summary>
        public bool IsEmpty => Value is string && string.IsNullOrWhiteSpace((string)Value);
    }
}

using System;

namespace Nornenia.Archive
{
    /// <summary>
    /// One index (description) field value of a document or content, with the field's .NET type.
    /// </summary>
    public partial interface IDescValue
    {
        string Name { get; }

        object Value { get; set; }

        /// <summary>Same as Value.</summary>
        object Data { get; }

        /// <summary>The .NET type of the field (string, int, DateTime ...).</summary>
        Type Type { get; }

        /// <summary>False when the value is null, DBNull or an empty string.</summary>
        bool HasValue { get; }

        /// <summary>
        /// Sets the value converted to the field's type. With <paramref name="force"/> the value is set even
        /// when the field is read-only for normal changes (system fields copied from another version).
        /// </summary>
        void SetValue(object value, bool force);
    }
}

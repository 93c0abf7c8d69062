/*
 * A named field value of a given Type, with change and presence flags, settable read-only, visible
 * and required flags, and typed views of the value, of which the non-string ones are nullable.
 */
using System;

namespace Nornenia.API
{
    public interface IFieldValue
    {
        object Value { get; set; }
        Type Type { get; }
        bool Changed { get; }
        bool HasValue { get; }
        string Name { get; }
        bool ReadOnly { get; set; }
        bool Visible { get; set; }
        bool Required { get; set; }
        string AsString { get; }
        int? AsInteger { get; }
        double? AsDouble { get; }
        bool? AsBool { get; }
        DateTime? AsDateTime { get; }

    }
}

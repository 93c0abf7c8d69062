/*
 * Contract for data-entry controls: state flags, caption texts, a default and an untyped Value,
 * plus change notification; BaseField provides the shared implementation.
 */
using System.ComponentModel;

namespace Nornenia.Forms.Controls
{
    public interface IFormField : IFormControl, INotifyPropertyChanged
    {
        bool IsRequired { get; set; }
        bool IsValidated { get; set; }
        bool IsReadOnly { get; set; }
        bool IsEnabled { get; set; }
        string Caption { get; set; }
        string Description { get; set; }

        object DefaultValue { get; set; }
        object Value { get; set; }

        /// <summary>Validate if field has a value.</summary>
        bool HasValue();
    }
}

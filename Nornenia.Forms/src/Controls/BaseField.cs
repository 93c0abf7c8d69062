/*
 * Implements IFormField for every data field: flags and captions are plain properties, and the
 * Value setter raises PropertyChanged through BaseControl.
 */
using Nornenia.Forms.Search;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
namespace Nornenia.Forms.Controls
{
    [Serializable]
    [DataContract]
    public abstract class BaseField<T> : BaseControl, IFormField
    {
        /// <summary>
        /// Stored as object whatever T is; the search fields override Value and keep their values
        /// in a MultipleValues holder instead.
        /// </summary>
        private object _value;

        /// <summary>
        /// A new field is enabled, editable and optional, with empty rather than null caption and
        /// description.
        /// </summary>
        public BaseField()
        {
            IsEnabled = true;
            IsReadOnly = false;
            IsRequired = false;
            Caption = string.Empty;
            Description = string.Empty;
        }

        [DataMember]
        public object DefaultValue
        {
            get; set;
        }

        [DataMember]
        public virtual object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value;
                RaisePropertyChanged("Value");
            }
        }

        [DataMember]
        public bool IsRequired { get; set; }
        [DataMember]
        public bool IsValidated { get; set; }
        [DataMember]
        public bool IsReadOnly { get; set; }
        [DataMember]
        public bool IsEnabled { get; set; }
        [DataMember]
        public string Caption { get; set; }
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// A value counts only if its ToString is non-empty: null and "" give false, while 0 gives
        /// true because it prints "0".
        /// </summary>
        public virtual bool HasValue()
        {
            if (this._value == null)
                return false;

            return !string.IsNullOrEmpty(this._value.ToString());
        }
    }
}

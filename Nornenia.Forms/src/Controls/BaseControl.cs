/*
 * Holds the state every form control shares: ids, a visibility flag, and links to the owning form
 * and the renderer that built it. Derived setters report changes through RaisePropertyChanged,
 * which stays silent while EnableEvents is false or nobody has subscribed.
 */
using Nornenia.Forms.Search;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Runtime.Serialization;

namespace Nornenia.Forms.Controls
{
    [Serializable]
    [DataContract]
    public abstract class BaseControl : IFormControl
    {
        protected bool _isVisible;
        protected BaseFormData _form;
        /// <summary>
        /// Not serialized, so a deserialized control has no renderer until one is assigned again.
        /// </summary>
        [NonSerialized]
        protected IFormRenderer _formRenderer;
        /// <summary>
        /// Public switch: setting it to false suppresses every change event this control would
        /// raise through RaisePropertyChanged.
        /// </summary>
        public bool EnableEvents = true;
        [field: NonSerialized]
        protected PropertyChangedEventHandler _propertyChanged;
        
        public BaseControl()
        {
            IsVisible = true;
        }

        /// <summary>
        /// The data-contract serializer runs no constructors or field initializers, so EnableEvents
        /// would come back false; this callback sets it to true before members are read.
        /// </summary>
        [OnDeserializing]
        private void RestoreEnableEvents(StreamingContext context)
        {
            EnableEvents = true;
        }

        [DataMember]
        public int GUID { get; set; }
        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public string InternalID { get; set; }
        [DataMember]
        public int RepositoryFieldID { get; set; }
        [DataMember]
        public string ColumnName { get; set; }
        [DataMember]
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                RaisePropertyChanged("IsVisible");
            }
        }
        [DataMember]
        public BaseFormData Form
        {
            get { return _form; }
            set { _form = value; }
        }

        public IFormRenderer FormRenderer 
        {
            get { return _formRenderer; }
            set { _formRenderer = value; }
        }

        /// <summary>
        /// Explicit accessors over _propertyChanged let the backing field carry NonSerialized, so
        /// subscribers are not serialized along with the control.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _propertyChanged += value;
            }
            remove
            {
                _propertyChanged -= value;
            }
        }

        internal void RaisePropertyChanged(string propName)
        {
            if (!EnableEvents)
                return;

            if (_propertyChanged != null)
                _propertyChanged(this, new PropertyChangedEventArgs(propName));
        }


    }
}

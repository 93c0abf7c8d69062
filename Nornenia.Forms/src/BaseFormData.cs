using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Nornenia.Forms.Controls;

namespace Nornenia.Forms
{
    /// <summary>
    /// A form: its controls, looked up by type or repository field.
    /// </summary>
    [Serializable]
    [DataContract]
    public class BaseFormData : INotifyPropertyChanged
    {
        private List<IFormControl> _formControls = new List<IFormControl>();

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public BaseFormData()
        {
        }

        /// <summary>
        /// Takes over the controls of another form; they then belong to this one.
        /// </summary>
        public BaseFormData(BaseFormData form)
            : this()
        {
            if (form == null)
                return;
            foreach (var control in form.FormControls)
            {
                control.Form = this;
                _formControls.Add(control);
            }
        }

        [DataMember]
        public List<IFormControl> FormControls
        {
            get { return _formControls; }
            set { _formControls = value ?? new List<IFormControl>(); }
        }

        public IEnumerable<T> GetControlsByType<T>()
        {
            return FormControls.OfType<T>();
        }

        /// <summary>
        /// The first field bound to the repository field, or null.
        /// </summary>
        public IFormField GetFieldByRepositoryID(int repositoryFieldId)
        {
            return FormControls.OfType<IFormField>().FirstOrDefault(f => f.RepositoryFieldID == repositoryFieldId);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

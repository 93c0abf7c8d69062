/*
 * Exports a text field as "Text" with case, length and upper-casing options and a format mask, all
 * data-contract members.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.Serialization;

namespace Nornenia.Forms.Controls
{
    [Serializable]
    [DataContract]
    [ExportMetadata("Name", "Text")]
    [Export(typeof(IFormControl))]
    public class TextField : BaseField<string>
    {
        public TextField()
        {
        }

        [DataMember]
        public bool IsCaseSensitive { get; set; }
        /// <summary>
        /// Nullable, so a form can leave either length bound unset.
        /// </summary>
        [DataMember]
        public int? MaxLength { get; set; }
        [DataMember]
        public int? MinLength { get; set; }
        [DataMember]
        public bool ToUpperCase { get; set; }
        [DataMember]
        public string FormatMask { get; set; }
    }

}

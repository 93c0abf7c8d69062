/*
 * Exports a number field as "Numeric" with optional bounds and a format mask; Min and Max are int?
 * although the field is typed long.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.Serialization;

namespace Nornenia.Forms.Controls
{
    [Serializable]
    [DataContract]
    [ExportMetadata("Name", "Numeric")]
    [Export(typeof(IFormControl))]
    public class NumericField : BaseField<long>
    {
        public NumericField()
        {
        }

        [DataMember]
        public int? Max { get; set; }
        [DataMember]
        public int? Min { get; set; }
        [DataMember]
        public string FormatMask { get; set; }
    }

}

/*
 * Exports a date field under the name "Date"; Min and Max stay DateTime.MinValue until set.
 */
using System;
using System.ComponentModel.Composition;

namespace Nornenia.Forms.Controls
{
    [Serializable]
    [ExportMetadata("Name", "Date")]
    [Export(typeof(IFormControl))]
    public class DateField : BaseField<DateTime>
    {
        public DateField()
        {
        }

        public DateTime Min { get; set; }
        public DateTime Max { get; set; }
    }

}

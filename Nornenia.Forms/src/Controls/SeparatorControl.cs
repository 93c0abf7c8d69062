/*
 * Exports a separator as "Separator"; LineStyle starts at Line, the enum's zero member, and
 * SepImgUrl is a plain string beside it.
 */
using System;
using System.ComponentModel.Composition;

namespace Nornenia.Forms.Controls
{
    [Serializable]
    [Export(typeof(IFormControl))]
    [ExportMetadata("Name", "Separator")]
    public class SeparatorControl : BaseControl
    {
        public SeparatorControl()
            :base()
        {
        }

        public SeparatorStyle LineStyle { get; set; }
        public string SepImgUrl { get; set; }
    }
}

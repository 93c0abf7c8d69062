/*
 * A bare control that adds only a HasNoData flag; it has no ExportMetadata name, unlike the other
 * controls.
 */
using System;
using System.ComponentModel.Composition;

namespace Nornenia.Forms.Controls
{
    [Serializable]
    public class CustomControl : BaseControl
    {
        public CustomControl()
            : base()
        {
        }

        public bool HasNoData { get; set; }
    }

}

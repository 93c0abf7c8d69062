/*
 * Exports a text label under the name "Label"; only IsExpanded raises a change event, and setting
 * Text raises none.
 */
using System;
using System.ComponentModel.Composition;

namespace Nornenia.Forms.Controls
{
    [Serializable]
    [Export(typeof(IFormControl))]
    [ExportMetadata("Name", "Label")]
    public class LabelControl : BaseControl
    {
        /// <summary>
        /// Starts true, so a new label is expanded.
        /// </summary>
        private bool _isExpanded = true;

        public LabelControl()
            : base()
        {
        }

        public string Text { get; set; }
        public bool IsExpanded
        {
            get { return _isExpanded; }
            // The event carries the property name "IsExpanded".
            set { _isExpanded = value; RaisePropertyChanged("IsExpanded"); }
        }
    }
}

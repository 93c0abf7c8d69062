/*
 * A lookup-backed list field exported as "List". Its Value setter clears every other list field
 * whose LookupParentRepositoryID names this field, so changing a parent choice resets dependent
 * lists; the cascade runs only when Form is set.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace Nornenia.Forms.Controls
{
    [Serializable]
    [ExportMetadata("Name", "List")]
    [Export(typeof(IFormControl))]
    public class ListField : BaseField<string>
    {
        private string _text;
        
        public ListField()
        {
        }

        public int LookupGUID { get; set; }
        public int LookupRepositoryID { get; set; }
        public string LookupRepositoryInternalID { get; set; }
        public string LookupHeaderText { get; set; }
        public int LookupParentRepositoryID { get; set; }
        public string ContextorFieldName { get; set; }
        public bool IsList { get; set; }
        
        public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                // Read before assignment so old and new values can be compared; a non-string old
                // value reads as null.
                string currentValue = base.Value as string;
                base.Value = value;

                if (this.Form != null)
                {
                    // Case-insensitive: going from "Paris" to "PARIS" clears nothing.
                    if (String.Compare(currentValue, value as string, true) != 0)
                    {
                        var lflds = this.Form.GetControlsByType<ListField>().Where(
                            f => f.RepositoryFieldID != this.RepositoryFieldID);

                        foreach (var f in lflds)
                        {
                            // Example: parent RepositoryFieldID 10, child LookupParentRepositoryID
                            // 10; changing the parent sets the child to null, and the child's own
                            // setter then clears its dependents in turn.
                            if (this.RepositoryFieldID == f.LookupParentRepositoryID)
                                f.Value = null;
                        }
                    }
                }
            }
        }

        public string Text
        {
            get { return _text; }
            set 
            { 
                _text = value;
                // No event fires until the field belongs to a form.
                if (this.Form != null)
                    RaisePropertyChanged("Text");
            }
        }

    }

}

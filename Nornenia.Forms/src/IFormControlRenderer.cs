/*
 * InheritedExport makes every implementer a MEF export of this type; SetFormControl hands each one
 * its control.
 */
using System.ComponentModel.Composition;

namespace Nornenia.Forms
{
    [InheritedExport(typeof(IFormControlRenderer))]
    public interface IFormControlRenderer
    {
        void SetFormControl(Controls.IFormControl control);
        
    }
}

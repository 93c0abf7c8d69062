using Nornenia.Forms.Controls;
using System.ComponentModel.Composition;

namespace Nornenia.Forms
{
    /// <summary>
    /// Inherit to perform control rendering logic for a specific module.
    /// </summary>
    /// <typeparam name="RenderType">Control Framework. Ex: System.Windows.UIElement  for WPF, in some cases string for MVC</typeparam>
    /// <typeparam name="FormControlType"> Form Control definition. Ex: Nornenia.Forms.Controls.IFormControl (Nornenia.Forms.API.dll)</typeparam>
    public interface IFormControlRenderer<RenderType, FormControlType>
        : IFormControlRenderer
    where FormControlType : IFormControl
    {
        /// <summary>
        /// Instance of FormControlType for Rendering.
        /// </summary>
        FormControlType FormControl { get; set; }
    }

}

using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Nornenia.Forms
{
    /// <summary>
    /// Use this for common logic on Rendering based on the type of renderer.
    /// The logic here might be the same across all IFormControlRenderer controls.
    /// This reduces development overhead. For Example, Localization of Form Header
    /// </summary>
    public interface IFormRenderer
    {
        /// <summary>
        /// Resource strings keyed by name, shared by controls that need localized text.
        /// </summary>
        Dictionary<string, string> LocalizedResources { get; set; }
    }

    public interface IFormRenderer<ControlType>
        : IFormRenderer
    {
        /// <summary>
        /// Renders the whole form into the given container.
        /// </summary>
        void RenderForm(ControlType container);
    }
}

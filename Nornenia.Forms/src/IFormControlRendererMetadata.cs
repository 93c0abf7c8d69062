using System;
using System.ComponentModel.Composition;

namespace Nornenia.Forms
{
    /// <summary>
    /// Metadata for a renderer serving a single control type and render type.
    /// </summary>
    public interface IFormControlRendererMetadata
    {
        string Name { get; }
        Type RenderType { get; }
        Type ControlType { get; }
    }

    /// <summary>
    /// Use this for multi module support(multi render and multi controltype support.
    /// </summary>
    public interface IFormControlRendererMultipleMetadatas {
        /// <summary>
        /// Index i of Name, RenderType and ControlType describe one pairing, so the arrays are
        /// expected to match in length.
        /// </summary>
        string[] Name { get; }
        Type[] RenderType { get; }
        Type[] ControlType { get; }
    }
}

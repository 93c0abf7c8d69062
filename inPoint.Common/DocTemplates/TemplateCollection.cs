using System;
using System.Xml.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>
    /// Root of an old-style template file (<see cref="DocTemplates.TemplatesFileName"/> in a plug-in
    /// folder): the list of its templates, as <see cref="DocTemplates.Load"/> returns it. Not marked
    /// [Obsolete] like its items: Mono's XmlSerializer then ignores the XmlRoot name.
    /// </summary>
    [XmlRoot("Templates")]
    public partial class TemplateCollection
    {
#pragma warning disable 618 // Template is [Obsolete] (old style only)
        [XmlElement("Template")] public Template[] Template { get; set; }
#pragma warning restore 618
    }
}

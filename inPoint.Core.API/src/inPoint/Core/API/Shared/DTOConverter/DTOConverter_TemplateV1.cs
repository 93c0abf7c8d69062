using inPoint.Core.API.Templates;
using Microsoft.Extensions.Logging;
using System;

namespace inPoint.Core.API.Shared.DTOConverter
{
    /// <summary>
    /// Object holding logic of conversion from and to <see cref="FolderTemplateDTO"/>  object.
    /// </summary>
    public class DTOConverter_TemplateV1 : DTOConverter_Template
    {
        /// <summary>
        /// Creates a new instance of <see cref="DTOConverter_TemplateV1"/>.
        /// </summary>
        /// <param name="logger">Logger object to use.</param>
        /// <param name="elementConverter">Converter for converting the hierarchy elements.</param>
        public DTOConverter_TemplateV1(ILogger<IDTOConverter_Template> logger, DTOConverter_ElementV1 elementConverter) : base(logger, elementConverter)
        {
        }
    }
}

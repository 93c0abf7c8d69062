using Microsoft.AspNetCore.Mvc;

namespace inPoint.Core.API.Templates
{
    public partial class FolderTemplateFetcher
    {
        /// <summary>The URL helper for links (null when the request did not ask for HATEOAS links); the same for every folder.</summary>
        public IUrlHelper GetUrl() => _urlHelper;
    }
}

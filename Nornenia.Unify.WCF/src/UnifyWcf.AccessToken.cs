using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Web;

namespace Nornenia.Unify.WCF
{
    // The doc-template document resolver and the caller's access token (used by DocTemplate_CreateOrGet
    // and DocTemplates.Service.TemplateFetcher).
    public partial class UnifyWcf
    {
        // Runs with the other static initializers before the static constructor: old-style templates
        // read their DocumentToUse through this service (as the calling user).
        private static readonly bool docTemplateDocumentResolverSet = SetDocTemplateDocumentResolver();

        private static bool SetDocTemplateDocumentResolver()
        {
            if (global::inPoint.Common.DocTemplates.DocTemplates.DocumentResolver == null)
            {
                global::inPoint.Common.DocTemplates.DocTemplates.DocumentResolver =
                    (itemUri, tenantId) => Task.FromResult(new UnifyWcf().GetDocument(itemUri, false));
            }
            return true;
        }

        /// <summary>
        /// The access token the caller sent with the current request (the bearer value of the
        /// Authorization header of the WCF or ASP.NET request), or null.
        /// </summary>
        private object AccessToken
        {
            get
            {
                string header = null;
                var context = OperationContext.Current;
                object property = null;
                if (context != null && context.IncomingMessageProperties != null
                    && context.IncomingMessageProperties.TryGetValue(HttpRequestMessageProperty.Name, out property))
                {
                    header = (property as HttpRequestMessageProperty)?.Headers[HttpRequestHeader.Authorization];
                }
                if (string.IsNullOrEmpty(header) && HttpContext.Current != null)
                {
                    header = HttpContext.Current.Request.Headers["Authorization"];
                }
                if (string.IsNullOrWhiteSpace(header))
                {
                    return null;
                }
                header = header.Trim();
                const string bearer = "Bearer ";
                return header.StartsWith(bearer, StringComparison.OrdinalIgnoreCase) ? header.Substring(bearer.Length).Trim() : header;
            }
        }
    }
}

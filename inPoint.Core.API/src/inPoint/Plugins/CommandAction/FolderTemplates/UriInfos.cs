/*
 * Carries the request's item URI, user, logger and two services for the folder-template code, and
 * reads elements through the Unify service. Both services are required at construction; the item
 * URI, principal and logger may be null.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Nornenia.API;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;
using Nornenia.WCF;

namespace inPoint.Plugins.CommandAction.FolderTemplates
{
    /// <summary>
    /// The folder a folder-template request is about (<see cref="ItemUri"/>), the user and the
    /// request's services.
    /// </summary>
    public partial class UriInfos : IUriInfos
    {
        public UriInfos(string itemUri, IPrincipalInfo principal, INorneniaWCF norneniaWcf, IUnifyWcf unifyWcf, ILogger logger)
        {
            ItemUri = itemUri;
            Principal = principal;
            NorneniaWcf = norneniaWcf ?? throw new ArgumentNullException(nameof(norneniaWcf));
            UnifyWcf = unifyWcf ?? throw new ArgumentNullException(nameof(unifyWcf));
            Logger = logger;
        }

        public string ItemUri { get; }

        public IPrincipalInfo Principal { get; }

        public INorneniaWCF NorneniaWcf { get; }

        public IUnifyWcf UnifyWcf { get; }

        public ILogger Logger { get; }

        /// <summary>The element, or null (logged) when it cannot be read.</summary>
        public Task<HierarchyElement> Element_Get(string itemUri)
        {
            try
            {
                // The read is synchronous and its result is wrapped in a completed task. Any
                // exception becomes a logged warning and a null element, so callers must check for
                // null.
                return Task.FromResult(UnifyWcf.GetHierarchyElement(itemUri));
            }
            catch (Exception ex)
            {
                Logger?.LogWarning(ex, "Element {ItemUri} could not be read", itemUri);
                return Task.FromResult<HierarchyElement>(null);
            }
        }
    }
}

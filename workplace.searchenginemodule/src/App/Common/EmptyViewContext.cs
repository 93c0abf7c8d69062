/*
 * Supplies a view context that always yields an empty document instead of an archive lookup.
 */
using System.Web;
using Nornenia.Archive;
using Nornenia.Archive.Viewer.ViewContexts;

namespace App.Common
{
    internal class EmptyViewContext: ViewContext {
        public EmptyViewContext(HttpRequest request)
            : base(request) {
        }

        /// <summary>
        /// Ignores the archive and sets a new EmptyDocument on each call.
        /// </summary>
        public override void Retrieve(INorneniaArchive paa) {
            this.document = new EmptyDocument();
        }
    }
}

/*
 * Turns an existing folder into a template. CreateTemplateElement reads the folder's ACL and
 * security rules through the FolderFetcher, then recurses depth-first into every child the fetcher
 * lists, building a HierarchyElementRecursive tree. Build wraps such a tree, with name,
 * description, target folder and user lists, into a FolderTemplate. The fetcher is required; a
 * missing IconPaths falls back to the default folder icon.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using inPoint.Common.FolderTemplates;
using inPoint.Core.API.Templates;
using System.Linq;
using Nornenia.Security;
using Nornenia.Unify.Common;

namespace inPoint.Plugins.CommandAction.FolderTemplates
{
    /// <summary>
    /// Reads an existing folder with all its sub-folders and their security (own ACL and rights, or
    /// the default ACL; security rules) into a template folder tree, and makes templates of it.
    /// </summary>
    public partial class FolderTemplateBuilder : IFolderTemplateBuilder
    {
        private readonly IconPaths _iconPaths;
        private readonly FolderFetcher _fetcher;

        public FolderTemplateBuilder(IconPaths iconPaths, FolderFetcher fetcher)
        {
            _iconPaths = iconPaths ?? new IconPaths();
            _fetcher = fetcher ?? throw new ArgumentNullException(nameof(fetcher));
        }

        public async Task<HierarchyElementRecursive> CreateTemplateElement(HierarchyElement element, CancellationToken cancellationToken)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));
            // Checked at the start of every recursive call, so a cancellation stops the walk
            // before the next folder is read.
            cancellationToken.ThrowIfCancellationRequested();

            FolderFetcher_AclInfo acl = await _fetcher.Security_RepositoryGetSecurityAsync(element.ItemUri);
            List<workplace.AccessControlCommon.SecurityRule> rules = await _fetcher.Security_RepositoryGetItemSecurityRuleAsync(element.ItemUri);
            // A null ACL is passed as true (acl == null) with null rights. Rules become
            // HierarchyElementRule wrappers, or stay null when the fetcher returns none.
            var result = new HierarchyElementRecursive(element, acl == null, acl?.Rights,
                rules?.Select(rule => new HierarchyElementRule { Rule = rule }).ToList(), true);

            List<HierarchyElement> children = await _fetcher.Element_GetChildsWithLinksAsync(element.ItemUri);
            // A null child list leaves Children unset, while an empty list gives an empty Children
            // list. Children are read one after another, in the fetcher's order.
            if (children != null)
            {
                result.Children = new List<HierarchyElementRecursive>();
                foreach (HierarchyElement child in children)
                    result.Children.Add(await CreateTemplateElement(child, cancellationToken));
            }
            return result;
        }

        public FolderTemplate Build(string name, string description, HierarchyElementRecursive folder, string targetFolderName,
            List<MessageRecipientById> targetUsers, List<MessageRecipientById> owners)
        {
            return new FolderTemplate
            {
                Name = name,
                Description = description,
                Icon = _iconPaths.DefaultTemplateIcon,
                Folder = folder,
                TargetFolderName = targetFolderName,
                TargetUsers = targetUsers ?? new List<MessageRecipientById>(),
                Owners = owners ?? new List<MessageRecipientById>(),
            };
        }
    }
}

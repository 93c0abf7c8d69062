namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// Texts of the favourites and share-link operations (UnifyWcf.GetFavoriteItems, GetSharedTreeItems): log messages, and the
    /// name of the status column of a share-link row. Messages built as "prefix + item + suffix".
    /// </summary>
    internal static class TextResources
    {
        public const string StartCall = "Start";
        public const string EndCall = "End";
        public const string MyStartCall = "Start";
        public const string MyEndCall = "End";
        public const string MethodInvoked = "method invoked";

        /// <summary>Format with the link's url as {0}.</summary>
        public const string FavoriteItemThrowsException = "Favorite item '{0}' could not be read";
        public const string ChekItemPermission = "Check of the permissions on item '";
        public const string ChekItemPermission_ = "Check of the permissions on shared item '";
        public const string WarnForCurrentUser = "' failed for the current user";
        public const string DocumentThrowsException = "Document '";
        public const string ElementThrowsException = "Element '";
        public const string TreeItem_ = "Tree item '";
        public const string DocumentThrowsException2 = "' could not be read";
        public const string ShareLinkFolderNotExisting = "The share link folder does not exist";
        public const string NoShareLinkExisting = "No share link exists";
        public const string TreeItemDeleted = "Tree item is deleted or not accessible: '";
        public const string ElementOfLinkStatus = "Element of link '";
        public const string LinkStatusForDebug = "' has a status other than 0 and is left out";

        /// <summary>Status column of a share-link row (0 = active link).</summary>
        public const string ElementStatus = "STATUS";
    }
}

namespace Nornenia.Unify.WCF
{
    /// <summary>Messages of the item-link and hierarchy checks (UnifyWcf.ValidateLinkTarget).</summary>
    internal static class TextResource
    {
        /// <summary>{0}: the target item.</summary>
        public const string ItemAlreadyLinkedToItself = "The item {0} cannot be linked to itself.";
        /// <summary>{0}: the target document.</summary>
        public const string LinksDocAlreadyExistReFile = "A link to a version of the document {0} already exists.";
        public const string Error_Shortcut_SourceTargetRecursion = "The shortcut target lies below its source; the shortcut would contain itself.";
        /// <summary>Followed by the source urls of the existing links and ")".</summary>
        public const string Error_Shortcut_AlreadyExists = "The shortcut would create a cycle with the existing links (";
        /// <summary>{0}: the short url of the item.</summary>
        public const string Error_Hierarchies_NoIllegal = "The hierarchy of {0} is not a primary, secondary or transfer-zone hierarchy.";
        public const string Error_Hierarchies_Exception = "The hierarchy could not be read.";
    }
}

namespace Nornenia.Unify.WCF
{
    /// <summary>Messages of the workflow operations.</summary>
    internal static class Texts
    {
        public const string Workflows_NoAvailable = "No workflows are available.";
        public const string Workflows_StartsLoadingError = "The workflow starts could not be loaded.";
    }
}

namespace Nornenia.Unify.WCF
{
    /// <summary>Messages of the case-id operations.</summary>
    internal static class inPointResources
    {
        public const string NoUserContext = "The modifying user could not be determined (no user context).";
    }

    /// <summary>
    /// Nornenia field ids (FieldViewSettings.NorneniaFieldID) that UnifyWcf looks for in the element formats.
    /// FIELD_CaseID marks the field holding a document's or folder's case id; the number is this project's own
    /// and is what a format's case field must carry.
    /// </summary>
    internal static class inPointFields
    {
        public const int FIELD_CaseID = 10001;
    }
}

namespace Nornenia.Unify.Common
{
    /// <summary>A folder of the archive as the WebDAV naming sees it.</summary>
    public partial interface IArchiveFolder
    {
        string Name { get; }

        /// <summary>The path below the repository's root folder, e.g. <c>a\b\c</c>.</summary>
        string RelativeToRootFolderPath { get; }

        /// <summary>True for the root folder of a repository.</summary>
        bool IsRoot();
    }
}

namespace Nornenia.Unify.Common
{
    /// <summary>A repository of the archive as the WebDAV naming sees it: its kind and its documents by name.</summary>
    public partial interface IRepository
    {
        int ID { get; }

        string Name { get; }

        RepositoryType Type { get; }

        IArchiveDocumentCollection Documents { get; }
    }

    /// <summary>The documents of a repository, found by name (a document id or version number as text).</summary>
    public partial interface IArchiveDocumentCollection
    {
        /// <summary>The document with this name, or null.</summary>
        IArchiveDocumentInfo GetByName(string name);
    }

    /// <summary>A document of a repository: id and display name.</summary>
    public partial interface IArchiveDocumentInfo
    {
        int ID { get; }

        string Name { get; }
    }
}

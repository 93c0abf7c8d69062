namespace Nornenia.Common.Repositories
{
    /// <summary>
    /// Name prefixes of the import source areas that the loader creates; a repository whose name
    /// starts with one of them is an import area, not a site repository.
    /// </summary>
    public static partial class ImportFolderInfo
    {
        public const string __SOURCE = "__SOURCE";
        public const string _SOURCE = "_SOURCE";
        public const string __SOURCE__ = "__SOURCE__";
    }
}

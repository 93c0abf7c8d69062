namespace workplace.Properties
{
    /// <summary>
    /// The message texts that the Searcher's indexer methods (MarkAsNotIndexed and the like) read
    /// as workplace.Properties.Resources / Properties.Resources; the project ships no .resx.
    /// </summary>
    internal static partial class Resources
    {
        /// <summary>Followed by the repository name and a full stop.</summary>
        internal static string No_document_repository_defined_for_folder
        {
            get { return "No document repository defined for folder repository "; }
        }

        /// <summary>{0}: the hierarchy name.</summary>
        internal static string hIerONET4Indexing
        {
            get { return "Hierarchy '{0}' is indexed by the ONET standard index and cannot be read by this indexer."; }
        }

        /// <summary>{0}: the hierarchy name.</summary>
        internal static string hIerTQL4Indexing
        {
            get { return "Hierarchy '{0}' is indexed by TQL indexing and cannot be read by this indexer."; }
        }
    }
}

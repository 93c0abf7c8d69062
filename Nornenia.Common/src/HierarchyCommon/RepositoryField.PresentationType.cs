namespace HierarchyCommon
{
    public partial class RepositoryField
    {
        /// <summary>
        /// How the field is presented in a search form, as a code string (Searcher compares it with "1" and "2").
        /// Nothing reads or writes it from storage, so it stays
        /// null unless a caller sets it.
        /// </summary>
        public string PresentationType { get; set; }
    }
}

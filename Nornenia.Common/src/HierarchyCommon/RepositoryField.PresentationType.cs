namespace HierarchyCommon
{
    public partial class RepositoryField
    {
        /// <summary>
        /// Added for part 027 (Searcher.12.cs compares it with "1" and "2"): how the field is presented in a
        /// search form, as a code string. No first-commit code reads or writes it from storage, so it stays
        /// null unless a caller sets it.
        /// </summary>
        public string PresentationType { get; set; }
    }
}

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Index names of the search descriptor (search form) an element was filed with (the Unify service's
    /// SearchManager.CategoryResolver: which forms are used by the folders of a search context).
    /// </summary>
    public static partial class ElementSearchDescriptor
    {
        /// <summary>
        /// Folder column that holds the id of the element's search form; it is stored per folder
        /// level, so searches look it up with UseLevelLookup ("L2.FormElementSearchDescriptorId").
        /// </summary>
        public const string _FormElementSearchDescriptorIdFieldName = "FormElementSearchDescriptorId";
    }
}

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Index names of part 014's category search (SearchManager.CategoryResolver). Internal to this part:
    /// 008 and 013 import Nornenia.Unify.Common together with inPoint.Common / Messages, whose
    /// Constants classes they name unqualified.
    /// </summary>
    internal static partial class Constants
    {
        /// <summary>
        /// Name of the index property that holds the identity (id) of the search form a category field
        /// belongs to; the category fields are named '&lt;FormIdentityPropertyName&gt;."&lt;form id&gt;...'.
        /// </summary>
        public const string FormIdentityPropertyName = "FormIdentity";

        /// <summary>
        /// End of the names of the Axon.ivy workflow engine's technical users (UnifyWcf.24.cs: such a
        /// caller name stands for the current user). The shipped value is not known; "@axonivy" marks them.
        /// </summary>
        public const string AXON_USER_POSTFIX = "@axonivy";
    }
}

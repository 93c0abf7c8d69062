namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Index names of the category search (SearchManager.CategoryResolver). Internal to this project:
    /// inPoint.Core.API and inPoint.Jobs import Nornenia.Unify.Common together with inPoint.Common / Messages, whose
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
        /// End of the names of the Axon.ivy workflow engine's technical users (UnifyWcf's workflow operations: such a
        /// caller name stands for the current user). The shipped value is not known; "@axonivy" marks them.
        /// </summary>
        public const string AXON_USER_POSTFIX = "@axonivy";
    }
}

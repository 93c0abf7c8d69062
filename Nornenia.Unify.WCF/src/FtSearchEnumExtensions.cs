using Nornenia.Unify.Common;
using UnifySearch = Nornenia.Unify.Common.Search;
using Ft = workplace.searchboxmodule.NorneniaFTSearchService;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// Maps the client side search enums of a <see cref="SearchParameter"/> to the enums of the fulltext
    /// service proxy (SearchManager.BuildSearchParams). The numbers differ (the client's Must is 0, the
    /// service's Must is 1), so the mapping goes by meaning, never by cast.
    /// </summary>
    internal static class FtSearchEnumExtensions
    {
        /// <summary>
        /// Must, Should and MustNot are the same on both sides. Filter (match without scoring) has no
        /// counterpart in the service and is sent as Must, which selects the same items.
        /// </summary>
        public static Ft.SearchOccurance ToFt(this UnifySearch.SearchOccurance occurance)
        {
            switch (occurance)
            {
                case UnifySearch.SearchOccurance.Should:
                    return Ft.SearchOccurance.Should;
                case UnifySearch.SearchOccurance.MustNot:
                    return Ft.SearchOccurance.MustNot;
                default:
                    return Ft.SearchOccurance.Must;
            }
        }

        /// <summary>
        /// Equal (and NotSet, the unset default of an exact match) is Equal; a range with both bounds is
        /// Between (the two bounds are the parameter's values); the group markers are GroupBegin/GroupEnd.
        /// </summary>
        public static Ft.SearchOperator ToFt(this SearchOperatorType searchOp)
        {
            switch (searchOp)
            {
                case SearchOperatorType.RangeSearch_LowValuePresent_HighValuePresent:
                    return Ft.SearchOperator.Between;
                case SearchOperatorType.SearchOpStart:
                    return Ft.SearchOperator.GroupBegin;
                case SearchOperatorType.SearchOpEnd:
                    return Ft.SearchOperator.GroupEnd;
                default:
                    return Ft.SearchOperator.Equal;
            }
        }
    }
}

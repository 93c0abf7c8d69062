using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    // Members that inPoint.Core.API calls on the concrete UnifyWcf.
    public partial class UnifyWcf
    {
        /// <summary>
        /// A document for a caller that must also see it after a logical delete: with <paramref name="rewind"/>
        /// a deleted document is returned as well (inPoint.Core.API's notification/calendar builders resolve the item a
        /// reminder or event points at, which may have been deleted since). Otherwise like
        /// <see cref="GetDocument(string, bool)"/>. The required <paramref name="rewind"/> comes second so that
        /// GetDocument(uri) and GetDocument(uri, flag) keep choosing the two-parameter form.
        /// </summary>
        public HierarchyDocument GetDocument(string documentItemUri, bool rewind, bool returnDeleted = false)
        {
            return GetDocument(documentItemUri, returnDeleted || rewind);
        }

        /// <summary>
        /// The search operator that a search-form field's default display type stands for (inPoint.Core.API's search-form
        /// DTOs): a text box searches with a wildcard, a date range between two values, a pick (date, list,
        /// check box, number) for the value itself.
        /// </summary>
        public static Nornenia.Unify.Common.Search.SearchOperator ConvertSearchOperator(SearchFormFieldDisplayTypeEnum displayType)
        {
            switch (displayType)
            {
                case SearchFormFieldDisplayTypeEnum.TextBox:
                    return Nornenia.Unify.Common.Search.SearchOperator.Like;
                case SearchFormFieldDisplayTypeEnum.DateRange:
                    return Nornenia.Unify.Common.Search.SearchOperator.Between;
                default:
                    return Nornenia.Unify.Common.Search.SearchOperator.Equal;
            }
        }
    }
}

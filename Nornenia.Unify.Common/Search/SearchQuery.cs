namespace Nornenia.Unify.Common.Search
{
    public partial class SearchQuery
    {
    }
}

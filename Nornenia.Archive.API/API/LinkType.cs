namespace Nornenia.Archive.API
{
    /// <summary>
    /// Kind of a user's element link (desk entry, favourite, subscription, share...). Stored as an int in
    /// the link tables; None means "any kind" in look-ups.
    /// </summary>
    public enum LinkType
    {
        None = 0,
        File = 1,
        Link = 2,
        Desk = 3,
        Favorite = 4,
        Basket = 5,
        Subscription = 6,
        Star = 7,
        Recent = 8,
        SavedSearch = 9,
        HierarchyElement = 10,
        Unify = 11,
        Access = 12,
    }
}

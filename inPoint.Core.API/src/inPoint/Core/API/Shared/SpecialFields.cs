namespace inPoint.Core.API.Shared
{
    /// <summary>
    /// Keys the API adds to item dictionaries beside the item's own fields (e.g. Hateoas.Links,
    /// "$links"); they all start with <see cref="PREFIX"/> and are never written back to the item.
    /// </summary>
    public static partial class SpecialFields
    {
        public const string PREFIX = "$";
    }
}

/*
 * Holds fixed English message texts as LocString fields, each keyed by an id equal to its field
 * name.
 */
namespace Nornenia
{
    /// <summary>
    /// Localized message texts used by the search form controls (English texts).
    /// </summary>
    public static partial class Loc
    {
        public static readonly LocString IDS_MISC_RANGE_VALUE = new LocString("IDS_MISC_RANGE_VALUE", "A range search needs exactly two values.");
        /// <summary>
        /// With the next two texts, this forms one message once a column name and then a value are
        /// placed between them.
        /// </summary>
        public static readonly LocString IDS_MISC_CONTROL_VALUE_EX = new LocString("IDS_MISC_CONTROL_VALUE_EX", "The search control for column '");
        public static readonly LocString IDS_MISC_CONTROL_VALUE_EX1 = new LocString("IDS_MISC_CONTROL_VALUE_EX1", "' has an invalid value '");
        public static readonly LocString IDS_MISC_CONTROL_VALUE_EX2 = new LocString("IDS_MISC_CONTROL_VALUE_EX2", "': a range needs a from and a to value.");
    }
}

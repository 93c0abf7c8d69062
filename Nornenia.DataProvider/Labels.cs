namespace Nornenia.DataProvider
{
    /// <summary>
    /// Message texts of the data provider (English); the {0} places take the field name.
    /// </summary>
    public static partial class Labels
    {
        public static string ItemNotFound => "The item was not found: the key field {0} has no value.";
    }
}

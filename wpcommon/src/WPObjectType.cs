namespace WPCommon
{
    /// <summary>
    /// Kinds of workplace principals as their names are stored in text columns (compared by name,
    /// ignoring case).
    /// </summary>
    public enum WPObjectType
    {
        USER = 0,
        GROUP = 1
    }
}

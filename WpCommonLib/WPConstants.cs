namespace WpCommonLib
{
    /// <summary>
    /// Constants of the workplace common library.
    /// </summary>
    public static partial class WPConstants
    {
        /// <summary>
        /// State of a stored workplace entity (column itemstate of the webdavitem table).
        /// Only live entities are in state <see cref="Normal"/>.
        /// </summary>
        public enum EntityState
        {
            Normal = 0,
        }
    }
}

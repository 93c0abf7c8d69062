namespace Nornenia.Utils
{
    // UnifyWcf names a user's personal folder with it.
    public static partial class PathHelper
    {
        /// <summary>
        /// A folder name made from <paramref name="name"/>: without the characters a file name must not hold, without
        /// leading/trailing blanks and trailing dots (Windows drops them), cut to <paramref name="maxLength"/>
        /// characters (0 or less: no limit). Null stays null.
        /// </summary>
        public static string CreateValidFolderName(string name, int maxLength)
        {
            string result = RemoveInvalidNameChars(name);
            if (result == null)
            {
                return null;
            }
            result = result.Trim().TrimEnd('.');
            if (maxLength > 0 && result.Length > maxLength)
            {
                result = result.Substring(0, maxLength).Trim().TrimEnd('.');
            }
            return result;
        }
    }
}

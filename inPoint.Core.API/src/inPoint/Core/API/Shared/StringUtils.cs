/*
 * Extension method that lowercases the leading run of capitals in a string, keeping the last
 * capital when it begins a lowercase word.
 */
namespace inPoint.Core.API.Shared
{
    public static class StringUtils
    {
        public static string ToCamelCase(this string s)
        {
            if (string.IsNullOrEmpty(s) || !char.IsUpper(s[0]))
            {
                return s;
            }
            
            char[] chars = s.ToCharArray();

            // Examples: "Name" gives "name"; "URLValue" gives "urlValue" because V is kept before
            // a; "ABC" gives "abc"; and "AB C" gives "ab C" because a following separator lowers
            // the current char before stopping.
            for (int i = 0; i < chars.Length; i++)
            {
                if (i == 1 && !char.IsUpper(chars[i]))
                {
                    break;
                }
                bool hasMoreChars = i + 1 < chars.Length;
                if (i > 0 && hasMoreChars && !char.IsUpper(chars[i + 1]))
                {
                    if (!char.IsSeparator(chars[i + 1]))
                    {
                        break;
                    }
                    chars[i] = Lower(chars[i]);
                    break;
                }
                chars[i] = Lower(chars[i]);
            }
            return new string(chars);
        }

        private static char Lower(char chara) => char.ToLowerInvariant(chara);
    }
}

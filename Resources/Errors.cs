using System.Collections.Generic;

namespace Resources
{
    /// <summary>
    /// Error message texts (English). <see cref="GetString"/> returns the name itself for a
    /// message that is not in the table, so a format string never comes back null.
    /// </summary>
    public static partial class Errors
    {
        private static readonly Dictionary<string, string> s_texts = new Dictionary<string, string>
        {
            { "InvalidExtProperty", "Invalid value of extended property '{0}' in repository '{1}'." },
        };

        public static string GetString(string name)
        {
            string text;
            return name != null && s_texts.TryGetValue(name, out text) ? text : name;
        }
    }
}

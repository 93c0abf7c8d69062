using System.Collections.Generic;

namespace Nornenia.API.Resources
{
    /// <summary>
    /// Label texts of the API (English). <see cref="GetString"/> returns the name itself for a
    /// label that is not in the table, so a format string never comes back null.
    /// </summary>
    public static partial class Labels
    {
        private static readonly Dictionary<string, string> s_texts = new Dictionary<string, string>
        {
            { "RepositoryXHasNoField", "Repository '{0}' has no field '{1}'." },
            { "RepIDFormat", "{0} (ID {1})" },
        };

        public static string GetString(string name)
        {
            string text;
            return name != null && s_texts.TryGetValue(name, out text) ? text : name;
        }
    }
}

using System;
using System.Globalization;
using System.Linq;

namespace wpcommon
{
    /// <summary>
    /// The languages texts can be stored in.
    /// </summary>
    public static class SupportedCultures
    {
        private static readonly Lazy<string[]> allTwoLetterISO = new Lazy<string[]>(() =>
            CultureInfo.GetCultures(CultureTypes.NeutralCultures)
                .Select(c => c.TwoLetterISOLanguageName)
                .Where(code => !string.IsNullOrEmpty(code) && code.Length == 2)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(code => code, StringComparer.Ordinal)
                .ToArray());

        /// <summary>
        /// Two-letter ISO 639-1 codes of every language the runtime knows (lower case, each once),
        /// so that clearing cached texts for all of them leaves no language out.
        /// </summary>
        public static string[] AllTwoLetterISO
        {
            get { return (string[])allTwoLetterISO.Value.Clone(); }
        }
    }
}

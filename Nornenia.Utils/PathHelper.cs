using System.Linq;
using System.Text;

namespace Nornenia.Utils
{
    /// <summary>Helpers for file and item names.</summary>
    public static partial class PathHelper
    {
        /// <summary>
        /// The characters Windows does not allow in a file name: control characters and
        /// &lt; &gt; : " / \ | ? *. Fixed here so names come out the same on every platform.
        /// </summary>
        public static readonly char[] InvalidNameChars =
            Enumerable.Range(0, 32).Select(i => (char)i).Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).ToArray();

        /// <summary>The name without the characters a file name must not hold (null stays null).</summary>
        public static string RemoveInvalidNameChars(string name)
        {
            if (name == null)
            {
                return null;
            }
            var result = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                if (System.Array.IndexOf(InvalidNameChars, c) < 0)
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }
}

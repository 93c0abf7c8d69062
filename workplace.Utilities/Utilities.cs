using System;
using System.Security.Cryptography;
using System.Text;

namespace workplace
{
    /// <summary>
    /// Helpers of the workplace server for names and ids of stored objects.
    /// </summary>
    public static partial class Utilities
    {
        /// <summary>Characters Windows does not allow in a file name (the same set on every platform).</summary>
        private static readonly char[] InvalidFileNameChars = BuildInvalidFileNameChars();

        private static char[] BuildInvalidFileNameChars()
        {
            StringBuilder chars = new StringBuilder("\"<>|:*?\\/");
            for (int c = 0; c < 32; c++)
            {
                chars.Append((char)c);
            }
            return chars.ToString().ToCharArray();
        }

        /// <summary>
        /// The name without the characters that may not stand in a file name (e.g. a WebDAV item name);
        /// null stays null.
        /// </summary>
        public static string RemoveInvalidFileNameCharacters(string name)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(InvalidFileNameChars) < 0)
                return name;

            StringBuilder result = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                if (Array.IndexOf(InvalidFileNameChars, c) < 0)
                    result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// The internal id of an object named <paramref name="name"/> within <paramref name="scope"/>
        /// (e.g. "Acl" and "ACL Name x"): 32 hex digits, the same for the same scope and name
        /// (names compared case-insensitively), so a stored object can be found again by its id.
        /// </summary>
        public static string GenerateInternalID(string scope, string name)
        {
            string key = (scope ?? string.Empty).ToUpperInvariant() + "\u0001" + (name ?? string.Empty).ToUpperInvariant();
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                return new Guid(hash).ToString("N").ToUpperInvariant();
            }
        }
    }
}

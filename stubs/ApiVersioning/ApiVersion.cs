// Stand-in for API versioning for ASP.NET Core 2.x (not served here): a version "major[.minor]" and the attribute
// that gives controllers their versions.
using System;
using System.Globalization;

namespace Microsoft.AspNetCore.Mvc
{
    public class ApiVersion : IEquatable<ApiVersion>, IComparable<ApiVersion>
    {
        public ApiVersion(int majorVersion, int minorVersion)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        public int MajorVersion { get; }
        public int MinorVersion { get; }

        /// <summary>
        /// Only plain digits as "major" or "major.minor" parse here; the ASP.NET API versioning
        /// class also accepts a group date and a status suffix such as "1.0-beta", which this stub
        /// rejects.
        /// </summary>
        public static bool TryParse(string text, out ApiVersion version)
        {
            version = null;
            if (string.IsNullOrEmpty(text))
                return false;
            string[] parts = text.Split('.');
            int major, minor = 0;
            if (parts.Length > 2 || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out major)
                || (parts.Length == 2 && !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out minor)))
                return false;
            version = new ApiVersion(major, minor);
            return true;
        }

        public static ApiVersion Parse(string text)
        {
            ApiVersion version;
            if (!TryParse(text, out version))
                throw new FormatException("Not an API version: " + text);
            return version;
        }

        public bool Equals(ApiVersion other)
        {
            return other != null && other.MajorVersion == MajorVersion && other.MinorVersion == MinorVersion;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ApiVersion);
        }

        public override int GetHashCode()
        {
            return MajorVersion * 1000 + MinorVersion;
        }

        public int CompareTo(ApiVersion other)
        {
            return other == null ? 1 : GetHashCode().CompareTo(other.GetHashCode());
        }

        public override string ToString()
        {
            return MajorVersion.ToString(CultureInfo.InvariantCulture) + "." + MinorVersion.ToString(CultureInfo.InvariantCulture);
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class ApiVersionAttribute : Attribute
    {
        public ApiVersionAttribute(string version)
        {
            Version = ApiVersion.Parse(version);
        }

        public ApiVersion Version { get; }
    }
}

using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Version of the Unify service interface (UnifyWcf.ServiceVersionCheck).
    /// The current version is the major.minor of this service's assembly; a client is compatible when it
    /// has the same major version and a minor version not above the server's.
    /// </summary>
    [DataContract]
    public partial class ServiceVersion
    {
        public ServiceVersion()
        {
        }

        public ServiceVersion(int majorVersion, int minorVersion)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        [DataMember] public int MajorVersion { get; set; }
        [DataMember] public int MinorVersion { get; set; }

        public static ServiceVersion CurrentVersion
        {
            get
            {
                System.Version version = typeof(ServiceVersion).Assembly.GetName().Version;
                return new ServiceVersion(version.Major, version.Minor);
            }
        }

        public static bool IsClientCompatibleToCurrent(ServiceVersion clientVersion)
        {
            if (clientVersion == null)
            {
                return false;
            }

            ServiceVersion current = CurrentVersion;
            return clientVersion.MajorVersion == current.MajorVersion && clientVersion.MinorVersion <= current.MinorVersion;
        }

        public override string ToString()
        {
            return $"{MajorVersion}.{MinorVersion}";
        }
    }
}

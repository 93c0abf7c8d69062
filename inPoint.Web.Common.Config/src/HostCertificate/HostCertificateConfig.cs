/*
 * Describes a host certificate from a file (Path non-empty) or from a store (Subject non-empty);
 * both flags can be true at once, and AllowInvalid stays null unless it is set.
 */
namespace inPoint.Web.Common.Config.HostCertificate
{
    public class HostCertificateConfig
    {
        public bool IsFileCert => !string.IsNullOrEmpty(Path);

        public string Path { get; set; }

        public string Password { get; set; }

        public bool IsStoreCert => !string.IsNullOrEmpty(Subject);

        public string Subject { get; set; }

        public string Store { get; set; }

        public string Location { get; set; }

        public bool? AllowInvalid { get; set; }
    }
}

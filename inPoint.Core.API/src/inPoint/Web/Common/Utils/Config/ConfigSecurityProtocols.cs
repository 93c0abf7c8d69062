using System.Net;

namespace inPoint.Web.Common.Utils.Config
{
    /// <summary>
    /// Sets the TLS versions outgoing HTTPS calls (identity server, archive, plug-ins) may use before
    /// the host starts: TLS 1.2 and 1.1 added to what the runtime already allows, SSL 3 removed.
    /// </summary>
    public static partial class ConfigSecurityProtocols
    {
        public static void Setup()
        {
            SecurityProtocolType protocols = ServicePointManager.SecurityProtocol;
            protocols |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
            protocols &= ~SecurityProtocolType.Ssl3;
            ServicePointManager.SecurityProtocol = protocols;
        }
    }
}

/*
 * Turns a configured address string into an unopened WCF channel factory for IJobManager.
 * CreateChannelFactory validates and parses the string, then passes the parsed Uri to
 * CreateBinding and uses the same Uri as the endpoint. Every binding it builds raises the message
 * size and reader quotas to their maximum.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Nornenia.Archive.Jobs
{
    /// <summary>
    /// Client side of the job manager: builds the WCF channel factory for <see cref="IJobManager"/>
    /// at the configured JobManagerUrl. The binding follows the address scheme:
    /// net.tcp → NetTcpBinding, net.pipe → NetNamedPipeBinding, http/https → BasicHttpBinding.
    /// </summary>
    public static partial class JobManager
    {
        /// <summary>Largest message accepted (job lists and logs can be large).</summary>
        public const int MaxMessageSize = int.MaxValue;

        /// <summary>
        /// Throws InvalidOperationException for null, empty or whitespace input and
        /// ArgumentException for a relative or malformed address; the caller opens channels and
        /// disposes the factory.
        /// </summary>
        public static ChannelFactory<IJobManager> CreateChannelFactory(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new InvalidOperationException("The job manager address (JobManagerUrl) is not configured.");

            Uri address;
            // Trimming lets a config value with stray spaces parse; the error message still shows
            // the untrimmed value.
            if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out address))
                throw new ArgumentException("The job manager address is not an absolute URL: " + url, nameof(url));

            return new ChannelFactory<IJobManager>(CreateBinding(address), new EndpointAddress(address));
        }

        /// <summary>The binding for the scheme of <paramref name="address"/>.</summary>
        public static Binding CreateBinding(Uri address)
        {
            switch (address.Scheme.ToLowerInvariant())
            {
                case "net.tcp":
                    return new NetTcpBinding(SecurityMode.Transport)
                    {
                        MaxReceivedMessageSize = MaxMessageSize,
                        ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max,
                    };
                case "net.pipe":
                    return new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport)
                    {
                        MaxReceivedMessageSize = MaxMessageSize,
                        ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max,
                    };
                case "http":
                    // Plain http sends messages with no security, while https uses transport
                    // security, so the scheme alone decides encryption on HTTP.
                    return new BasicHttpBinding(BasicHttpSecurityMode.None)
                    {
                        MaxReceivedMessageSize = MaxMessageSize,
                        ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max,
                    };
                case "https":
                    return new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                    {
                        MaxReceivedMessageSize = MaxMessageSize,
                        ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max,
                    };
                // Any other scheme, such as "ftp", ends here, so CreateChannelFactory throws
                // before it creates a factory.
                default:
                    throw new NotSupportedException("Unsupported job manager address scheme: " + address.Scheme);
            }
        }
    }
}

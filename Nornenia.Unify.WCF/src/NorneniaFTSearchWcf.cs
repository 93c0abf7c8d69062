/*
 * Creates client proxies for the full-text search service, choosing binding and address from one
 * configured URL. The URL is read once from the applicationSettings section, falls back to a
 * net.tcp default when missing or empty, and is cached in a static field shared by all instances.
 * NewProxy calls Proxy and then subscribes WcfProxy_Faulted to the new client's Faulted event.
 */
using Nornenia.Unify.Common;
using log4net;
using System.ServiceModel;
using System;
using System.Reflection;
using workplace.searchboxmodule.NorneniaFTSearchService;
using System.ServiceModel.Channels;
using System.Net;
using System.Xml;
using System.Configuration;

namespace Nornenia.Unify.WCF
{
    public class NorneniaFTSearchWcf : WcfProxy
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared cache for Url; null until the first read, after which configuration is never read
        /// again.
        /// </summary>
        private static string _url;
        private string Url
        {
            get
            {
                if (_url == null)
                {
                    var hash = ConfigurationManager.GetSection("applicationSettings") as System.Collections.Hashtable;
                    string url = hash["Nornenia.Unify.WCF_NorneniaFTSearchService_NorneniaFTSearch"] as string;

                    if (string.IsNullOrEmpty(url))
                        url = "net.tcp://{serverName}:9009/NorneniaFTSearchWcf";

                    url = url.TrimEnd('/');

                    _url = url;
                }

                return _url;
            }
        }

        public NorneniaFTSearchClient NewProxy
        {
            get
            {
                // Every call returns a new client with its own Faulted subscription.
                NorneniaFTSearchClient proxy = Proxy();

                proxy.Faulted += WcfProxy_Faulted;
                return proxy;
            }
        }

        protected CustomBinding CreateCustomBinding()
        {

            // All four timeouts are set to 60 seconds.
            CustomBinding binding = new CustomBinding();
            binding.SendTimeout = TimeSpan.FromSeconds(60);
            binding.OpenTimeout = TimeSpan.FromSeconds(60);
            binding.CloseTimeout = TimeSpan.FromSeconds(60);
            binding.ReceiveTimeout = TimeSpan.FromSeconds(60);

            BinaryMessageEncodingBindingElement messageElement = new BinaryMessageEncodingBindingElement();
            // Name-table and per-read quotas are raised to Int32.MaxValue; the other quotas keep
            // their defaults.
            messageElement.ReaderQuotas = new XmlDictionaryReaderQuotas();
            messageElement.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue;
            messageElement.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;
            binding.Elements.Add(messageElement);

            HttpTransportBindingElement httpElement = new HttpTransportBindingElement();
            httpElement.AuthenticationScheme = AuthenticationSchemes.Negotiate;
            httpElement.MaxReceivedMessageSize = Int32.MaxValue;
            httpElement.MaxBufferSize = Int32.MaxValue;
            binding.Elements.Add(httpElement);

            return binding;
        }

        private NorneniaFTSearchClient Proxy()
        {
            NorneniaFTSearchClient proxy;
            string url = Url;
            // HTTP(S) URLs keep the client's default binding, and only the address is replaced
            // with the URL plus the service path.
            if (url.StartsWith("https://") || url.StartsWith("http://"))
            {
                proxy = new NorneniaFTSearchClient();
                Uri uri = new Uri(url + "/NorneniaFTSearchWcf");
                proxy.Endpoint.Address = new EndpointAddress(uri);
            }
            else if (url.StartsWith("net.tcp://"))
            {
                // net.tcp URLs are used exactly as configured, with no path appended.
                proxy = new NorneniaFTSearchClient(new NetTcpBinding(), new EndpointAddress(url));
            }
            else
            {
                // Any other value goes to the client's string constructor.
                proxy = new NorneniaFTSearchClient(Url);
            }



            Log.Debug(() => $"Creating proxy");
            return proxy;
        }
    }
}

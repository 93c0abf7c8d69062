/*
 * Checks that NorneniaFTSearchWcf builds its proxy for the net.tcp address held in its private
 * static _url field. The test swaps that field by reflection and restores it afterwards.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Nornenia.Unify.WCF;
using Xunit;

namespace UnifySearch.Tests
{
    public class NorneniaFTSearchWcfTests
    {
        [Fact]
        public void TcpUrlBecomesTheAddressOfTheProxy()
        {
            // A listener on the port, so that a channel that connects on creation finds a peer.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port; LocalEndpoint then gives the chosen port
            // for the URL.
            listener.Start();
            string url = "net.tcp://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/NorneniaFTSearchWcf";
            FieldInfo urlField = typeof(NorneniaFTSearchWcf).GetField("_url", BindingFlags.NonPublic | BindingFlags.Static);
            object oldUrl = urlField.GetValue(null);
            urlField.SetValue(null, url);
            try
            {
                var proxy = new NorneniaFTSearchWcf().NewProxy;

                Assert.Equal(new Uri(url), proxy.Endpoint.Address.Uri);
                proxy.Abort();
            }
            finally
            {
                // The shared static field is restored even when the assertion fails, so later
                // tests see the original address.
                urlField.SetValue(null, oldUrl);
                listener.Stop();
            }
        }
    }
}

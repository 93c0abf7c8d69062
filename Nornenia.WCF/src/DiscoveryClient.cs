using System;
using System.Net.Http;
using System.Threading.Tasks;
using IdentityModel.Client;

namespace Nornenia.WCF
{
    /// <summary>
    /// Reads the OpenID discovery document of the identity server (AuthHelper checks bearer tokens
    /// against its issuer and signing keys). IdentityModel 4 replaced its DiscoveryClient class by
    /// HttpClient.GetDiscoveryDocumentAsync and DiscoveryResponse by DiscoveryDocumentResponse
    /// (see the global using of DiscoveryResponse); this keeps the call the code makes.
    /// </summary>
    public partial class DiscoveryClient
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly string _authority;

        public DiscoveryClient(string authority)
        {
            _authority = authority;
        }

        public Task<DiscoveryDocumentResponse> GetAsync()
        {
            return Http.GetDiscoveryDocumentAsync(_authority);
        }
    }
}

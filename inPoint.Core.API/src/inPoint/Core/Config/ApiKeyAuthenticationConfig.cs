/*
 * Holds one API-key login entry: an on/off flag, the key, the user name, an impersonation flag and
 * the client IP addresses it may come from.
 */
using System.Collections.Generic;
using System.Net;
using System.Linq;

namespace inPoint.Core.Config;

public class ApiKeyAuthenticationConfig
{
    private List<string> ipAddresses = [];

    public ApiKeyAuthenticationConfig()
    {
    }

    public bool enabled { get; set; }

    public string apiKey { get; set; }

    public string userName { get; set; }

    internal List<IPAddress> ParsedIPs { get; set; } = [];

    public List<string> IPAddresses
    {
        get => this.ipAddresses;
        // The setter also rebuilds ParsedIPs with IPAddress.Parse, so a bad address throws. Adding
        // items to the returned list later leaves ParsedIPs unchanged.
        set
        {
            this.ipAddresses = value;
            this.ParsedIPs = value.Select<string, IPAddress>(ip => IPAddress.Parse(ip)).ToList();
        }
    }

    public bool allowImpersonation { get; set; }
}

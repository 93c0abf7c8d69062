/*
 * Holds one basic-auth login entry: an on/off flag, the user name, the password, an impersonation
 * flag and the client IP addresses it may come from.
 */
using System.Collections.Generic;
using System.Net;
using System.Linq;

namespace inPoint.Core.Config;

public class BasicAuthenticationConfig
{
    private List<string> ipAddresses = [];

    public BasicAuthenticationConfig()
    {
    }

    public bool enabled { get; set; }

    public string userName { get; set; }

    public string password { get; set; }

    internal List<IPAddress> ParsedIPs { get; set; } = [];

    public List<string> IPAddresses
    {
        get => this.ipAddresses;
        // The setter also rebuilds ParsedIPs with IPAddress.Parse, so a bad address throws.
        // Changing the returned list later leaves ParsedIPs unchanged.
        set
        {
            this.ipAddresses = value;
            this.ParsedIPs = value.Select<string, IPAddress>(ip => IPAddress.Parse(ip)).ToList();
        }
    }

    public bool allowImpersonation { get; set; }
}

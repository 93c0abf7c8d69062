/*
 * Firewall settings: whether requests arrive through a proxy, the proxy addresses and ranges, and
 * the access rules.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace inPoint.Core.Config;

[ExcludeFromCodeCoverage]
public class FirewallConfig
{
    public FirewallConfig()
    {
    }

    /// <summary>
    /// All three lists start empty, so code that reads them never meets null unless a null is
    /// assigned.
    /// </summary>
    public bool UseProxy { get; set; }

    public List<string> ProxyIPs { get; set; } = [];

    public List<string> ProxyIPRanges { get; set; } = [];

    public List<FirewallConfigRule> Rules { get; set; } = [];
}

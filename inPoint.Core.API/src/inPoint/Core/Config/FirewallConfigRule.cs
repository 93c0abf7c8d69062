/*
 * One firewall rule: the paths it covers, whether localhost may pass, and the allowed IPs and IP
 * ranges.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace inPoint.Core.Config;

[ExcludeFromCodeCoverage]
public class FirewallConfigRule
{
    public FirewallConfigRule()
    {
    }

    public List<string> Paths { get; set; } = [];

    public bool AllowLocalhost { get; set; }

    public List<string> AllowIPs { get; set; } = [];

    public List<string> AllowIPRanges { get; set; } = [];
}

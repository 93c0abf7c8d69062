/*
 * Builds the ASP.NET Core firewall middleware from configured rules and compares IP addresses byte
 * by byte. UseFirewall starts from an engine that denies all access. For each rule and each of its
 * paths, it chains on exceptions for localhost, listed addresses and CIDR ranges, then registers
 * the final engine with the app. A missing configuration leaves only localhost access to the root
 * path. MatchesAnyIPAddress checks a remote address against an allowed list through AddressEquals,
 * which turns an IPv4-mapped IPv6 remote address into plain IPv4 before comparing raw bytes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Firewall;
using inPoint.Core.API;
using inPoint.Core.Config;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace inPoint.Core.Shared
{

    /// <summary>
    ///     Contains all available extensions
    /// </summary>
    public static class FirewallExtension
    {
        /// <summary>
        ///     Apply firewall rules based on the provided configuration
        /// </summary>
        /// <param name="app">Provided application</param>
        /// <param name="firewallConfig">Provided configuration</param>
        /// <returns>Application to use firewall</returns>
        public static IApplicationBuilder UseFirewall(this IApplicationBuilder app, FirewallConfig firewallConfig)
        {
            // Each Except call below returns an engine that is reassigned to this variable, so
            // exceptions pile up on this deny-all base in rule and path order.
            var firewallRulesEngine = FirewallRulesEngine.DenyAllAccess();
            var logger = app.ApplicationServices.GetService<ILogger<Startup>>();
            if (firewallConfig == null)
            {
                logger.LogWarning("{0}", "Firewall firewallConfig is missing, setting default: Deny all access");
                // Only allow from localhost
                firewallRulesEngine = firewallRulesEngine.ExceptFromLocalhost("/");
            }
            else
            {
                foreach (var firewallRule in firewallConfig.Rules)
                {
                    if (firewallRule.Paths.Count == 0)
                    {
                        // A rule with no paths applies to the root path, and this default is
                        // written into the configuration's own list, so it is still there after
                        // the call.
                        firewallRule.Paths.Add("/");
                    }
                    foreach (var path in firewallRule.Paths)
                    {
                        if (firewallRule.AllowLocalhost)
                        {
                            logger.LogInformation("{0} Added localhost rule for {1}", "Firewall :", path);
                            firewallRulesEngine = firewallRulesEngine.ExceptFromLocalhost(path);
                        }

                        if (firewallRule.AllowIPs.Count > 0)
                        {
                            // IPAddress.Parse throws on a malformed entry, so one bad address ends
                            // UseFirewall before any middleware is registered.
                            var clientAdresses = firewallRule.AllowIPs.Select(IPAddress.Parse).ToList();
                            logger.LogInformation("{0} Added IP {1} for {2}", "Firewall :",
                                string.Join(", ", firewallRule.AllowIPs), path);
                            firewallRulesEngine = firewallRulesEngine.ExceptFromIPAddresses(clientAdresses, path);
                        }

                        if (firewallRule.AllowIPRanges.Count > 0)
                        {
                            var clientCIDRs = firewallRule.AllowIPRanges.Select(CIDRNotation.Parse).ToList();
                            logger.LogInformation("{0} Added IP range {1} for {2}", "Firewall :",
                                string.Join(", ", firewallRule.AllowIPRanges), path);
                            firewallRulesEngine =
                                firewallRulesEngine.ExceptFromIPAddressRanges(clientCIDRs, path);
                        }
                    }
                }
            }

            return app.UseFirewall(firewallRulesEngine);
        }

        public static bool MatchesAnyIPAddress(List<IPAddress> allowed, IPAddress remoteIpAddress)
        {
            // A null or empty list matches nothing and returns false.
            if (allowed != null && allowed.Count > 0)
                foreach (var ipAddress in allowed)
                    if (ipAddress.AddressEquals(remoteIpAddress))
                        return true;
            return false;
        }

        internal static byte[] MapToIPv4OrReturnNull(this IPAddress ipAddress)
        {
            return ipAddress.IsIPv4MappedToIPv6
                ? ipAddress.MapToIPv4().GetAddressBytes()
                : ipAddress.GetAddressBytes();
        }

        internal static bool AddressEquals(this IPAddress ipAddress, IPAddress other)
        {
            return AddressEquals(ipAddress.GetAddressBytes(), other.MapToIPv4OrReturnNull());
        }

        internal static bool AddressEquals(this byte[] ipBytesx, byte[] ipBytesy)
        {
            if (ipBytesx == null && ipBytesy == null) return true;
            if (ipBytesx == null) return false;
            if (ipBytesy == null) return false;
            if (ipBytesx.Length != ipBytesy.Length) return false;
            for (var i = 0; i < ipBytesx.Length; i++)
                if (ipBytesx[i] != ipBytesy[i])
                    return false;
            return true;
        }
    }

}

// Stand-in for the Firewall middleware package (not served here). A request passes when one of the
// rules added to the engine allows its client address under the rule's path; all others get 403.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Firewall
{
    public class FirewallRulesEngine
    {
        private readonly List<Func<IPAddress, PathString, bool>> allowRules = new List<Func<IPAddress, PathString, bool>>();

        private FirewallRulesEngine()
        {
        }

        public static FirewallRulesEngine DenyAllAccess()
        {
            return new FirewallRulesEngine();
        }

        public FirewallRulesEngine ExceptFromLocalhost(string path)
        {
            return Except(path, ip => IPAddress.IsLoopback(ip));
        }

        public FirewallRulesEngine ExceptFromIPAddresses(IList<IPAddress> addresses, string path)
        {
            return Except(path, ip => addresses.Any(a => a.Equals(ip)));
        }

        public FirewallRulesEngine ExceptFromIPAddressRanges(IList<CIDRNotation> ranges, string path)
        {
            return Except(path, ip => ranges.Any(r => r.Contains(ip)));
        }

        internal bool IsAllowed(IPAddress remote, PathString requestPath)
        {
            if (remote != null && remote.IsIPv4MappedToIPv6)
                remote = remote.MapToIPv4();
            return remote != null && allowRules.Any(rule => rule(remote, requestPath));
        }

        private FirewallRulesEngine Except(string path, Func<IPAddress, bool> allows)
        {
            var rulePath = new PathString(path == "/" ? "" : path.TrimEnd('/'));
            allowRules.Add((ip, requestPath) => requestPath.StartsWithSegments(rulePath) && allows(ip));
            return this;
        }
    }

    /// <summary>An address range written as address/prefix length, e.g. 10.0.0.0/8.</summary>
    public class CIDRNotation
    {
        private readonly byte[] network;
        private readonly int prefixLength;

        private CIDRNotation(byte[] network, int prefixLength)
        {
            this.network = network;
            this.prefixLength = prefixLength;
        }

        public static CIDRNotation Parse(string text)
        {
            string[] parts = text.Split('/');
            byte[] address = IPAddress.Parse(parts[0]).GetAddressBytes();
            int length = parts.Length > 1 ? int.Parse(parts[1]) : address.Length * 8;
            if (parts.Length > 2 || length < 0 || length > address.Length * 8)
                throw new FormatException("Not an address range: " + text);
            return new CIDRNotation(address, length);
        }

        public bool Contains(IPAddress address)
        {
            byte[] bytes = address.GetAddressBytes();
            if (bytes.Length != network.Length)
                return false;
            for (int bit = 0; bit < prefixLength; bit++)
            {
                int mask = 0x80 >> (bit % 8);
                if ((bytes[bit / 8] & mask) != (network[bit / 8] & mask))
                    return false;
            }
            return true;
        }
    }

    public static class FirewallMiddlewareExtensions
    {
        public static IApplicationBuilder UseFirewall(this IApplicationBuilder app, FirewallRulesEngine rules)
        {
            return app.Use(next => context =>
            {
                if (rules.IsAllowed(context.Connection.RemoteIpAddress, context.Request.Path))
                    return next(context);
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                return Task.CompletedTask;
            });
        }
    }
}

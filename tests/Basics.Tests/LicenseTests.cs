/*
 * Checks NorneniaLicense.ComputerCheck, which matches an address or a host name against a
 * semicolon-separated list of single addresses and from-to ranges, for both IPv4 and IPv6.
 */
using System;
using Nornenia.License;
using Xunit;

namespace Basics.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void ComputerCheckMatchesAddressesAndRanges()
        {
            Assert.True(NorneniaLicense.ComputerCheck("10.0.0.1;192.168.1.10-192.168.1.20", "192.168.1.15"));
            // The trailing semicolon leaves an empty entry, which does not stop the match.
            Assert.True(NorneniaLicense.ComputerCheck("10.0.0.1;", "10.0.0.1"));
            Assert.False(NorneniaLicense.ComputerCheck("10.0.0.1;192.168.1.10-192.168.1.20", "192.168.1.21"));
            // A range with its ends swapped matches nothing; an entry of three parts is skipped.
            Assert.False(NorneniaLicense.ComputerCheck("192.168.1.20-192.168.1.10", "192.168.1.15"));
            Assert.False(NorneniaLicense.ComputerCheck("10.0.0.1-10.0.0.5-10.0.0.9", "10.0.0.2"));
            Assert.True(NorneniaLicense.ComputerCheck("::1-::5", "::3"));
        }

        [Fact]
        public void ComputerCheckResolvesHostNames()
        {
            // The host name is resolved first, so this needs "localhost" to resolve to 127.0.0.1.
            Assert.True(NorneniaLicense.ComputerCheck("127.0.0.1", "localhost"));
        }

        [Fact]
        public void ComputerCheckRejectsBadEntries()
        {
            // An entry that is not an address throws FormatException, and a range whose two ends
            // are of different address families throws ArgumentException.
            Assert.Throws<FormatException>(() => NorneniaLicense.ComputerCheck("bogus", "10.0.0.1"));
            Assert.Throws<ArgumentException>(() => NorneniaLicense.ComputerCheck("10.0.0.1-::1", "10.0.0.1"));
        }
    }
}

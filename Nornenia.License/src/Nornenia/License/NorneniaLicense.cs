/*
 * Holds a license's contents (customer details, creation and expiration dates, an
 * allowed-computers list and a map of named modules) and decides whether the license may be used
 * on this machine. Values are assigned through internal setters, so only this assembly fills them
 * in. IsAllowed combines a date check with a computer check. The computer check collects this
 * machine's non-loopback IPv4 and IPv6 addresses and tests them against the ';'-separated entries
 * through IpAddressRange. ComputerCheck runs the same range test for any host name or address.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using Internal;

namespace Nornenia.License
{
    public class NorneniaLicense : System.ComponentModel.License
    {
        internal NorneniaReadOnlyDictionary<string, NorneniaLicenseModule> moduleMap;
        private string licenseFile;
        private string customerName;
        private string customerId;
        private string customerProject;
        private DateTime expirationDate;
        private string allowedComputers;
        private DateTime creationDate;
        private string creator;
        private string notes;

        public NorneniaLicense() { }

        public string LicenseFile { get { return licenseFile; } internal set { licenseFile = value; } }
        public string CustomerName { get { return customerName; } internal set { customerName = value; } }
        public string CustomerId { get { return customerId; } internal set { customerId = value; } }
        public string CustomerProject { get { return customerProject; } internal set { customerProject = value; } }
        public DateTime ExpirationDate { get { return expirationDate; } internal set { expirationDate = value; } }
        public string AllowedComputers { get { return allowedComputers; } internal set { allowedComputers = value; } }
        public DateTime CreationDate { get { return creationDate; } internal set { creationDate = value; } }
        public string Creator { get { return creator; } internal set { creator = value; } }
        public string Notes { get { return notes; } internal set { notes = value; } }

        public bool IsAllowedDate
        {
            get
            {
                // The expiration must lie after both the process start time and the current time,
                // so a license that had expired before the process started fails even if
                // DateTime.Now reports an earlier time.
                if (ExpirationDate <= Process.GetCurrentProcess().StartTime)
                    return false;
                return ExpirationDate > DateTime.Now;
            }
        }
        public bool IsAllowedComputer
        {
            get
            {
                // A null or empty list places no restriction on the computer.
                if (string.IsNullOrEmpty(AllowedComputers))
                    return true;

                List<IPAddress> addresses = new List<IPAddress>();
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    UnicastIPAddressInformationCollection uniCast = ni.GetIPProperties().UnicastAddresses;
                    foreach (UnicastIPAddressInformation uni in uniCast)
                        if (uni.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ||
                            uni.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                            if (!IPAddress.IsLoopback(uni.Address))
                                addresses.Add(uni.Address);
                }
                // Empty segments, such as one left by a trailing ';', are dropped before parsing.
                string[] checks = AllowedComputers.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                return IsAllowedComputerInRange(addresses, checks);
            }
        }

        /// <summary>
        /// The non-short-circuit &amp; evaluates both properties, so network interfaces are
        /// enumerated even when the date check already fails.
        /// </summary>
        public bool IsAllowed { get { return IsAllowedDate & IsAllowedComputer; } }
        /// <summary>
        /// Unlike IsAllowedComputer, an empty allowedComputers produces no entries and therefore
        /// returns false here.
        /// </summary>
        public static bool ComputerCheck(string allowedComputers, string computerNameOrIp)
        {
            string[] checks = allowedComputers.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<IPAddress> addresses;

            IPAddress adrNum;
            if (IPAddress.TryParse(computerNameOrIp, out adrNum))
            {
                addresses = new List<IPAddress>(1);
                addresses.Add(adrNum);
            }
            else
            {
                // Input that does not parse as an address is treated as a host name and resolved
                // through DNS, and every returned address is tested; resolution failures surface
                // as exceptions from Dns.GetHostEntry.
                var me = Dns.GetHostEntry(computerNameOrIp);
                addresses = new List<IPAddress>(me.AddressList);
            }

            return IsAllowedComputerInRange(addresses, checks);
        }
        private static bool IsAllowedComputerInRange(List<IPAddress> from, string[] check)
        {
            foreach (string checkStr in check)
            {
                string[] range = checkStr.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                IpAddressRange ipaddrRange;
                if (range.Length == 1)
                {
                    ipaddrRange = new IpAddressRange(IPAddress.Parse(range[0]), IPAddress.Parse(range[0]));
                }
                else if (range.Length == 2)
                {
                    ipaddrRange = new IpAddressRange(IPAddress.Parse(range[0]), IPAddress.Parse(range[1]));
                }
                else
                {
                    continue;
                }

                // The first entry that contains any of the addresses decides the result; if no
                // entry matches, the method returns false.
                if (ipaddrRange.ContainsAnyAddress(from))
                    return true;
            }

            return false;
        }


        public IDictionary<string, NorneniaLicenseModule> Modules { get { return moduleMap; } }
        public NorneniaLicenseModule FindModule(string name)
        {
            NorneniaLicenseModule mod = null;
            // A missing module name yields null rather than an exception.
            if (moduleMap.TryGetValue(name, out mod))
                return mod;
            return null;
        }

        #region License

        public override void Dispose()
        {
        }

        public override string LicenseKey
        {
            get { return LicenseFile; }
        }

        #endregion License
    }
}

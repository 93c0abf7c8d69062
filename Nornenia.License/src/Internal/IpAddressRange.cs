/*
 * Represents an inclusive range of IP addresses of a single family. The bounds are kept as byte
 * arrays, and a candidate address is compared against them byte by byte, most significant byte
 * first.
 */
namespace Internal
{
    internal class IpAddressRange
    {
        private readonly System.Net.Sockets.AddressFamily addressFamily;
        private readonly byte[] lowerBytes;
        private readonly byte[] upperBytes;
        public IpAddressRange(System.Net.IPAddress lower, System.Net.IPAddress upper)
        {
            if (lower.AddressFamily != upper.AddressFamily)
            {
                throw new System.ArgumentException(string.Format("Address family of {0} differs from {1}.",
                    lower,
                    upper));
            }

            addressFamily = lower.AddressFamily;
            lowerBytes = lower.GetAddressBytes();
            upperBytes = upper.GetAddressBytes();
        }

        public bool ContainsAnyAddress(System.Collections.Generic.IEnumerable<System.Net.IPAddress> addresses)
        {
            foreach (System.Net.IPAddress address in addresses)
            {
                if (ContainsAddress(address))
                    return true;
            }
            return false;
        }

        public bool ContainsAddress(System.Net.IPAddress address)
        {
            // An address of another family is reported as outside the range rather than throwing,
            // so ContainsAnyAddress can be given a mixed IPv4 and IPv6 list.
            if (address.AddressFamily != addressFamily)
                return false;

            byte[] ba = address.GetAddressBytes();
            bool isMore = true;
            bool isLess = true;

            for (int i = 0; i < lowerBytes.Length && (isMore || isLess); i++)
            {
                if ((isMore && ba[i] < lowerBytes[i]) ||
                    (isLess && ba[i] > upperBytes[i]))
                    return false;

                isMore &= (ba[i] == lowerBytes[i]);
                isLess &= (ba[i] == upperBytes[i]);
            }

            return true;
        }
    }
}

using System;
using System.IO;

namespace A
{
    /// <summary>
    /// Would turn an embedded, encoded resource (an assembly) back into its bytes
    /// (<c>ResourceDecoder.Decode(97, resourceStream)</c>). The decoding is not part of the project,
    /// so nothing is decoded: every call fails with a clear exception.
    /// </summary>
    public static partial class ResourceDecoder
    {
        public const string NotAvailableMessage = "hidden resource decoder not available";

        public static byte[] Decode(int key, Stream resource)
        {
            throw new NotSupportedException(NotAvailableMessage + " (ResourceDecoder key " + key + ")");
        }
    }
}

using System.Net;
using System.Net.Sockets;

namespace Nornenia.Utils
{
    public static partial class Helper
    {
        /// <summary>Whether a TCP listener can bind the port on the loopback address now.</summary>
        public static bool PortIsFree(int port)
        {
            TcpListener listener = null;
            try
            {
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
            finally
            {
                listener?.Stop();
            }
        }
    }
}

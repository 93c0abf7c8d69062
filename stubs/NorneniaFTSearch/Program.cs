// Stand-in for the outside fulltext search service NorneniaFTSearch (see Contract.cs): a WCF service over
// HTTP (BasicHttpBinding) at http://HOST:PORT/NorneniaFTSearch.asmx, the address that the search box module builds from
// the configured server base (ConfigurationFileManager.NorneniaFTSearch + "/NorneniaFTSearch.asmx").
// The client needs an endpoint named for the contract "NorneniaFTSearchService.NorneniaFTSearch" in the
// host's configuration, e.g.
//   <system.serviceModel><client><endpoint binding="basicHttpBinding"
//       contract="NorneniaFTSearchService.NorneniaFTSearch" address="http://127.0.0.1:9009/NorneniaFTSearch.asmx"/></client></system.serviceModel>
//
// Start: mono NorneniaFTSearch.Stub.exe [--port 9009] [--host 127.0.0.1] [--elastic http://127.0.0.1:9200];
// it prints "Server running OK <url>".
using System;
using System.ServiceModel;
using System.Threading;

namespace NorneniaFTSearch.Stub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string host = "127.0.0.1";
            int port = 9009;
            string elastic = "http://127.0.0.1:9200";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--host": host = args[i + 1]; break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--elastic": elastic = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("usage: NorneniaFTSearch.Stub.exe [--port 9009] [--host 127.0.0.1] [--elastic http://127.0.0.1:9200]");
                        return 2;
                }
            }

            using (ServiceHost serviceHost = Start(host, port, new FtDocuments(elastic)))
            {
                Console.WriteLine("Server running OK " + serviceHost.BaseAddresses[0] + "NorneniaFTSearch.asmx");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        /// <summary>Opens the service on http://host:port/NorneniaFTSearch.asmx.</summary>
        public static ServiceHost Start(string host, int port, FtDocuments documents)
        {
            ServiceHost serviceHost = new ServiceHost(new NorneniaFTSearchService(documents), new Uri("http://" + host + ":" + port + "/"));
            BasicHttpBinding binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            serviceHost.AddServiceEndpoint(typeof(INorneniaFTSearch), binding, "NorneniaFTSearch.asmx");
            serviceHost.Open();
            return serviceHost;
        }
    }
}

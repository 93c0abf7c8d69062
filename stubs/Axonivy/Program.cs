// Stand-in for the Axonivy workflow engine (an outside Java server) that UnifyWcf reaches over SOAP 1.1:
//   <base>/HSService, <base>/IvyHSService      HSService (http://addon.vendor.example/)
//   <base>/TaskService                         TaskService (http://addon.ws.ivy.ch/)
//   <base>/IvyProcessStartService              ProcessStartService (http://addon.ws.ivy.ch/)
// The operation is taken from the first element of the SOAP body, whatever the path. Tasks, processes and
// web-service starts come from a JSON data file; started workflows are kept in memory, logged, and become
// open tasks of the starting user.
// Start: mono Axonivy.Stub.exe --port 8090 [--data engine.json] [--log requests.log]   (prints "Server running OK http://127.0.0.1:8090/")
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Axonivy.Stub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8090;
            string dataFile = null;
            string logFile = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
                else if (args[i] == "--data" && i + 1 < args.Length) dataFile = args[++i];
                else if (args[i] == "--log" && i + 1 < args.Length) logFile = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: Axonivy.Stub.exe [--port N] [--data engine.json] [--log requests.log]");
                    return 2;
                }
            }
            EngineData data = dataFile == null ? new EngineData() : EngineData.Load(dataFile);
            using (var server = new EngineServer(data, "http://127.0.0.1:" + port + "/"))
            {
                server.LogFile = logFile;
                server.Start();
                Console.WriteLine("Server running OK " + server.Prefix);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}

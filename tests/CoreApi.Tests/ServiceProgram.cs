using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The host test changes the working directory (log4net.config is read from it), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoreApi.Tests
{
    /// <summary>
    /// The output folder of inPoint.Core.API (the program with its exe.config, appsettings.json, log4net.config,
    /// inPoint.Core.config and plugins/): the same bin.&lt;slot&gt; as this test assembly's, else
    /// bin.$BUILD_SLOT, else bin.
    /// </summary>
    internal static class ServiceProgram
    {
        public const string ExeName = "inPoint.Core.API.Service.exe";

        public static readonly string Folder = FindFolder();

        private static string FindFolder()
        {
            // CodeBase, not Location: the runner may shadow-copy the test assembly.
            string own = Path.GetDirectoryName(new Uri(typeof(ServiceProgram).Assembly.CodeBase).LocalPath);
            string root = Path.GetFullPath(Path.Combine(own, "..", "..", "..", ".."));
            string slot = Environment.GetEnvironmentVariable("BUILD_SLOT");
            foreach (string bin in new[] { Path.GetFileName(Path.GetDirectoryName(own)), "bin." + slot, "bin" })
            {
                string folder = Path.Combine(root, "inPoint.Core.API", bin, "Release");
                if (File.Exists(Path.Combine(folder, ExeName)))
                    return folder;
            }
            throw new DirectoryNotFoundException("inPoint.Core.API output folder not found under " + root);
        }

        /// <summary>Runs the exe under mono in its folder; returns the exit code and the console output.</summary>
        public static int Run(string arguments, out string output)
        {
            var info = new ProcessStartInfo("mono", ExeName + " " + arguments)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process p = Process.Start(info))
            {
                var err = p.StandardError.ReadToEndAsync();
                output = p.StandardOutput.ReadToEnd() + err.Result;
                if (!p.WaitForExit(180000))
                {
                    p.Kill();
                    throw new TimeoutException(ExeName + " " + arguments);
                }
                return p.ExitCode;
            }
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}

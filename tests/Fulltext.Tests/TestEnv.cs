/*
 * Provides shared helpers for the fulltext tests: unique temporary folders, free ports, a
 * configuration file with one indexer and one converter set, and starting helper programs under
 * Mono. Programs are looked for in the test output folder. Processes start with redirected output
 * so WaitForLine can watch for a ready line. ElasticFixture combines these to start the search
 * server on a free port for a test class and kill it when the class is done.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Fulltext.Tests
{
    /// <summary>Files, ports, configuration and helper programs for the tests.</summary>
    internal static class TestEnv
    {
        /// <summary>
        /// Helper executables are expected in this folder, next to the test assemblies.
        /// </summary>
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// An environment variable, when set, replaces the default local PostgreSQL connection.
        /// </summary>
        public static string ConnectionString =>
            Environment.GetEnvironmentVariable("NORNENIA_TEST_DB")
            ?? "Host=127.0.0.1;Port=5432;Database=nornenia;Username=nornenia;Password=nornenia";

        public static string NewTempDir()
        {
            // The GUID in the name keeps the folders of separate tests apart.
            string dir = Path.Combine(Path.GetTempPath(), "ft-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the system choose a free port, which is read back before the
            // listener is stopped.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>A free port below 32768 (the PdfBox converter reads its ports as Int16).</summary>
        public static int FreeShortPort()
        {
            var random = new Random();
            for (int i = 0; i < 100; i++)
            {
                // Random.Next excludes its upper bound, so ports fall in 20000 to 31999. Up to 100
                // ports are tried before giving up.
                int port = random.Next(20000, 32000);
                if (Nornenia.Utils.Helper.PortIsFree(port))
                    return port;
            }
            throw new InvalidOperationException("no free port");
        }

        /// <summary>A configuration file with the fulltext section (converters, one indexer) and the archive section.</summary>
        public static string WriteConfig(string tempDir, string indexUrl, string indexName)
        {
            string file = Path.Combine(tempDir, "fulltext.config");
            // In the default converter set, .txt and .log map to the Text filter, .zip to Zip and
            // .xml to XmlClean. The single indexer, named test, runs one worker, and archive 1
            // uses the test connection string.
            File.WriteAllText(file, $@"<?xml version=""1.0""?>
<configuration>
  <configSections>
    <section name=""inPoint.Fulltext"" type=""inPoint.Fulltext.Config.FulltextIndexer, inPoint.Fulltext""/>
    <section name=""NorneniaConfigSection"" type=""Nornenia.Archive.NorneniaConfigSection, Nornenia""/>
  </configSections>
  <inPoint.Fulltext tempDir=""{tempDir}"">
    <indexer>
      <add name=""test"" indexName=""{indexName}"" indexUrl=""{indexUrl}"" maxWorker=""1"" timeResolution=""Day"">
        <schedulers/>
        <source><add converter=""default""/></source>
      </add>
    </indexer>
    <namedConverter>
      <add name=""default"">
        <converter>
          <add fileTypes="".txt;.log"" filterType=""Text""/>
          <add fileTypes="".zip"" filterType=""Zip""/>
          <add fileTypes="".xml"" filterType=""XmlClean""/>
        </converter>
      </add>
    </namedConverter>
  </inPoint.Fulltext>
  <NorneniaConfigSection defaultArchive=""1"">
    <archives>
      <add id=""1"" name=""test"" dbType=""PostgreSql"" dbScheme=""nornenia"" connectionString=""{ConnectionString}""/>
    </archives>
  </NorneniaConfigSection>
</configuration>");
            return file;
        }

        /// <summary>Starts a program under Mono with redirected output.</summary>
        public static Process StartMono(string exe, string arguments, bool redirectInput = false)
        {
            // The program path is quoted so folders with spaces still work, and the arguments
            // follow unchanged.
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = redirectInput,
                WorkingDirectory = Dir,
            };
            return Process.Start(psi);
        }

        /// <summary>Waits for a line containing the text on the process's output; false if it ends first.</summary>
        public static bool WaitForLine(Process p, string text, TimeSpan timeout)
        {
            // One deadline covers all the reads, so each wait gets only the time that is left.
            DateTime end = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < end)
            {
                var task = p.StandardOutput.ReadLineAsync();
                // The method returns false when a read does not finish in time or a null line
                // marks the end of the output.
                if (!task.Wait(end - DateTime.UtcNow) || task.Result == null)
                    return false;
                if (task.Result.Contains(text))
                    return true;
            }
            return false;
        }
    }

    /// <summary>The Elasticsearch stand-in (stubs/Elasticsearch) on a free port, for one test class.</summary>
    public sealed class ElasticFixture : IDisposable
    {
        private readonly Process process;

        public ElasticFixture()
        {
            int port = TestEnv.FreePort();
            LogFile = Path.Combine(Path.GetTempPath(), "elastic-stub-" + port + ".log");
            // The port in the log file name keeps the logs of separate fixtures apart.
            process = TestEnv.StartMono(Path.Combine(TestEnv.Dir, "ElasticStub.exe"), "--port " + port + " --log \"" + LogFile + "\"");
            if (!TestEnv.WaitForLine(process, "Server running OK", TimeSpan.FromSeconds(30)))
                throw new InvalidOperationException("The Elasticsearch stand-in did not start: " + process.StandardError.ReadToEnd());
            Url = "http://127.0.0.1:" + port;
        }

        public string Url { get; }

        /// <summary>The stand-in's request log (method, path and body of each request).</summary>
        public string LogFile { get; }

        public void Dispose()
        {
            // Kill throws if the process has already exited, and that is ignored so Dispose still
            // runs.
            try { process.Kill(); } catch (Exception) { }
            process.Dispose();
        }
    }
}

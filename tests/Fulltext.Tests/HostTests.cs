/*
 * Runs the converter host program under Mono and checks the exit codes it gives for bad arguments
 * and that it serves Extract over HTTP. Run waits for the program to end and hands back its
 * output. The HTTP test keeps the process running, calls it through a WCF channel, and then ends
 * it by writing exit to its input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using inPoint.Fulltext.API.FileToText;
using Xunit;

namespace Fulltext.Tests
{
    /// <summary>The converter host program FileToTextHostCmd (inPoint.Fulltext.exe) run under Mono.</summary>
    public class HostTests
    {
        private static readonly string Exe = Path.Combine(TestEnv.Dir, "inPoint.Fulltext.exe");

        private static int Run(string arguments, out string output)
        {
            using (Process p = TestEnv.StartMono(Exe, arguments))
            {
                // Output is read to the end before waiting, so the program cannot stall on a full
                // output pipe.
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void ArgumentErrorsEndWithTheirExitCodes()
        {
            string output;
            // The help switch ends with 1, a missing /Name with 3 and an unknown argument with 2.
            Assert.Equal(1, Run("/?", out output));
            Assert.Contains("/converterName <name>", output);

            Assert.Equal(3, Run("/ConverterName default /Extensions .txt", out output));
            Assert.Contains("The argument /Name was not supplied!", output);

            Assert.Equal(2, Run("/Name conv /ConverterName default /Extensions .txt /Unknown", out output));
        }

        [Fact]
        public void HostServesExtractOverHttp()
        {
            string dir = TestEnv.NewTempDir();
            string config = TestEnv.WriteConfig(dir, "http://127.0.0.1:1", "unused");
            string file = Path.Combine(dir, "a.txt");
            File.WriteAllText(file, "text through the host");
            int port = TestEnv.FreeShortPort();
            // Input is redirected so the test can send the exit command later.
            using (Process p = TestEnv.StartMono(Exe, $"/Name conv /ConverterName default /Extensions \".txt;.log\" /ConfigFile \"{config}\" /Http /Port {port}", true))
            {
                Assert.True(TestEnv.WaitForLine(p, "Server running OK", TimeSpan.FromSeconds(30)));
                var factory = new ChannelFactory<IFileToText>(new WSHttpBinding(SecurityMode.None),
                    new EndpointAddress($"http://localhost:{port}/IFileToTextRemote/conv"));
                IFileToText client = factory.CreateChannel();
                Assert.Equal("text through the host", client.Extract(file, new List<string>()).Body);
                // Writing exit ends the host, and the test expects it to stop within 30 seconds
                // with exit code 0.
                p.StandardInput.WriteLine("exit");
                Assert.True(p.WaitForExit(30000));
                Assert.Equal(0, p.ExitCode);
            }
        }
    }
}

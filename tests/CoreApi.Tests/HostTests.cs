using System;
using System.IO;
using System.Net.Http;
using inPoint.Core.API;
using Microsoft.AspNetCore.Hosting;
using Xunit;

namespace CoreApi.Tests
{
    public class HostTests
    {
        /// <summary>
        /// The web host as Program builds it (Kestrel, since IISPATH is set) in the program's folder. Its start
        /// of the modules stops at the hidden string table (LocalizationUtility), so ConfigureServices
        /// fails and, startup errors being captured, every request answers 500.
        /// </summary>
        [Fact]
        public void HostListensOnLoopbackAndAnswers()
        {
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = ServiceProgram.Folder;
            int port = ServiceProgram.FreePort();
            try
            {
                using (IWebHost host = Program.CreateWebHostBuilder(new[] { "--urls=http://127.0.0.1:" + port, "--IISPATH=." }).UseContentRoot(ServiceProgram.Folder).Build())
                using (var client = new HttpClient())
                {
                    host.Start();
                    HttpResponseMessage answer = client.GetAsync("http://127.0.0.1:" + port + "/api/v1/folders").Result;
                    Assert.Equal(500, (int)answer.StatusCode);
                    host.StopAsync().Wait();
                }
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }
    }
}

// Stand-in for Microsoft.AspNetCore.Hosting.WindowsServices 2.x (not served here): runs the web host inside a
// service process (Windows service control manager, or mono-service), started and stopped with the service.
using System.ServiceProcess;

namespace Microsoft.AspNetCore.Hosting.WindowsServices
{
    public static class WebHostWindowsServiceExtensions
    {
        public static void RunAsService(this IWebHost host)
        {
            ServiceBase.Run(new WebHostService(host));
        }

        private class WebHostService : ServiceBase
        {
            private readonly IWebHost host;

            public WebHostService(IWebHost host)
            {
                this.host = host;
            }

            protected override void OnStart(string[] args)
            {
                host.Start();
            }

            protected override void OnStop()
            {
                host.StopAsync().GetAwaiter().GetResult();
                host.Dispose();
            }
        }
    }
}

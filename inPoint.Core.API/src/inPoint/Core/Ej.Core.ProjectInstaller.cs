/*
 * Registers the program as a Windows service when run by the .NET installer tooling, which finds
 * this class through RunInstaller(true). The constructor sets up a process installer for the
 * LocalSystem account and a service installer with the service's name and start mode, then adds
 * both to Installers.
 */
using System.ComponentModel;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Diagnostics.CodeAnalysis;

namespace inPoint.Core
{
    [ExcludeFromCodeCoverage]
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller _serviceProcessInstaller;
        private ServiceInstaller _serviceInstaller;

        public ProjectInstaller()
        {
            _serviceProcessInstaller = new ServiceProcessInstaller();
            _serviceInstaller = new ServiceInstaller();

            _serviceProcessInstaller.Account = ServiceAccount.LocalSystem;

            _serviceInstaller.ServiceName = "inPoint.Core";
            _serviceInstaller.Description = "inPoint.Core Web Service";
            // Delayed start only applies to automatic services, so at boot Windows starts this
            // service shortly after the other automatic services.
            _serviceInstaller.DelayedAutoStart = true;
            _serviceInstaller.StartType = ServiceStartMode.Automatic;

            Installers.Add(_serviceInstaller);
            Installers.Add(_serviceProcessInstaller);
        }
    }
}

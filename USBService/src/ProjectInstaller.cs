using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace USBService
{
    /// <summary>
    /// Installs USBService.exe as the LocalSystem service USBPratirodh; the Uninstaller removes it
    /// through AssemblyInstaller.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            processInstaller.Account = ServiceAccount.LocalSystem;
            ServiceInstaller serviceInstaller = new ServiceInstaller();
            serviceInstaller.ServiceName = USBPratirodhService.Name;
            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }
    }
}

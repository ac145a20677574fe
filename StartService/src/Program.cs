/*
 * Makes sure a Windows service is running and reports the result as the exit code. If the service
 * is stopped, it ends any userlogin and UserConsole processes, starts the service, then launches
 * UserLogin.exe.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;

namespace StartService{
    class Program
    {
        static int Main(string[] args)
        {
            ServiceController _serviceController = new ServiceController();

            try
            {
                _serviceController.ServiceName = "USBPratirodh";      //Windows Service Name
                // The enum is compared as text, so pending states such as StartPending match
                // neither branch.
                string ServiceStatus = _serviceController.Status.ToString();

                if (ServiceStatus == "Running")
                {
                    return 0;
                }

                else if (ServiceStatus == "Stopped")
                {
                    // Each name has its own catch, so a failed kill only skips the rest of that
                    // name. The other name and the service start still go ahead.
                    try
                    {
                        Process[] Userlogin_Processes = Process.GetProcessesByName("userlogin");
                        foreach (var process in Userlogin_Processes)
                        {
                            process.Kill();
                        }
                    }
                    catch (Exception) { }

                    try
                    {
                        Process[] Userconsole_Processes = Process.GetProcessesByName("UserConsole");
                        foreach (var process in Userconsole_Processes)
                        {
                            process.Kill();
                        }
                    }
                    catch (Exception) { }

                    // Start does not wait for Running, so UserLogin.exe may launch while the
                    // service is still starting.
                    _serviceController.Start();

                    ProcessStartInfo Userlogin_PSI = new ProcessStartInfo("UserLogin.exe");  //UserLogin 
                    Userlogin_PSI.CreateNoWindow = false;
                    Userlogin_PSI.UseShellExecute = true;
                    Process.Start(Userlogin_PSI);
                }
            }
            catch(Exception)
            {
                // A service that is missing, refused or fails to start returns 1.
                return 1;
            }
            // Reached after the Stopped branch or for any status other than Running or Stopped.
            return 0;
        }

    }
}

/*
 * Re-enables each device whose instance ID appears in a deviceid element of uninstall.xml in the
 * startup folder, then removes a scheduled task, asks SimpleContextMenu.exe to unregister itself
 * and deletes the USBPratirodh key under HKLM\SOFTWARE. Main first stops early if a UserConsole or
 * SimpleContextMenu process is running. For each ID, Enforcement opens a device information set
 * over all classes, FindDevice walks it to the matching instance, and a DICS_ENABLE
 * property-change request goes to the class installer, retried through a shared static counter.
 * Each cleanup step after the XML pass has its own try block, so one failing step does not stop
 * the next.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml.Linq;
using System.Security.AccessControl;
namespace Uninstaller_Console
{
    class Program
    {
        /// <summary>
        /// Retry counter shared by Enforcement and its recursive calls.
        /// </summary>
        static int iEnforcementCount = 0;
        /// <summary>
        /// Nothing in this class sets this to true, so the debug-only messages stay off.
        /// </summary>
        static bool _isDebug = false;
        static bool _isSecondArrival = false;
        static void Main(string[] args)
        {
            // Exceptions from process enumeration are swallowed, so the uninstall goes on as if no
            // process were running.
            try
            {
                Process[] aUserConsoleProcesses = Process.GetProcessesByName("UserConsole");
                bool aIsInUse = false;
                // One message is printed per running UserConsole instance before Main returns.
                foreach (Process p in aUserConsoleProcesses)
                {
                    Console.WriteLine("Applications are in use,Close the applications and Try Again");
                    aIsInUse = true;
                }
                if (aIsInUse == true)
                    return;
                Process[] aContextMenuProcesses = Process.GetProcessesByName("SimpleContextMenu");
                // Unlike the loop above, this returns at the first SimpleContextMenu process
                // found.
                foreach (Process p in aContextMenuProcesses)
                {
                    Console.WriteLine("Applications is in use,Close the application and Try Again");
                    return;
                }
            }
            catch (Exception e)
            {
            }
            Console.WriteLine("After get process context menu ");
            string UninstallXmlPath = Application.StartupPath + "\\uninstall.xml";
            // The load is outside any try, so a missing or malformed uninstall.xml ends Main with
            // an exception before any cleanup below runs.
            XDocument aXDoc = XDocument.Load(UninstallXmlPath);
            // Descendants matches deviceid elements at any depth, and each value must equal the
            // instance ID text exactly, because FindDevice compares with ordinal string equality.
            IEnumerable<XElement> allDeviceElements = aXDoc.Descendants("deviceid");
            foreach (XElement nameElement in allDeviceElements)
            {
                string aDeviceID = nameElement.Value;
                Enforcement(true,aDeviceID);
            }

            try
            {

                Process aSchTaskProcess = new Process();
                ProcessStartInfo aSchTaskStartInfo = new ProcessStartInfo();
                aSchTaskStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                aSchTaskStartInfo.FileName = "SchTasks.exe";
                // /F deletes without asking for confirmation. The process is started but not
                // awaited, so Main moves on while SchTasks may still be running.
                aSchTaskStartInfo.Arguments = "/Delete /TN {U19TB16T-488C11T-10T5-N20T-19T518-22T93192011820} /F";
                aSchTaskProcess.StartInfo = aSchTaskStartInfo;
                aSchTaskProcess.Start();
            }
            catch (Exception e)
            {
            }

            string aExeLocation = System.Windows.Forms.Application.StartupPath;
            try
            {
                Process handleContextMenuProcess = new Process();
                // CreateNoWindow only takes effect because UseShellExecute is false. The
                // unregister run is also not awaited.
                handleContextMenuProcess.StartInfo.RedirectStandardOutput = false;
                handleContextMenuProcess.StartInfo.CreateNoWindow = true;
                handleContextMenuProcess.StartInfo.Arguments = "-unregister";
                handleContextMenuProcess.StartInfo.FileName = aExeLocation + "\\SimpleContextMenu.exe";
                handleContextMenuProcess.StartInfo.UseShellExecute = false;
                handleContextMenuProcess.Start();
            }
            catch (Exception e)
            {
                Console.WriteLine("exception trying to unregister the context menu " + e.ToString());
            }
            Console.WriteLine("After kill process context menu ");

            try
            {
                RegistryKey RemoveRegistryKey = Registry.LocalMachine;
                // The key is opened writable because DeleteSubKey needs write access to its
                // parent.
                RemoveRegistryKey = RemoveRegistryKey.OpenSubKey("SOFTWARE", true);
                // DeleteSubKey throws if the key still has subkeys, and the catch below only
                // prints the exception.
                RemoveRegistryKey.DeleteSubKey("USBPratirodh");
            }
            catch (Exception e)
            {
                Console.WriteLine("exception trying to delete sub key "+e.ToString());
            }
            Console.WriteLine("After del software, usbpratirodh key ");
        }
        /// <summary>
        /// Applies an enable or disable state change to the one device whose instance ID equals
        /// DeviceID. Each call, including each retry, opens and destroys its own device information
        /// set.
        /// </summary>
        public static void Enforcement(bool isAllow, string DeviceID)
        {
            Console.WriteLine("Enforcement entered : Enforcement Count : " + iEnforcementCount);
            // device number
            Win32USBControl.SP_DEVINFO_DATA devInfoData = new Win32USBControl.SP_DEVINFO_DATA();
            bool result = false;
            if (_isDebug)
            {
                Console.WriteLine("Enforcement : Enforcement() : Starting" + EventLogEntryType.Information);
            }
            // get devices
            IntPtr hDevInfo = Win32USBControl.SetupDiGetClassDevs(
                IntPtr.Zero,
                IntPtr.Zero,
                IntPtr.Zero,
                Win32USBControl.DiGetClassFlags.DIGCF_ALLCLASSES);
            if (hDevInfo.ToInt64() == Win32USBControl.INVALID_HANDLE_VALUE)
            {
                Console.WriteLine("Enforcement : Enforcement() : SetupDiGetClassDevs() : Exception", EventLogEntryType.Error);
            }
            // device installation parameters
            Win32USBControl.SP_PROPCHANGE_PARAMS propChangeParams = new Win32USBControl.SP_PROPCHANGE_PARAMS();
            // SetupAPI expects cbSize to hold the size of the header alone, not of the whole
            // SP_PROPCHANGE_PARAMS.
            propChangeParams.ClassInstallHeader.cbSize = Marshal.SizeOf(typeof(Win32USBControl.SP_CLASSINSTALL_HEADER));
            propChangeParams.ClassInstallHeader.InstallFunction = Win32USBControl.DIF_PROPERTYCHANGE;
            // Global scope applies the change across hardware profiles, which is why HwProfile is
            // set to 0 below.
            propChangeParams.Scope = Win32USBControl.DICS_FLAG_GLOBAL;
            // operation select
            if (isAllow == true)
            {
                propChangeParams.StateChange = Win32USBControl.DICS_ENABLE;
                _isSecondArrival = false;
            }
            else if (isAllow == false)
            {
                propChangeParams.StateChange = Win32USBControl.DICS_DISABLE;
            }
            propChangeParams.HwProfile = 0;
            // find the target instance
            try
            {

                Console.WriteLine("DeviceID passed to FindDevice is : "+DeviceID);

                // On success devInfoData identifies the matching element inside hDevInfo. The two
                // SetupDi calls below depend on that element.
                result = FindDevice(hDevInfo, ref devInfoData, DeviceID);
              


                Console.WriteLine("Output if FindDevice is : " + result);
            }
            catch (Exception e)
            {
                Console.WriteLine("Enforcement : Enforcement() : FindDevice() : " + e.Message, EventLogEntryType.Error);
            }
            if (_isDebug)
            {
                Console.WriteLine("Enforcement : Enforcement() : After FindDevice()", EventLogEntryType.Information);
            }
            // until is the instance found
            if (result)
            {
                // The size passed with the params is that of the full struct, unlike the header's
                // cbSize.
                int propChangeParamsSize = Marshal.SizeOf(typeof(Win32USBControl.SP_PROPCHANGE_PARAMS));
                Console.WriteLine("isNewDevFind");
                // device state change
                if (Win32USBControl.SetupDiSetClassInstallParams(hDevInfo, ref devInfoData,
                    ref propChangeParams, propChangeParamsSize))
                {
                    // call class installer
                    if (Win32USBControl.SetupDiCallClassInstaller(Win32USBControl.DIF_PROPERTYCHANGE, hDevInfo, ref devInfoData))
                    {
                        if (isAllow == true)
                        {
                            Console.WriteLine("Enforcement : Enforcement() : Enabling", EventLogEntryType.Information);
                            Console.WriteLine("Enforcement Enabling");
                        }
                        else
                        {
                            Console.WriteLine("Enforcement : Enforcement() : disabling", EventLogEntryType.Information);
                            Console.WriteLine("Enforcement Disabling");
                        }
                    }
                    else
                    {
                        // The counter is static and set back to 0 when a call ends, so each device
                        // in the run gets at most five attempts (1 + 4 recursive retries).
                        iEnforcementCount++;
                        if (iEnforcementCount < 5)
                            Enforcement(isAllow, DeviceID);
                    }
                }
                else
                {
                    Console.WriteLine("Enforcement : Enforcement() : SetupDiSetClassInstallParms() failed : ");
                }
            }
            else
            {
                Console.WriteLine("Enforcement : Enforcement() : FindDevice returned false", EventLogEntryType.Error);
            }
            // destroy the array of devices
            Win32USBControl.SetupDiDestroyDeviceInfoList(hDevInfo);
            Console.WriteLine("end of Enforcement  iEnforcementCount : " + iEnforcementCount);
            // Resetting here lets the next device ID from Main start again with a fresh count of
            // attempts.
            iEnforcementCount = 0;
        }
        /// <summary>
        /// Walks the set by index from 0 until SetupDiEnumDeviceInfo returns false. It returns true
        /// with spDevInfoData left on the element whose instance ID matches, and false if none
        /// matches.
        /// </summary>
        private static bool FindDevice(IntPtr hDevInfo, ref Win32USBControl.SP_DEVINFO_DATA spDevInfoData, string DeviceID)
        {
            int requiredSize = 0;
            // cbSize has to be set before the first SetupDiEnumDeviceInfo call, or the enumeration
            // call rejects the struct.
            spDevInfoData.cbSize = Marshal.SizeOf(typeof(Win32USBControl.SP_DEVINFO_DATA));
            StringBuilder buf = new StringBuilder(260); // MAX_PATH
            int dev = 0;
            while (Win32USBControl.SetupDiEnumDeviceInfo(hDevInfo, dev, ref spDevInfoData))
            {
                // The buffer holds 260 characters. If any element's ID cannot be read, for example
                // because it is longer, the whole search ends with false instead of skipping that
                // element.
                bool rc = Win32USBControl.SetupDiGetDeviceInstanceId(hDevInfo, ref spDevInfoData, buf, 260, out requiredSize);
                if (rc == false)
                {
                    Console.WriteLine("Enforcement : FindDevice() : Win32USBControl.SetupDiEnumDeviceInfo() : Failed ", EventLogEntryType.Error);
                    return false;
                }

                // Comparison is ordinal and case-sensitive, so "USB\VID_1" does not match
                // "usb\vid_1".
                if (DeviceID == buf.ToString())
                {
                    if (_isDebug)
                    {
                        Console.WriteLine("Enforcement : Enforcement() : DeviceID == buf.ToString", EventLogEntryType.Information);
                    }
                    return true;
                }

                // The index only advances on a non-match, so the loop ends either at a match or
                // when the enumeration runs out of items.
                dev++;
            }
            return false;
        }
    }
}

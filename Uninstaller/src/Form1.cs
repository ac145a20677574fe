/*
 * Provides a password-gated uninstaller. BtnNext_Click checks that no listed helper process is
 * running, hashes the entered password and compares it with a registry value in
 * comparePasswordUnIns, and on a match calls Uninstallation to stop processes and the service,
 * uninstall the service assembly, run the INF uninstall section and delete registry keys and
 * system files. It then re-enables every device listed in uninstall.xml through Enforcement and
 * FindDevice over SetupAPI, removes the remaining registry and Help data, and exits. Wrong
 * passwords are counted in uninstall.xml through get and set; at five misses the count is set to
 * "12", and Form1_Load treats that value as a block on later runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.IO; 
using System.Timers;
using System.Xml;
using System.Xml.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using Uninstaller_Console;

namespace Uninstaller
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Imports the GDI call that builds a rounded-rectangle window region from two corners and
        /// the ellipse size used to round them.
        /// </summary>
        [DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        private static extern IntPtr CreateRoundRectRgn
       (
        int leftRect, // x-coordinate of upper-left corner
        int topRect, // y-coordinate of upper-left corner
        int rightRect, // x-coordinate of lower-right corner
        int bottomRect, // y-coordinate of lower-right corner
        int wEllipse, // width of ellipse
        int hEllipse // height of ellipse
        );

        /// <summary>
        /// Adds a drop shadow by OR-ing a class style into the parameters the base form uses when
        /// it creates its window, so any styles the base already set are kept.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ClassStyle |= CS_DROPSHADOW;    //Drop Shadow for an Windows Form
                return cp;
            }
        }
        /// <summary>
        /// Window class style bit that asks the system to draw a drop shadow around the window.
        /// </summary>
        private const int CS_DROPSHADOW = 0x00020000;
        /// <summary>
        /// Drag state shared by the three mouse handlers: the flag is set on left-button down and
        /// cleared on left-button up, and the offset keeps the grab point fixed while the form
        /// moves.
        /// </summary>
        private bool isMouseDown = false;
        private Point mouseOffset;
        /// <summary>
        /// Event log writer used for error and completion entries; it writes under the
        /// "USBSecurity" source, which BtnNext_Click creates when it does not exist yet.
        /// </summary>
        private EventLog USBLog;
        /// <summary>
        /// Sets up the log writer before the designer builds the controls.
        /// </summary>
        public Form1()
        {
            USBLog = new EventLog();
            USBLog.Source = "USBSecurity";
            InitializeComponent();
        }

        private void Form1_Paint(object sender, PaintEventArgs e)
        {   
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Main flow for Next and for Enter in the password box. Order matters: the running-process
        /// checks come first, then the log source is made ready, then the length check, and only
        /// then the password comparison, which also performs the removal when the password matches.
        /// </summary>
        private void BtnNext_Click(object sender, EventArgs e)
        {
            if (TxtBxPassword.Text.Length == 0)
            {

                MessageBox.Show("Fill the Administrator Password text field and Try Again", "USB Pratirodh Single PC Version Uninstall", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                try
                {
                    // Each running instance shows the message, so two instances give two boxes
                    // before the single return below.
                    Process[] p = Process.GetProcessesByName("UserConsole");
                    bool flag = false;

                    foreach (Process process in p)
                    {
                        MessageBox.Show("Applications are in use,Close the applications and Try Again", "USB Pratirodh Single PC Version Uninstall", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        flag = true;
                    }

                    if (flag == true) return;

                    // For this process the first match shows a message and returns at once.
                    Process[] p1 = Process.GetProcessesByName("SimpleContextMenu");
                    foreach (Process process in p1)
                    {
                        MessageBox.Show("Applications is in use,Close the application and Try Again", "USB Pratirodh Single PC Version Uninstall", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
                catch (Exception ex) { }

                // Creating the source needs administrative rights; it is done here so later
                // WriteEntry calls on USBLog have a registered source to write to.
                if (!EventLog.SourceExists("USBSecurity"))
                {
                    EventLog.CreateEventSource("USBSecurity", "USBSecurity");
                }
                if (TxtBxPassword.Text.Length < 6)
                {
                    MessageBox.Show("Minimum length of Password should be 8 characters", "USB Pratirodh Single PC Version Uninstall", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // Returns 0 only when the hash matched and Uninstallation reached its end; every
                // other outcome returns 1 and this handler then does nothing more.
                int iResult = comparePasswordUnIns(TxtBxPassword.Text);
                if (iResult == 0)
                {
                    // Makes Main return exit code 1 after the form closes.
                    Program.uninstalled = true;
                    string path = Application.StartupPath + "\\uninstall.xml";
                    XDocument doc = XDocument.Load(path);
                    // Every deviceid element in uninstall.xml, at any depth, is passed to
                    // Enforcement with isAllow true, so each listed device is switched back to
                    // enabled.
                    IEnumerable<XElement> devids = doc.Descendants("deviceid");
                    foreach (XElement element in devids)
                    {
                        string devid = element.Value;
                        Enforcement(true, devid);
                    }

                    // Deletes the vendor registry tree and the Help folder beside the install
                    // directory.
                    RemoveServiceDirectory();

                        try
                        {
                            // Fills the bar, because its Maximum is 10.
                            ProgressBar.Value = 10;
                            USBLog.WriteEntry("UnInstallation : BtnNext_Click : UnInstallation Complete", EventLogEntryType.Information);
                            Process schttask = new Process();
                            ProcessStartInfo schttaskInfo = new ProcessStartInfo();
                            schttaskInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            schttaskInfo.FileName = "SchTasks.exe";
                            // Deletes the scheduled task with this fixed name; /F skips the
                            // confirmation prompt, and the hidden window keeps the console out of
                            // sight.
                            schttaskInfo.Arguments = "/Delete /TN {U19TB16T-488C11T-10T5-N20T-19T518-22T93192011820} /F";
                            schttask.StartInfo = schttaskInfo;
                            schttask.Start();

                            // Application.Exit asks the message loop to end and then returns, so
                            // the code after this block still runs in this handler.
                            Application.Exit();
                        }
                        catch (Exception ex)
                        {
                            USBLog.WriteEntry("UnInstallation : BtnNext_Click : " + ex.Message, EventLogEntryType.Error);
                            Application.Exit();
                        }

                    // Runs the context-menu helper with -unregister and no window; a start failure
                    // is only logged.
                    Process proc1 = new Process();
                    proc1.StartInfo.RedirectStandardOutput = false;
                    proc1.StartInfo.CreateNoWindow = true;
                    proc1.StartInfo.Arguments = "-unregister";
                    proc1.StartInfo.FileName = Application.StartupPath + "\\SimpleContextMenu.exe";
                    proc1.StartInfo.UseShellExecute = false;
                    try
                    {
                        proc1.Start();
                    }
                    catch (Exception ex)
                    {
                        USBLog.WriteEntry("UnInstallation : BtnNext_Click : " + ex.Message, EventLogEntryType.Error);
                    }

                }
                else
                {
                }
            }

        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Retry counter for Enforcement; it is static so the recursive calls share it.
        /// </summary>
        static int iEnforcementCount = 0;
        /// <summary>
        /// Holds the wrong-password count last read from uninstall.xml.
        /// </summary>
        static int Uninstall_Count = 0;
        /// <summary>
        /// Switches one device, named by its instance ID, to enabled (isAllow true) or disabled
        /// through the SetupAPI property-change installer. It opens a device info set for all
        /// classes, finds the device in it, stores the change parameters and calls the class
        /// installer. If that call fails it calls itself again, and the set is destroyed at the end
        /// of every call.
        /// </summary>
        public static void Enforcement(bool isAllow, string DeviceID)
        {
            // Constant taken from device mananger and it is a predefined constant
            const uint DIF_PROPERTYCHANGE = 0x00000012;

            // Controll mask applies to only the current hardware profile. So for other
            // profile specific controll we need to do some extra work using regestry

            // DICS_ENABLE controll is use for enabling current hardware profile
            const uint DICS_ENABLE = 0x00000001;

            // DICS_DISABLE controll is use for disable current hardware profile
            const uint DICS_DISABLE = 0x00000002;

            // This controll function applied to both profile
            const uint DICS_FLAG_GLOBAL = 0x00000001;



            Console.WriteLine("Enforcement entered : Enforcement Count : " + iEnforcementCount);
            bool isNewDevFind = false;

            if (_isDebug)
            {
                // Writing debugging log
                Console.WriteLine("Enforcement : Enforcement() : Starting" + EventLogEntryType.Information);
            }

            Win32USBControl.SP_DEVINFO_DATA spDevInfoData = new Win32USBControl.SP_DEVINFO_DATA();
            IntPtr hDevInfo;
            // No class GUID and the all-classes flag, so the set covers every device class.
            hDevInfo = Win32USBControl.SetupDiGetClassDevs(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, Win32USBControl.DiGetClassFlags.DIGCF_ALLCLASSES);
            if (hDevInfo.ToInt32() == -1)
            {
                // Writing debugging log
                Console.WriteLine("Enforcement : Enforcement() : SetupDiGetClassDevs() : Exception", EventLogEntryType.Error);
            }
            Win32USBControl.SP_PROPCHANGE_PARAMS propChangeParam = new Win32USBControl.SP_PROPCHANGE_PARAMS();
            // SetupAPI checks cbSize against the header structure size, so it must be set before
            // the parameters are stored.
            propChangeParam.ClassInstallHeader.cbSize = Marshal.SizeOf(typeof(Win32USBControl.SP_CLASSINSTALL_HEADER));
            propChangeParam.ClassInstallHeader.InstallFunction = DIF_PROPERTYCHANGE;
            // For getting whole controll DICS_FLAG_GLOBAL is passed and setting the
            // state change
            propChangeParam.Scope = DICS_FLAG_GLOBAL;
            //For enabling


                if (isAllow)
                {
                    propChangeParam.StateChange = DICS_ENABLE;
                    _isSecondArrival = false; //When Allow is clicked, it means device is going to enable, so the previous flag that device is disable dhould be set to false
                
                }
            //For disabling
                else if (!isAllow)
                {
                    propChangeParam.StateChange = DICS_DISABLE;
                }
            // Profile 0 together with the global scope applies the change to every hardware
            // profile, not just the current one.
            propChangeParam.HwProfile = 0;

            //setting the property e.g. disable or enable
            try
            {
                Console.WriteLine("DeviceID passed to FindDevice is : " + DeviceID);
                // On a match spDevInfoData is left filled for that device, and the two SetupAPI
                // calls below use it.
                isNewDevFind = (FindDevice(hDevInfo, ref spDevInfoData, DeviceID));
                Console.WriteLine("Output if FindDevice is : " + isNewDevFind);
            }
            catch (Exception e)
            {
                // Writing debugging log
                Console.WriteLine("Enforcement : Enforcement() : FindDevice() : " + e.Message, EventLogEntryType.Error);
            }

            if (_isDebug)
            {
                // Writing debugging log
                Console.WriteLine("Enforcement : Enforcement() : After FindDevice()", EventLogEntryType.Information);
            }

            if (isNewDevFind)
            {
                // The installer needs the byte size of the whole parameter structure, header
                // included.
                int msize = Marshal.SizeOf(typeof(Win32USBControl.SP_PROPCHANGE_PARAMS));
                Console.WriteLine("isNewDevFind");
                // Attaches the enable or disable request to the device before the installer is
                // called to apply it.
                if (Win32USBControl.SetupDiSetClassInstallParams(hDevInfo, ref spDevInfoData, ref propChangeParam, msize))
                {
                    if (Win32USBControl.SetupDiCallClassInstaller(DIF_PROPERTYCHANGE, hDevInfo, ref spDevInfoData))
                    {  // Here we actully calling our controll/property setting function
                        if (isAllow)
                        {
                            // Writing debugging log
                            Console.WriteLine("Enforcement : Enforcement() : Enabling", EventLogEntryType.Information);
                            Console.WriteLine("Enforcement Enabling");

                        }
                        else
                        {
                            // Writing debugging log
                            Console.WriteLine("Enforcement : Enforcement() : disabling", EventLogEntryType.Information);
                            Console.WriteLine("Enforcement Disabling");

                        }
                    }
                    else
                    {
                        // Counter 1 to 4 recurses, so there are at most five attempts in all. The
                        // innermost call sees 5, does not recurse, and resets the counter to 0,
                        // and each outer call resets it again as it returns.
                        iEnforcementCount++; 
                        if(iEnforcementCount<5)
                        Enforcement(isAllow, DeviceID);
                    }
                }
                else
                {
                    //Writing debugging log
                    Console.WriteLine("Enforcement : Enforcement() : SetupDiSetClassInstallParms() failed : ");
                }
            }
            else
            {
                //Writing debugging log
                Console.WriteLine("Enforcement : Enforcement() : FindDevice returned false", EventLogEntryType.Error);
            }
            // Destroy the hardware information set list
            Win32USBControl.SetupDiDestroyDeviceInfoList(hDevInfo);
            Console.WriteLine("end of Enforcement  iEnforcementCount : " + iEnforcementCount);
            // Resets the counter so the next device starts with a fresh count of attempts.
            iEnforcementCount = 0;
        }
        #region Routine to find individual devices from the list of principle item.
        /*********************************************************************
         *            Functions deals with the local level devices           *
         *********************************************************************/
        static bool _isSecondArrival;
        /// <summary>
        /// Gates the extra console trace lines; as a static bool it starts false.
        /// </summary>
        static bool _isDebug;


        /// <summary>
        /// Walks the device info set by index until enumeration returns false and compares each
        /// instance ID with DeviceID as an exact, case-sensitive string match. The first match
        /// returns true with spDevInfoData describing that device. A failed ID query stops the
        /// search and returns false, as does reaching the end without a match.
        /// </summary>
        private static bool FindDevice(IntPtr hDevInfo, ref Win32USBControl.SP_DEVINFO_DATA spDevInfoData, string DeviceID)
        {
            const int MAX_PATH = 260;
            int size = 0;
            //create sbuilder to hold id 
            StringBuilder buf = new StringBuilder(MAX_PATH);
            // SetupAPI requires cbSize on the structure before it will fill it.
            spDevInfoData.cbSize = Marshal.SizeOf(typeof(Win32USBControl.SP_DEVINFO_DATA));


            // Enumeration returns false after the last device, which ends the loop.
            for (int iNumDev = 0; Win32USBControl.SetupDiEnumDeviceInfo(hDevInfo, iNumDev, ref spDevInfoData); iNumDev++)
            {
                if (!Win32USBControl.SetupDiGetDeviceInstanceId(hDevInfo, ref spDevInfoData, buf, MAX_PATH, out size))
                {
                    // Writing debugging log
                    Console.WriteLine("Enforcement : FindDevice() : Win32USBControl.SetupDiEnumDeviceInfo() : Failed ", EventLogEntryType.Error);
                    return false;
                }

                if ((DeviceID == buf.ToString()))
                {
                    if (_isDebug)
                    {
                        // Writing debugging log
                        Console.WriteLine("Enforcement : Enforcement() : DeviceID == buf.ToString", EventLogEntryType.Information);
                    }
                    return true;
                }
            }
            // Returining false
            return false;
        }
        #endregion

        /// <summary>
        /// Removes the vendor subtree under HKLM\SOFTWARE, then deletes the Help folder that sits
        /// in the parent of the startup directory.
        /// </summary>
        public void RemoveServiceDirectory()
        {
            try
            {
                if (!(Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 1
                    || Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0))
                {
                    //removing registry entries.
                    RegistryKey root = Registry.LocalMachine;
                    root = root.OpenSubKey("SOFTWARE", true);
                    // Throws if the subtree is missing, which sends control to the catch block
                    // below.
                    root.DeleteSubKeyTree("SOLRORIA");

                }


                else
                {
                    RegistryKey root = Registry.LocalMachine;
                    root = root.OpenSubKey("SOFTWARE", true);
                    root.DeleteSubKeyTree("SOLRORIA");
                }
            }
            catch (Exception ex)
            {
                // Falls back to the 32-bit registry view; the null-conditional and the false
                // argument make a missing key here a silent no-op.
                RegistryKey root = Registry.LocalMachine;
                root = root.OpenSubKey("SOFTWARE\\Wow6432Node", true);
                root?.DeleteSubKeyTree("SOLRORIA", false);
            }
            // For a startup path such as C:\App\bin this gives C:\App\Help.
            System.IO.DirectoryInfo parent = System.IO.Directory.GetParent(Application.StartupPath);
            System.IO.DirectoryInfo di = new DirectoryInfo(parent + "\\Help");
            try
            {
                // Recursive delete; a missing folder raises DirectoryNotFoundException, which
                // derives from IOException and is ignored here.
                di.Delete(true);

            }

            catch (IOException e)
            {
            }
        }

        /// <summary>
        /// Hashes the password and compares it with the value stored in the registry. On a match it
        /// switches the form to progress view and returns Uninstallation's result. On a miss it
        /// adds one to the failure count in uninstall.xml and always returns 1.
        /// </summary>
        public int comparePasswordUnIns(string pass)
        { 
            // Kept if the registry read fails; a Base64 SHA-1 digest is always 28 characters, so
            // this 6-character literal can never match.
            string stored ="stored";
            string enc_pwd;
            RegistryKey rKey = Registry.LocalMachine;
            try
            {
               rKey= rKey.OpenSubKey("SOFTWARE\\USBPratirodh");
                stored = rKey.GetValue("Uninstall").ToString();
            }
            catch (Exception e1)
            {
               USBLog.WriteEntry("UnInstallation : Registry : Comparision : "+e1.Message,EventLogEntryType.Error);
            }
            //hash plain text
            byte[] arrBytes = System.Text.Encoding.Unicode.GetBytes(pass);
            // SHA-1 over the UTF-16 bytes of the text gives 20 bytes, which Base64 turns into 28
            // characters, the form the stored value is compared in.
            byte[] arrHash = HashAlgorithm.Create("SHA1").ComputeHash(arrBytes);
            enc_pwd = Convert.ToBase64String(arrHash);
            // Ordinal string comparison, so the stored value must be exactly the Base64 text, case
            // included.
            if (enc_pwd == stored)
            {
                LblSecond.Text = "";
                LblSecond.Text = "Uninstallation of USB Pratirodh in progress...";
                // Disables all buttons so no second run can start while the removal steps run on
                // this thread.
                BtnClose.Enabled = false;
                BtnCancel.Enabled = false;
                BtnNext.Enabled = false;
                LblFirst.Hide();
                LblAdmin.Hide();
                TxtBxPassword.Hide();
                ProgressBar.Visible = true;
                ProgressBar.Value = 1;
                ProgressBar.Value = 2;
                ProgressBar.Value = 3;
                ProgressBar.Value = 4;
                System.Threading.Thread.Sleep(1000);
                ProgressBar.Value = 5;
               // Values 6 to 8 are set inside Uninstallation as it passes each stage.
               int iReturn= Uninstallation();
               ProgressBar.Value = 9;
               return iReturn;
            }
            else
            {
                try
                {

                    MessageBox.Show("Wrong Uninstallation Password.\nUSB Pratirodh could not be uninstalled.", "USB Pratirodh Single PC Version Uninstall", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    //Uninstall_Count
                    string uninstallCount = get("Uninstall");
                    // Throws on text that is not a number, such as the "hi" that get returns when
                    // the element is absent, and the catch then reports it.
                    Uninstall_Count = Convert.ToInt32(uninstallCount);
                    Uninstall_Count++;
                    string i = Convert.ToString(Uninstall_Count);
                    set(i, "Uninstall");
                    int y = Uninstall_Count;
                    // The fifth miss writes the block marker "12", which Form1_Load checks on
                    // later starts.
                    if (y == 5)
                    {
                        set("12", "Uninstall");
                        MessageBox.Show("Uninstallation Operation has been blocked,Please try again later.", "USB Pratirodh Single PC Version Uninstall", MessageBoxButtons.OK, MessageBoxIcon.Information); Application.Exit();
                        return 1;
                    }
                    // After the second miss y is 5 - 2 = 3, so three attempts are reported.
                    y = 5 - y;
                    MessageBox.Show("Still You have " + y + " attempts", "USB Pratirodh Single PC Version Uninstall", MessageBoxButtons.OK, MessageBoxIcon.Information); 
                    TxtBxPassword.Clear();
                    return 1;
                }
                catch (Exception ex)
                {
                    // Also catches a failed set, which throws when the element is missing.
                    MessageBox.Show("Form1.cs : Exception :" + ex.Message);
                    return 1;   
                }
            }
        }

        /// <summary>
        /// Runs the removal steps in order and returns 0 when it reaches the end, or 1 if killing
        /// the service process or deleting the registry tree fails. Errors in the other steps are
        /// logged or ignored and the run goes on.
        /// </summary>
        int Uninstallation()
        {
            try
            {
                Process[] p = Process.GetProcessesByName("UserConsole");
                foreach (Process process in p)
                {
                    // Failures for this process are ignored and do not stop the uninstall.
                    process.Kill();
                }
            }
            catch (Exception e) { }
            try
            {
                // Unlike the step above, a failure here is logged and returns 1 before anything is
                // uninstalled.
                Process[] p1 = Process.GetProcessesByName("USBService");
                foreach (Process process in p1)
                {
                    process.Kill();
                }
                ProgressBar.Value = 6;
            }
            catch (Exception e)
            {
                USBLog.WriteEntry("UnInstallation : USBService : Kill" + e.Message, EventLogEntryType.Error);
                return 1;
            }

            string startupPath = Application.StartupPath;
            try
            {
                // Runs the uninstall step of the installers in the service executable;
                // UseNewContext starts a fresh install context for this run.
                AssemblyInstaller installer = new AssemblyInstaller(Application.StartupPath + "\\USBService.exe", null);
                installer.UseNewContext = true;
                installer.Uninstall(null);

                RollbackDevices rollbackDevices = new RollbackDevices();
                rollbackDevices.ReadDatabase();
            }
            catch (Exception e)
            {
                USBLog.WriteEntry("UnInstallation : USBService : uninstall"+e.Message, EventLogEntryType.Error);
            }
            try
            {
                Process[] p = Process.GetProcessesByName("userlogin");
                foreach (Process process in p)
                {
                    process.Kill();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("UnInstaller : Exception " + e.Message);
            }

            ProgressBar.Value = 7;
            // The form is hidden from here on, so later message boxes appear without it.
            this.Hide();
            try
            {
                // The service must be stopped before the INF uninstall runs; a stop failure only
                // goes to debug output.
                ServiceController scUSBPDH = new ServiceController("USBPDH");
                scUSBPDH.Stop();
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
            }

            // Runs the DefaultUninstall section of the driver INF in the startup directory through
            // SetupAPI.
            win32.InstallHinfSection(IntPtr.Zero, IntPtr.Zero, "DefaultUninstall 132 " + startupPath + ".\\USBPDH.inf", 0);

            try
            {
                RegistryKey root = Registry.LocalMachine;
                root = root.OpenSubKey("SOFTWARE", true);
                // Deletes the whole product tree, including the Uninstall hash value read in
                // comparePasswordUnIns.
                root.DeleteSubKeyTree("USBPratirodh");
                ProgressBar.Value = 8;
            }
            catch (Exception e)
            {
                USBLog.WriteEntry("UnInstallation : Registry : deletion" + e.Message, EventLogEntryType.Error);
                return 1;
            }

            try
            {
                // Each file is deleted only if it exists, and any error during deletion is
                // ignored.
                if (File.Exists(Environment.SystemDirectory + "\\StartService.exe"))
                    File.Delete(Environment.SystemDirectory + "\\StartService.exe");
                if (File.Exists(Environment.SystemDirectory + "\\general_GUI_SER.dll"))
                    File.Delete(Environment.SystemDirectory + "\\general_GUI_SER.dll");
                if (File.Exists(Environment.SystemDirectory + "\\UserLogin.exe"))
                    File.Delete(Environment.SystemDirectory + "\\UserLogin.exe");
            }
            catch (Exception e)
            {


            }
            return 0;
        }

        /// <summary>
        /// Records the grab offset as the negative click position less the frame border, plus the
        /// caption height for Y. With a click at (50, 20), a border of 4 and a caption of 23, the
        /// offset is (-54, -47).
        /// </summary>
        private void Form1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int xOffset = -e.X - SystemInformation.FrameBorderSize.Width;
                int yOffset = -e.Y - SystemInformation.CaptionHeight - SystemInformation.FrameBorderSize.Height;
                mouseOffset = new Point(xOffset, yOffset);
                isMouseDown = true;
            }
        }

        private void Form1_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMouseDown)
            {
                // Screen cursor position plus the stored offset gives the new top-left corner of
                // the form.
                Point mousePos = Control.MousePosition;
                mousePos.Offset(mouseOffset.X, mouseOffset.Y);
                Location = mousePos;
            }
        }

        private void Form1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                isMouseDown = false;
            }
        }



        /// <summary>
        /// Enter runs the same path as the Next button.
        /// </summary>
        private void TxtBxPassword_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                BtnNext_Click(this,e);
            }
        }

        //Method to set the value of variable in uninstall.xml file
        public static void set(string value, string name)
        {
            // Rewrites one element's text in uninstall.xml. The element must be a direct child of
            // a deviceinstance root, or Node is null and the assignment throws.
            string path = Application.StartupPath + "\\uninstall.xml";
            FileStream fs2 = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            XmlDocument Doc = new XmlDocument();
            // No resolver, so external entities and DTDs are not fetched while loading.
            Doc.XmlResolver = null;
            Doc.Load(fs2);
            fs2.Close();
            XmlNode Node = Doc.SelectSingleNode("/deviceinstance/" + name + "");
            Node.InnerText = value;
            // Truncate empties the file before the document is saved back into it.
            FileStream fs1 = new FileStream(path, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite);
            Doc.Save(fs1);

            fs1.Close();


        }



        //This Function is used to get the value of variable stored in uninstall.xml file and return it to calling function
        /* parameter : name -> Variable to get the value*/
        public static string get(string name)
        {
            // Returns the text of the last element with this name at any depth, or "hi" when none
            // exists.
            string path = Application.StartupPath + "\\uninstall.xml";
            XDocument doc = XDocument.Load(path);
            IEnumerable<XElement> elements = doc.Descendants(name);
            string value = "hi";
            foreach (XElement element in elements)
            {
                value = element.Value;
                // This change is made only on the in-memory document, which is never saved, so the
                // file keeps its value.
                element.Value = "ini";
            }

            return value;
        }









        /// <summary>
        /// Stops at startup when the stored count equals the block marker "12" that
        /// comparePasswordUnIns writes on the fifth wrong password.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            string uninstallCount = get("Uninstall");
            int c = string.Compare("12", uninstallCount);
            if (c == 0)
            {
                MessageBox.Show("Uninstallation Operation Has been blocked wait for some time and Try Again", "USB Pratirodh Single PC Version Uninstall", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Application.Exit();
            }
        }
    }


    /// <summary>
    /// P/Invoke wrapper for the SetupAPI entry point that runs a named section of an INF file from
    /// a command-line string.
    /// </summary>
    internal class win32
    {
        [DllImport("Setupapi.dll", EntryPoint = "InstallHinfSection",
                  CharSet = CharSet.Unicode, SetLastError = true,
                  CallingConvention = CallingConvention.StdCall)]
        public static extern void InstallHinfSection(
          [In] IntPtr hwnd,
          [In] IntPtr ModuleHandle,
          [In, MarshalAs(UnmanagedType.LPWStr)] String CmdLineBuffer,
          int nCmdShow);
    }

    /// <summary>
    /// Entry point; it runs the form and maps the uninstalled flag to the process exit code.
    /// </summary>
    static class Program
    {
        public static bool uninstalled = false;
        // The main entry point for the application.
        [STAThread]
        static int Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());


            // 1 means the password matched and Uninstallation reached its end; any other outcome,
            // including Cancel, returns 0.
            if (uninstalled)
                return 1;
            else
                return 0;
        }

    }

}

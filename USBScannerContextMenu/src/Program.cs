/*
 * Installs or removes a folder context-menu entry, or scans a folder chosen from that menu. Main
 * calls ProcessCommand first, and only when it returns false is the first argument taken as a
 * folder path for USBScanner.Program.Main. Errors on either path are shown in a message box and
 * written to the event log under a fixed source.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Security.Principal;
using System.ServiceProcess;
using System.Windows.Forms;
using USBScanner;

namespace USBScannerContextMenu
{
    public class Program
    {
        public static string GlobalVarString = "";

        private static EventLog USBLog;
        const string KeyName = "USBScanner ContextMenu";
        const string MenuText = "USB Malware Scanner";
        public static string FileType = "Folder";
        [STAThread]
        static void Main(string[] args)
        {
            USBLog = new EventLog();
            USBLog.Source = "USBPratirodh";
            if (!ProcessCommand(args))
            {
                try
                {
                    // Empty args are handled as registration in ProcessCommand, so args[0] exists
                    // here.
                    GlobalVarString = args[0];
                    string[] path = new string[1];
                    path[0] = GlobalVarString;
                    // A trailing double quote is dropped before the backslash is added, so an
                    // argument ending in `x"` becomes `x\`.
                    if (path[0][path[0].Length-1] =='"')
                        path[0] = path[0].Remove(path[0].Length-1);
                    
                    path[0] += "\\";
                    USBScanner.Program.Main(path);
                }
                catch (Exception e)
                {
                    MessageBox.Show (" USBScannerContextMenu: exception**** :"+e.Message); 
                    USBLog.WriteEntry("USBScannerContextMenu: exception**** :" + e.Message);
                }

            }
            Application.Exit ();
        }
        private static bool ProcessCommand(string[] args)
        {
            try
            {
                // No arguments or "-register": install the context menu
                if (args.Length==0 ||(String.Compare(args[0], "-register", true) == 0))
                {
                    // The startup folder is passed to Register, which builds the icon path from
                    // it.
                    string ApplicationPath = Application.StartupPath;

                    // use "%L" to show selected folder 
                    string contextMenuCommand = string.Format("\"{0}\" \"%L\"", Application.ExecutablePath);
                    FileShellExtension.Register(FileType, KeyName, MenuText, contextMenuCommand, ApplicationPath);

                    return true;
                }
                else if (String.Compare(args[0], "-unregister", true) == 0)
                {
                    FileShellExtension.Unregister(FileType, KeyName);
                    FileType = "Folder";

                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                MessageBox.Show("USBScannerContextMenu: exception  ****** : " + e.Message);
                USBLog.WriteEntry("USBScannerContextMenu: exception **** :" + e.Message);
                // Returning true after a failed register or unregister stops Main from treating
                // the switch as a folder to scan.
                return true;
            }
        }
    }
}

/*
 * Appends timestamped, tab-separated status records to a per-process text file in a log folder one
 * level above the application's startup directory, creating that folder when needed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace DevCtrlHelper
{
    public class DevCtrlLogs
    {
        private static void BuildLogPath(string input, out string logpath){
            logpath = String.Empty;
            // Keeps everything up to and including the last backslash, so "C:\app\bin" yields
            // "C:\app\log\"; with no backslash loc is 0 and the result is the relative "log\".
            int loc = input.LastIndexOf(@"\") + 1;
            string predir = input.Substring(0, loc);
            
            logpath = predir + @"log\";
        }
        public static void LogStatusMessage(string funcname, string api = "", string errormsg = "", string errorno = "")
        {
            try
            {
                //yyyy-MM-dd 
                string currentTime = System.DateTime.Now.ToString("yyyy-MM-dd");
                currentTime = currentTime + " " + System.DateTime.Now.ToLongTimeString();
                int pid = Process.GetCurrentProcess().Id;

                string pname = Process.GetCurrentProcess().ProcessName;

                string logpath;
                BuildLogPath(Application.StartupPath, out logpath);
                if(!Directory.Exists(logpath))
                {
                    Directory.CreateDirectory(logpath);
                }

                StreamWriter sw = new StreamWriter(logpath + pname + ".txt", true);
                // The explicit "\r\n" added before WriteLine's own line break leaves a blank line
                // between records.
                sw.WriteLine(currentTime + "\tDevice Control: " + pname + "(" + pid + ")\t" + funcname + "\t" + api + "\t" + errormsg + "\t" + errorno + "\r\n");
                sw.Close();
            }
            catch (Exception ex) { }
        }

    }
}

/*
 * A window that is never seen receives shutdown and terminal-session messages and reacts to them.
 * The constructor creates the window handle and registers it for session-change notifications.
 * OnHandleDestroyed unregisters it. WndProc handles each message. On console connect or logon it
 * waits ten seconds and then calls Win32API.CreateProcessAsUser to start UserLogin.exe. On logon
 * it first kills any running "userlogin" processes, and it also kills them on console disconnect.
 * Every step is written to a static event log.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;

namespace USBService
{
    public class HiddenForm : Form
    {
        const int NOTIFY_FOR_ALL_SESSIONS = 1;
        /// <summary>
        /// Session-change message; its wParam carries one of the WTS_ codes declared here.
        /// </summary>
        const int WM_WTSSESSION_CHANGE = 689;
        const int NOTIFY_FOR_THIS_SESSION = 0;
        const int WTS_CONSOLE_CONNECT = 1;
        const int WTS_CONSOLE_DISCONNECT = 2;
        const int WTS_SESSION_LOGON = 5;
        const int WTS_SESSION_LOCK = 7;
        const int WTS_SESSION_UNLOCK = 8;


        static int WM_QUERYENDSESSION = 0x0011;
        static int WM_ENDSESSION = 0x0016;
        /// <summary>
        /// Static, so each new HiddenForm replaces the log instance shared by all instances.
        /// </summary>
        private static EventLog USBLog;       //EVENT VIEWER

        private IContainer components;

        // import WtsApi32.dll functions.
        [DllImport("WtsApi32.dll", SetLastError = true)]
        static extern bool WTSRegisterSessionNotification(
            IntPtr hWnd,
            [MarshalAs(UnmanagedType.U4)] int dwFlags);
        [DllImport("WtsApi32.dll", SetLastError = true)]
        static extern bool WTSUnRegisterSessionNotification(
            IntPtr hWnd);

        public HiddenForm()
        {
            USBLog = new EventLog();  // create event log for USBPratirodh

            USBLog.Source = "USBPratirodh"; //name of the source
            

            InitializeComponent();


            

            // Reading Handle creates the window if needed, so registration works before the form
            // is ever shown. NOTIFY_FOR_ALL_SESSIONS asks for changes in every session, not only
            // this process's session.
            if (!WTSRegisterSessionNotification(this.Handle, NOTIFY_FOR_ALL_SESSIONS))
            {
                // GetLastWin32Error is meaningful here because the import sets SetLastError =
                // true.
                USBLog.WriteEntry("WTSRegisterSessionNotification failed for hidden form: " + Marshal.GetLastWin32Error());
            }
            else
            {
                USBLog.WriteEntry("WTSRegisterSessionNotification succeeded for hidden form.");
            }

        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Unregisters while the handle is still valid, before the base class tears it down.
            if (!WTSUnRegisterSessionNotification(this.Handle))
            {
                USBLog.WriteEntry("WTSUnRegisterSessionNotification failed for hidden form : " + Marshal.GetLastWin32Error());
            }
            else
            {

                USBLog.WriteEntry("WTSUnRegisterSessionNotification succeeded for hidden form. ");

            }

            base.OnHandleDestroyed(e);
        }




        private void hiddenform_Load(object sender, EventArgs e)
        {

        }


        private void hiddenform_FormClosing(object sender, FormClosingEventArgs e)
        {

        }


        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_QUERYENDSESSION)
            {
                // A nonzero result tells Windows this window allows the session to end.
                m.Result = new IntPtr(1);
            }
            if (m.Msg == WM_ENDSESSION)
            {
                m.Result = new IntPtr(0);
                // A nonzero wParam means the session really is ending, so the form closes; with
                // zero it stays open.
                if (m.WParam != IntPtr.Zero)
                    Close();
            }

            if (m.Msg == WM_WTSSESSION_CHANGE)
            {
                // The codes are checked in separate ifs, but wParam holds a single code, so at
                // most one branch runs per message.
                if (m.WParam.ToInt32() == WTS_CONSOLE_CONNECT)
                {

                    USBLog.WriteEntry("Console connect in hidden form.");

                        // Only Win32Exception is caught; any other exception escapes WndProc.
                        try        //RUN userlogin.exe in currently logged in user
                        {
                            string path = Environment.GetEnvironmentVariable("windir");

                            // Adds a separator so the Windows directory ends in a backslash, for
                            // example C:\Windows\.
                            path += "\\";

                            string appPath = Application.StartupPath + "\\UserLogin.exe";

                            StringBuilder sb;

                            // The event starts unsignaled and no other code holds it, so WaitOne
                            // always times out. This gives a fixed 10000 ms (10 s) pause, and the
                            // message loop is blocked for that time.
                            EventWaitHandle w_event = new EventWaitHandle(false, EventResetMode.AutoReset);

                            w_event.WaitOne(10000, false);
                            w_event.Close();

                            // The out parameter's text is logged on both success and failure.
                            if (!Win32API.CreateProcessAsUser(appPath, path, "winlogon", out sb))
                            {

                                USBLog.WriteEntry("CreateProcessAsUser failed : " + sb.ToString());
                            }

                            else
                            {
                                USBLog.WriteEntry("CreateProcessAsUser success. Process RUN!!! : " + sb.ToString());

                            }

                        }
                        catch (Win32Exception e)
                        {
                            USBLog.WriteEntry("Exception starting userlogin in hidden form: " + e.Message);
                        }
                    

                }

                if (m.WParam.ToInt32() == WTS_CONSOLE_DISCONNECT)
                {

                    USBLog.WriteEntry("Console disconnect in hidden form.");

                    try
                    {
                        
                            //kill the user login process if running
                            Process[] processes = Process.GetProcessesByName("userlogin"); // get the process of userlogin

                            // Kills every process found with that name; if none match, the loop
                            // does nothing.
                            foreach (var item in processes)
                            {
                                item.Kill();
                            }
                        
                    }

                    catch (Exception error)
                    {
                        USBLog.WriteEntry("Exception in killing userlogin in hiddenform : " + error.ToString());
                    }
                }

                if (m.WParam.ToInt32() == WTS_SESSION_LOGON)
                {
                    USBLog.WriteEntry("session logon in hidden form.");

                    // The outer catch covers only Win32Exception from the launch steps below.
                    try
                    {
                        // first KILL userlogin 

                        try
                        {
                            Process[] processes = Process.GetProcessesByName("userlogin"); // get the process of userlogin

                            foreach (var item in processes)
                            {
                                item.Kill();
                            }
                        }

                        catch (Exception e)
                        {
                            USBLog.WriteEntry("Exception in killing userlogin in hiddenform : " + e.ToString());
                        }

                        string path = Environment.GetEnvironmentVariable("windir");

                        path += "\\";

                        string appPath = Application.StartupPath + "\\UserLogin.exe";

                        StringBuilder sb;

                        // Same fixed 10-second pause as in the console-connect branch, here after
                        // the old processes are killed.
                        EventWaitHandle w_event = new EventWaitHandle(false, EventResetMode.AutoReset);

                        w_event.WaitOne(10000, false);
                        w_event.Close();

                        if (!Win32API.CreateProcessAsUser(appPath, path, "winlogon", out sb))
                        {

                            USBLog.WriteEntry("CreateProcessAsUser failed : " + sb.ToString());
                        }

                        else
                        {
                            USBLog.WriteEntry("CreateProcessAsUser success. Process RUN!!! : " + sb.ToString());

                        }
                    }

                    catch (Win32Exception e)
                    {
                        USBLog.WriteEntry("Exception starting userlogin in hidden form: " + e.Message);

                    }
                }
            }



            // Every message, including the ones handled above, still goes on to default
            // processing.
            base.WndProc(ref m);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Zero client size and no border leave nothing visible; the form exists only to own a
        /// window handle for messages.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(0, 0);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "hiddenform";
            this.Text = "hiddenform";
            this.ResumeLayout(false);
        }


    }
}

/*
 * Hosts the protection service. Main hands the service to the service control manager. OnStart
 * builds the hidden form on a dedicated STA thread with its own message loop. OnStop marshals
 * Close onto that thread and then joins it, so the shared form and formThread fields must both be
 * set by OnStart first.
 */
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;

namespace USBService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new USBPratirodhService());
        }
    }

    /// <summary>
    /// The protection service that StartService starts: it runs the hidden form that follows
    /// session changes on a thread of its own.
    /// </summary>
    public class USBPratirodhService : ServiceBase
    {
        public const string Name = "USBPratirodh";
        private HiddenForm form;
        private Thread formThread;

        public USBPratirodhService()
        {
            ServiceName = Name;
        }

        protected override void OnStart(string[] args)
        {
            ManualResetEvent created = new ManualResetEvent(false);
            formThread = new Thread(() =>
            {
                form = new HiddenForm();
                created.Set();
                Application.Run(form);
            });
            formThread.SetApartmentState(ApartmentState.STA);
            formThread.Start();
            // Blocking until the form is assigned means OnStop never reads a null form once
            // OnStart has returned.
            created.WaitOne();
        }

        protected override void OnStop()
        {
            form.Invoke(new MethodInvoker(form.Close));
            formThread.Join();
        }
    }
}

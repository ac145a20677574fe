/*
 * Runs the database flow once in order, feeding each step's output into the next. The bound
 * device's ID goes into SearchDatabase. The anti-replay number it returns goes into
 * VerifyLoginCredentials, along with the MD5 of the password. Each step prints its out flag to the
 * console, and a failed step does not stop the later ones.
 */
using System;
using System.Data;
using dbdll;
using DevCtrlHelper;
using ZenraTec;

namespace Example
{
    /// <summary>
    /// Provisions the database, adds a user, binds a device to that user and logs in, as the
    /// product's programs do. Root's password comes from SECURITY_DB_ROOT_PASSWORD.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string rootPassword = Environment.GetEnvironmentVariable("SECURITY_DB_ROOT_PASSWORD") ?? "root_pass";
            string systemName = Environment.MachineName;

            // The delete runs before the create, in the same order the test fixture uses, and its
            // result is not checked.
            DBConnect.DeleteMysqlUser(out bool deleted);
            DBConnect.CreateMysqlUser(rootPassword, out bool created);
            Console.WriteLine("CreateMysqlUser: " + created);

            USBPratirodhServer.AddNewUser("alice", systemName, out bool added);
            Console.WriteLine("AddNewUser alice: " + added);

            DataTable device = new DataTable();
            foreach (string column in new[] { "user_name", "system_name", "device_id", "IsReadOnly", "IsAutoRun", "description" })
                device.Columns.Add(column, typeof(string));
            device.Rows.Add("alice", systemName, "USB\\VID_0781&PID_5567\\0001", "False", "False", "pen drive");
            USBPratirodhServer.BindDevice(device, out string deviceId, out bool bound);
            Console.WriteLine("BindDevice " + deviceId + ": " + bound);

            DBConnect.SearchDatabase(deviceId, "alice", systemName, out int antiReplay, out bool autorun, out bool found, out bool readOnly, out bool systemUser);
            Console.WriteLine("SearchDatabase: found " + found + ", anti-replay number " + antiReplay);

            Hash.GenerateMD5Hash("usbsec@123", out string password);
            // The password is passed as lowercase MD5 hex and the anti-replay number as a string,
            // so SearchDatabase must run first to supply it.
            DBConnect.VerifyLoginCredentials("alice", systemName, password, antiReplay.ToString(), out bool isAuth, out autorun, out readOnly);
            Console.WriteLine("VerifyLoginCredentials: " + isAuth);

            DevCtrlLogs.LogStatusMessage("Main", "VerifyLoginCredentials", "alice logged in: " + isAuth, "0");
            Console.WriteLine("Status line written to log/");
        }
    }
}

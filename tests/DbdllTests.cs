using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using dbdll;
using DevCtrlHelper;
using Xunit;
using ZenraTec;

namespace Security.Tests
{
    /// <summary>
    /// Tests in the "Database" collection run one at a time in xUnit, so these tests never change
    /// the shared tables while another test of that collection reads them.
    /// </summary>
    [Collection("Database")]
    public class DbdllTests
    {
        /// <summary>
        /// Name of the database handed to DatabaseFixture.Sql; the devices, users, notification and
        /// public_keys tables used here are read through it.
        /// </summary>
        const string Devices = "USBPDHDevices";

        /// <summary>
        /// One-row table in the column order BindDevice takes; the two flags go in as their
        /// ToString text, "True" or "False".
        /// </summary>
        internal static DataTable DeviceRow(string user, string system, string deviceId, bool readOnly, bool autorun)
        {
            DataTable dt = new DataTable();
            foreach (string column in new[] { "user_name", "system_name", "device_id", "IsReadOnly", "IsAutoRun", "description" })
                dt.Columns.Add(column, typeof(string));
            dt.Rows.Add(user, system, deviceId, readOnly.ToString(), autorun.ToString(), "a pen drive");
            return dt;
        }

        /// <summary>
        /// Table and condition are pasted into the SQL text, so only fixed test strings belong
        /// there; values go as parameters. count(*) comes back as a long, hence the 0L in the
        /// asserts.
        /// </summary>
        static object Count(string table, string where, params object[] values)
        {
            return DatabaseFixture.Sql(Devices, "select count(*) from " + table + " where " + where, values);
        }

        [Fact]
        public void Users_AreAddedOncePerSystemOrRoaming_ResetAndRemoved()
        {
            // Both a newly added user and a reset password are expected to hold this hash.
            Hash.GenerateMD5Hash("usbsec@123", out string defaultPassword);
            // A second add on the same system fails, a PC-USERS name cannot also be added as
            // roaming, and a roaming name cannot be added to a system.
            USBPratirodhServer.AddNewUser("alice", "PC-USERS", out bool added);
            USBPratirodhServer.AddNewUser("alice", "PC-USERS", out bool again);
            USBPratirodhServer.AddNewUser("alice", "Roaming-Users", out bool roamingTaken);
            USBPratirodhServer.AddNewUser("rover", "Roaming-Users", out bool roaming);
            USBPratirodhServer.AddNewUser("rover", "PC-USERS", out bool takenByRoaming);
            Assert.Equal(new[] { true, false, false, true, false }, new[] { added, again, roamingTaken, roaming, takenByRoaming });
            Assert.Equal(defaultPassword, DatabaseFixture.Sql(Devices, "select password from users where user_name='alice'"));

            // Only names added under Roaming-Users are listed.
            USBPratirodhServer.GetAllUniversalUsers(out string[] universal, out bool listed);
            Assert.True(listed);
            Assert.Contains("rover", universal);
            Assert.DoesNotContain("alice", universal);

            // The password is changed directly so the reset has something to undo.
            DatabaseFixture.Sql(Devices, "update users set password='changed' where user_name='alice'");
            USBPratirodhServer.ResetUserPassword("alice", "PC-USERS", out bool reset);
            Assert.True(reset);
            Assert.Equal(defaultPassword, DatabaseFixture.Sql(Devices, "select password from users where user_name='alice'"));

            // A bound device lets the test see RemoveUser delete the user's devices as well.
            USBPratirodhServer.BindDevice(DeviceRow("alice", "PC-USERS", "USB\\ALICE\\1", false, false), out _, out _);
            USBPratirodhServer.RemoveUser("alice", "PC-USERS", out bool removed);
            USBPratirodhServer.RemoveUser("alice", "PC-USERS", out bool removedTwice);
            Assert.True(removed);
            Assert.False(removedTwice);
            Assert.Equal(0L, Count("devices", "user_name='alice'"));

            // A user and device on a system of their own show RemoveSystemName deleting both; a
            // second call finds nothing and reports false.
            USBPratirodhServer.AddNewUser("bob", "PC-GONE", out _);
            USBPratirodhServer.BindDevice(DeviceRow("bob", "PC-GONE", "USB\\BOB\\1", false, false), out _, out _);
            USBPratirodhServer.RemoveSystemName("PC-GONE", out bool systemRemoved);
            USBPratirodhServer.RemoveSystemName("PC-GONE", out bool systemRemovedTwice);
            Assert.True(systemRemoved);
            Assert.False(systemRemovedTwice);
            Assert.Equal(0L, Count("devices", "system_name='PC-GONE'"));
            Assert.Equal(0L, Count("users", "system_name='PC-GONE'"));
        }

        [Fact]
        public void Devices_AreBoundForKnownUsers_ListedUnboundAndGivenOneKey()
        {
            USBPratirodhServer.AddNewUser("carol", "PC-DEV", out _);
            USBPratirodhServer.BindDevice(DeviceRow("carol", "PC-DEV", "USB\\CAROL\\1", true, true), out string boundId, out bool bound);
            // Binding for a user that was never added is refused, and the id comes back as
            // "ERROR_STRING".
            USBPratirodhServer.BindDevice(DeviceRow("nobody", "PC-DEV", "USB\\NOBODY\\1", true, true), out string refusedId, out bool refused);
            Assert.True(bound);
            Assert.Equal("USB\\CAROL\\1", boundId);
            Assert.False(refused);
            Assert.Equal("ERROR_STRING", refusedId);

            USBPratirodhServer.USBDeviceRegisteredOrNot("USB\\CAROL\\1", "PC-DEV", out bool registered);
            Assert.True(registered);
            USBPratirodhServer.GetTableData(out DataTable devices, out DataTable users, out bool read);
            Assert.True(read);
            DataRow row = devices.Rows.Cast<DataRow>().Single(r => (string)r["device_id"] == "USB\\CAROL\\1");
            // Seven values come back for six given: the "False" before the description is not in
            // DeviceRow's input, so binding sets that column.
            Assert.Equal(new object[] { "carol", "PC-DEV", "USB\\CAROL\\1", "True", "True", "False", "a pen drive" }, row.ItemArray);
            Assert.Contains(users.Rows.Cast<DataRow>(), r => (string)r["user_name"] == "carol");

            USBPratirodhServer.SetDeviceEncryptionKey("USB\\CAROL\\1", out bool keySet);
            DBConnect.GetDeviceEncryptionKey("USB\\CAROL\\1", out string first, out _);
            // A second call keeps the first key and still reports success.
            USBPratirodhServer.SetDeviceEncryptionKey("USB\\CAROL\\1", out bool keptSet);
            DBConnect.GetDeviceEncryptionKey("USB\\CAROL\\1", out string kept, out _);
            Assert.True(keySet && keptSet);
            Assert.Equal(first, kept);
            // The stored key, decrypted with the device id, is 32 uppercase hex digits, that is 16
            // bytes.
            rijndael.Decrypt("USB\\CAROL\\1", first, true, out string randomKey);
            Assert.Matches("^[0-9A-F]{32}$", randomKey);

            USBPratirodhServer.UnbindDevice("carol", "PC-DEV", "USB\\CAROL\\1", out bool unbound);
            // The second unbind finds no row and reports false.
            USBPratirodhServer.UnbindDevice("carol", "PC-DEV", "USB\\CAROL\\1", out bool unboundTwice);
            USBPratirodhServer.USBDeviceRegisteredOrNot("USB\\CAROL\\1", "PC-DEV", out bool stillRegistered);
            Assert.True(unbound);
            Assert.False(unboundTwice || stillRegistered);
        }

        [Fact]
        public void Admin_PasswordAndSecretAnswers()
        {
            // Starts from a known admin password whatever earlier runs left.
            USBPratirodhServer.ResetAdminPassword("admin-one", out bool reset);
            USBPratirodhServer.AdminLoginRequest("Administrator", "admin-one", out bool login);
            USBPratirodhServer.AdminLoginRequest("Administrator", "admin-two", out bool wrongLogin);
            Assert.True(reset && login);
            Assert.False(wrongLogin);

            // A change is refused unless the old password matches.
            USBPratirodhServer.ChangeAdminPassword("admin-wrong", "admin-two", out bool fromWrong);
            USBPratirodhServer.ChangeAdminPassword("admin-one", "admin-two", out bool changed);
            USBPratirodhServer.AdminLoginRequest("Administrator", "admin-two", out bool newLogin);
            Assert.False(fromWrong);
            Assert.True(changed && newLogin);

            // Answers are cleared directly so the form reads as not filled; empty answers count as
            // unfilled.
            DatabaseFixture.Sql("USBPDHAdmin", "update adminlogin set secret_answer_1='', secret_answer_2='', secret_answer_3=''");
            USBPratirodhServer.IsForgotPassFormFilled(out bool filledBefore);
            USBPratirodhServer.SetSecretAnswer("red", "cat", "paris", out bool set);
            USBPratirodhServer.IsForgotPassFormFilled(out bool filled);
            USBPratirodhServer.VerifySecretAnswers("red", "cat", "paris", out bool verified);
            USBPratirodhServer.VerifySecretAnswers("red", "dog", "paris", out bool wrongAnswers);
            Assert.False(filledBefore);
            Assert.True(set && filled && verified);
            Assert.False(wrongAnswers);
        }

        [Fact]
        public void Notifications_MoveToNotification2AndAreReadBack()
        {
            // With notification2 emptied and nothing pending, SetTotalNotifications reports false.
            DBConnect.DeleteNotification2(out _);
            USBPratirodhServer.SetTotalNotifications(out _, out bool nothingToMove);
            Assert.False(nothingToMove);
            USBPratirodhServer.SetClientNotification("first", "client-a", "10:00", out bool stored);
            USBPratirodhServer.SetClientNotification("second", "client-b", "10:01", out _);
            Assert.True(stored);

            // Moving returns the last message moved and leaves the notification table empty.
            USBPratirodhServer.SetTotalNotifications(out string last, out bool moved);
            Assert.True(moved);
            Assert.Equal("second", last);
            Assert.Equal(0L, DatabaseFixture.Sql(Devices, "select count(*) from notification"));

            USBPratirodhServer.GetClientsNotification(out DataTable dt, out bool read);
            Assert.True(read);
            // Rows are read back in the order they were stored.
            Assert.Equal(new[] { "first client-a 10:00", "second client-b 10:01" },
                dt.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1] + " " + r[2]));
        }

        [Fact]
        public void EventLogger_StoresAndReturnsClientEvents()
        {
            // Cleared first so the read-back holds exactly the two rows below.
            DBConnect.DeleteEventlogger(out _);
            DataTable events = new DataTable();
            // Column order matters, since rows are compared as joined ItemArray text.
            foreach (string column in new[] { "SystemName", "IPAddress", "Source", "Destination", "Action", "Time" })
                events.Columns.Add(column, typeof(string));
            events.Rows.Add("PC-EV", "client-ip", "E:\\a.txt", "C:\\a.txt", "Copy", "11:00");
            events.Rows.Add("PC-EV", "client-ip", "E:\\b.txt", "", "Delete", "11:01");

            USBPratirodhServer.Set_EventLogger(events, out bool stored);
            USBPratirodhServer.Get_EventLogger(out DataTable read, out bool readOk);
            Assert.True(stored && readOk);
            Assert.Equal(events.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)),
                read.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }

        [Fact]
        public void GetSystemNames_ListsTheLicenceKeyRows()
        {
            // A fresh Guid makes the key text differ on every run.
            DatabaseFixture.Sql(Devices, "insert into public_keys values(@p0,'','','PC-NAMED','')", "<RSAKeyValue>" + Guid.NewGuid() + "</RSAKeyValue>");
            // The names array may be longer than count; only the first count entries are
            // meaningful.
            USBPratirodhServer.GetSystemNames(out string[] names, out int count, out bool listed);
            Assert.True(listed);
            // The count covers every public_keys row, not only the one inserted here.
            Assert.Equal(Convert.ToInt32(DatabaseFixture.Sql(Devices, "select count(*) from public_keys")), count);
            Assert.Contains("PC-NAMED", names.Take(count));
        }

        [Fact]
        public void DevCtrlLogs_AppendsOneLinePerCallToTheProcessLog()
        {
            Process self = Process.GetCurrentProcess();
            // Mono's MONO_IOMAP does not map the trailing backslash of "log\" when creating the
            // folder, so the folder is made here as an install would ship it.
            string log = Path.Combine(Directory.CreateDirectory("log").FullName, self.ProcessName + ".txt");
            // Lines already in the log from earlier calls in this process are counted so only new
            // ones are checked.
            int before = File.Exists(log) ? File.ReadAllLines(log).Length : 0;

            DevCtrlLogs.LogStatusMessage("TestFunction", "TestApi", "a message", "42");

            string[] lines = File.ReadAllLines(log);
            Assert.Equal(before + 2, lines.Length);
            // Date first, then tab-separated process name and id, function, API, message and code.
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} .+\tDevice Control: " + self.ProcessName + @"\(" + self.Id + @"\)\tTestFunction\tTestApi\ta message\t42$", lines[before]);
        }
    }
}

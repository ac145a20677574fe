/*
 * Runs the uninstaller's console and windowed programs end to end against the device state file
 * and registry that ProgramRun sets up, then checks device states, registry keys and the uninstall
 * counter. The windowed tests find the uninstall window by its exact title through xdotool.
 * Message boxes carry that same title, so Windows counts them together with the form. StartWindow
 * must run before Submit, because Submit clicks into the window it finds, and Submit returns how
 * many boxes it dismissed.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using dbdll;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection run one after another, so these runs do not overlap the
    /// database tests that share its rows.
    /// </summary>
    [Collection("Database")]
    public class UninstallerTests : IDisposable
    {
        /// <summary>
        /// The search anchors this title with ^ and $, so only the form and its boxes match, never
        /// a window whose name merely contains it.
        /// </summary>
        const string Title = "USB Pratirodh Single PC Version Uninstall";
        /// <summary>
        /// Registry path whose presence means the product is still installed; the uninstall tests
        /// expect it gone afterwards.
        /// </summary>
        const string Product = "LocalMachine/software/usbpratirodh";
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own run; Dispose
        /// releases it.
        /// </summary>
        readonly ProgramRun run = new ProgramRun();

        public void Dispose()
        {
            run.Dispose();
        }

        /// <summary>
        /// Stored form of the uninstall password: SHA-1 of the UTF-16 little-endian bytes in
        /// Base64, so the 20-byte digest becomes a 28-character string.
        /// </summary>
        static string UninstallHash(string password)
        {
            return Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.Unicode.GetBytes(password)));
        }

        string[] DeviceStates()
        {
            // Each line is a device id followed by enabled or disabled, in the same form the tests
            // write.
            return File.ReadAllLines(run.Devices);
        }

        static int Windows()
        {
            // xdotool prints one window id per line; blank lines are dropped so that no match
            // counts as zero, not as one empty entry.
            return ProgramRun.Xdotool("search --onlyvisible --name \"^" + Title + "$\"").Split('\n').Count(line => line.Trim().Length > 0);
        }

        /// <summary>Types into the password box and presses Enter; returns how many message boxes followed.</summary>
        static int Submit(string password)
        {
            // Without a window manager a click gives the password box the keyboard back. Boxes close
            // with Escape: the release of an Enter that closed one would reach the password box.
            ProgramRun.Xdotool("mousemove --window " + ProgramRun.Xdotool("search --onlyvisible --name \"^" + Title + "$\"").Trim() + " 314 137 click 1");
            // Lets the click move focus before any keys are typed.
            System.Threading.Thread.Sleep(500);
            // An empty password sends only Return, which is how the empty-box refusal is tested.
            if (password.Length > 0)
                ProgramRun.Xdotool("type --delay 40 " + password);
            ProgramRun.Xdotool("key Return");
            int boxes = 0;
            // Boxes can follow one another, so after each one it waits again for a window beyond
            // the form; the count ends when none appears within the limit.
            while (ProgramRun.WaitFor(() => Windows() > 1, 6))
            {
                ProgramRun.Xdotool("key Escape");
                boxes++;
                // Waiting for the box to close keeps the same box from being counted twice.
                ProgramRun.WaitFor(() => Windows() < 2, 5);
            }
            return boxes;
        }

        System.Diagnostics.Process StartWindow(string folder)
        {
            var process = run.Start("Uninstaller.exe", "", folder);
            // Exactly one window means the form is up and no message box is showing.
            Assert.True(ProgramRun.WaitFor(() => Windows() == 1));
            // The extra pause lets the form finish loading before Submit clicks into it.
            System.Threading.Thread.Sleep(1500);
            return process;
        }

        static string Counter(string folder)
        {
            // The failed-attempt counter is read as text, so tests compare it with strings such as
            // "0" and "12".
            return XDocument.Load(Path.Combine(folder, "uninstall.xml")).Root.Element("Uninstall").Value;
        }

        [Fact]
        public void UninstallerConsole_EnablesTheDevices_UnregistersTheMenu_AndDeletesTheProductKey()
        {
            // Only A1 is given to the install, so the test expects just A1 enabled and B2 left as
            // it was.
            File.WriteAllLines(run.Devices, new[] { "USB\\VID_0781&PID_5567\\A1 disabled", "USB\\OTHER\\B2 disabled" });
            string folder = run.Install("hash", "USB\\VID_0781&PID_5567\\A1");

            ProgramRun.CloseBoxesUntilExit(run.Start("UninstallerConsole.exe", "", folder));

            Assert.Equal(new[] { "USB\\VID_0781&PID_5567\\A1 enabled", "USB\\OTHER\\B2 disabled" }, DeviceStates());
            Assert.False(run.Exists(Product));
            // Menu removal is awaited rather than checked once, since it may finish after the
            // program exits.
            Assert.True(ProgramRun.WaitFor(() => !run.Exists(ContextMenuTests.Menu)));
        }

        [Fact]
        public void UninstallerConsole_StopsAtOnceWhileUserConsoleOrSimpleContextMenuRuns()
        {
            File.WriteAllLines(run.Devices, new[] { "USB\\BUSY\\1 disabled" });
            string folder = run.Install("hash", "USB\\BUSY\\1");
            foreach (string name in new[] { "UserConsole", "SimpleContextMenu" })
            {
                // Any program of that name: Mono names the processes of managed programs mono-sgen.
                string program = Path.Combine(ZenraTecDatabaseTests.TempDir(), name);
                // Copying sleep gives a native process with exactly the name the uninstaller looks
                // for; the argument 60 keeps it alive for the whole run.
                System.Diagnostics.Process.Start("cp", "/bin/sleep " + program).WaitForExit();
                var running = System.Diagnostics.Process.Start(program, "60");
                try
                {
                    ProgramRun.CloseBoxesUntilExit(run.Start("UninstallerConsole.exe", "", folder), 30);
                }
                finally
                {
                    // Killing in finally frees the name even when the run fails, so the next
                    // program or test is not blocked.
                    running.Kill();
                }
            }
            // Both wordings must appear in the shared output, one from each refused run.
            Assert.Contains("Applications are in use,Close the applications and Try Again", run.Output.ToString());
            Assert.Contains("Applications is in use,Close the application and Try Again", run.Output.ToString());
            Assert.Equal(new[] { "USB\\BUSY\\1 disabled" }, DeviceStates());
            Assert.True(run.Exists(Product) && run.Exists(ContextMenuTests.Menu));
        }

        [Fact]
        public void Uninstaller_RefusesEmptyAndShortPasswords_WithoutCounting()
        {
            string folder = run.Install(UninstallHash("right-password"));
            var process = StartWindow(folder);
            // Each refusal shows one box, and the counter stays "0" because these inputs are
            // rejected before any comparison.
            Assert.Equal(1, Submit(""));
            Assert.Equal(1, Submit("abc"));
            Assert.Equal("0", Counter(folder));
            Assert.False(process.HasExited);
        }

        [Fact]
        public void Uninstaller_CountsWrongPasswords_BlocksAtTheFifth_AndStaysBlocked()
        {
            string folder = run.Install(UninstallHash("right-password"));
            var process = StartWindow(folder);
            for (int attempt = 1; attempt < 5; attempt++)
            {
                // Each of attempts 1 to 4 shows two boxes and raises the counter by exactly one.
                Assert.Equal(2, Submit("wrong-password"));
                Assert.Equal(attempt.ToString(), Counter(folder));
            }
            Assert.Equal(2, Submit("wrong-password"));
            // At the fifth wrong attempt the stored value becomes "12" rather than "5", and a
            // later start is refused.
            Assert.Equal("12", Counter(folder));
            // Application.Exit closes the window and ends the program.
            Assert.True(ProgramRun.WaitFor(() => Windows() == 0, 10));
            run.Dispose();
            Assert.True(run.Exists(Product));

            // A fresh start on the blocked folder still opens a window; closing its boxes ends it
            // without asking for a password.
            var blocked = run.Start("Uninstaller.exe", "", folder);
            Assert.True(ProgramRun.WaitFor(() => Windows() > 0));
            ProgramRun.CloseBoxesUntilExit(blocked, 30);
        }

        [Fact]
        public void Uninstaller_WithTheRightPassword_UninstallsAndEnablesEveryDevice()
        {
            USBPratirodhServer.AddNewUser("rollback-user", "PC-ROLLBACK", out _);
            // A device bound only in the database shows that uninstall enables devices recorded
            // there as well as those in the install list.
            USBPratirodhServer.BindDevice(DbdllTests.DeviceRow("rollback-user", "PC-ROLLBACK", "USB\\ROLLBACK\\1", false, false), out _, out _);
            File.WriteAllLines(run.Devices, new[] { "USB\\ROLLBACK\\1 disabled", "USB\\XML\\2 disabled", "USB\\OTHER\\3 disabled" });
            string folder = run.Install(UninstallHash("right-password"), "USB\\XML\\2");

            var process = StartWindow(folder);
            Submit("right-password");
            ProgramRun.CloseBoxesUntilExit(process);

            // A completed uninstall exits with code 1.
            Assert.Equal(1, process.ExitCode);
            Assert.Equal(new[] { "USB\\ROLLBACK\\1 enabled", "USB\\XML\\2 enabled", "USB\\OTHER\\3 disabled" }, DeviceStates());
            Assert.False(run.Exists(Product));
            Assert.False(run.Exists("LocalMachine/software/solroria"));
            Assert.Contains("UnInstallation : BtnNext_Click : UnInstallation Complete", run.EventLog());
            Assert.True(ProgramRun.WaitFor(() => !run.Exists(ContextMenuTests.Menu)));
        }

        [Fact]
        public void Uninstaller_WithoutTheVendorKey_StillCompletes()
        {
            string folder = run.Install(UninstallHash("right-password"));
            // Registry keys are folders under run.Registry, so deleting the folder removes the key
            // before the uninstaller starts.
            Directory.Delete(Path.Combine(run.Registry, "LocalMachine", "software", "solroria"), true);

            var process = StartWindow(folder);
            Submit("right-password");
            ProgramRun.CloseBoxesUntilExit(process);

            Assert.False(run.Exists(Product));
            Assert.Contains("UnInstallation : BtnNext_Click : UnInstallation Complete", run.EventLog());
        }
    }
}

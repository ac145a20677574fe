using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Runs the programs of bin/ as a user would, each in its own process under Xvfb, with Mono's
    /// registry and event log kept in folders of the test's own.
    /// </summary>
    public class ProgramRun
    {
        public static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
        public readonly string Registry = ZenraTecDatabaseTests.TempDir();
        public readonly string Events = ZenraTecDatabaseTests.TempDir();

        public Process Start(string program, string arguments, string folder = null)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(folder ?? Bin, program) + "\" " + arguments);
            info.UseShellExecute = false;
            info.WorkingDirectory = folder ?? Bin;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Events;
            return Process.Start(info);
        }

        /// <summary>Waits for the program to end, pressing Enter in each box it leaves open.</summary>
        public static void CloseBoxesUntilExit(Process process, int seconds = 90)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); !process.WaitForExit(2000);)
            {
                if (DateTime.Now > end)
                {
                    process.Kill();
                    throw new TimeoutException("the program did not end");
                }
                Process.Start("xdotool", "key Return").WaitForExit();
            }
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 60)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); !condition(); System.Threading.Thread.Sleep(200))
                if (DateTime.Now > end)
                    return false;
            return true;
        }

        public string EventLog()
        {
            return string.Join("\n", Directory.GetFiles(Events, "*", SearchOption.AllDirectories).Select(File.ReadAllText));
        }
    }

    public class ContextMenuTests
    {
        readonly ProgramRun run = new ProgramRun();

        string MenuKey(string sub = "")
        {
            return Path.Combine(run.Registry, "ClassesRoot", "folder", "shell", "usbscanner contextmenu", sub);
        }

        [Fact]
        public void Register_WritesTheFolderMenuEntry_AndUnregisterRemovesIt()
        {
            ProgramRun.CloseBoxesUntilExit(run.Start("SimpleContextMenu.exe", ""));
            XElement[] entry = XDocument.Load(Path.Combine(MenuKey(), "values.xml")).Root.Elements().ToArray();
            Assert.Equal("USB Malware Scanner", entry.Single(v => (string)v.Attribute("name") == "").Value);
            Assert.Equal(ProgramRun.Bin + "\\mps.ico", entry.Single(v => (string)v.Attribute("name") == "icon").Value);
            Assert.Equal("\"" + Path.Combine(ProgramRun.Bin, "SimpleContextMenu.exe") + "\" \"%L\"",
                XDocument.Load(Path.Combine(MenuKey("command"), "values.xml")).Root.Element("value").Value);

            ProgramRun.CloseBoxesUntilExit(run.Start("SimpleContextMenu.exe", "-unregister"));
            Assert.False(Directory.Exists(MenuKey()));
            ProgramRun.CloseBoxesUntilExit(run.Start("SimpleContextMenu.exe", "-register"));
            Assert.True(File.Exists(Path.Combine(MenuKey("command"), "values.xml")));
        }

        [Fact]
        public void Unregister_WithoutAnEntry_ShowsTheErrorBox()
        {
            Process process = run.Start("SimpleContextMenu.exe", "-unregister");
            Assert.False(process.WaitForExit(8000));
            ProgramRun.CloseBoxesUntilExit(process);
            Assert.Contains("USBScannerContextMenu: exception **** :", run.EventLog());
        }

        [Fact]
        public void Scan_DeletesEicarFilesInTheFolderTree_AndKeepsCleanFiles()
        {
            string folder = ZenraTecDatabaseTests.TempDir();
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            const string eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
            File.WriteAllText(Path.Combine(folder, "eicar.com"), eicar);
            File.WriteAllText(Path.Combine(folder, "sub", "eicar.txt"), eicar);
            File.WriteAllText(Path.Combine(folder, "clean.txt"), eicar + "\n");
            File.WriteAllText(Path.Combine(folder, "sub", "clean.txt"), "clean");

            Process process = run.Start("SimpleContextMenu.exe", "\"" + folder + "\"");
            Assert.True(ProgramRun.WaitFor(() => !File.Exists(Path.Combine(folder, "sub", "eicar.txt")) && !File.Exists(Path.Combine(folder, "eicar.com"))));
            Assert.False(process.WaitForExit(3000));
            ProgramRun.CloseBoxesUntilExit(process);

            Assert.Equal(new[] { "clean.txt", "clean.txt" }, Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(Path.GetFileName));
            Assert.Contains("USBScanner : malware removed : " + folder + "/sub/eicar.txt", run.EventLog());
        }
    }

    public class USBServiceTests
    {
        [Fact]
        public void Service_RegistersForSessionNotices_AndUnregistersWhenStopped()
        {
            ProgramRun run = new ProgramRun();
            string lockFile = Path.Combine(run.Events, "USBService.lock");
            ProcessStartInfo info = new ProcessStartInfo("mono-service", "-l:\"" + lockFile + "\" \"" + Path.Combine(ProgramRun.Bin, "USBService.exe") + "\"");
            info.UseShellExecute = false;
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + run.Events;
            Process.Start(info).WaitForExit();
            try
            {
                Assert.True(ProgramRun.WaitFor(() => run.EventLog().Contains("WTSRegisterSessionNotification succeeded for hidden form.")));
            }
            finally
            {
                Process.Start("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
            }
            Assert.True(ProgramRun.WaitFor(() => run.EventLog().Contains("WTSUnRegisterSessionNotification succeeded for hidden form.")));
        }
    }
}

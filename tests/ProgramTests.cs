using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Runs the programs of bin/ as a user would, each in its own process under Xvfb, with Mono's
    /// registry and event log kept in folders of the test's own.
    /// </summary>
    public class ProgramRun : IDisposable
    {
        /// <summary>
        /// bin/ lies two folders above the test output folder.
        /// </summary>
        public static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
        /// <summary>
        /// Each run gets its own folders, so registry keys, events and the device file never carry
        /// over between tests.
        /// </summary>
        public readonly string Registry = ZenraTecDatabaseTests.TempDir();
        public readonly string Events = ZenraTecDatabaseTests.TempDir();
        public readonly string Devices = Path.Combine(ZenraTecDatabaseTests.TempDir(), "devices.txt");
        public readonly StringBuilder Output = new StringBuilder();
        /// <summary>
        /// Every started process is kept so Dispose can kill those still running.
        /// </summary>
        readonly System.Collections.Generic.List<Process> started = new System.Collections.Generic.List<Process>();

        /// <summary>Ends what a failed test left running, so that no window of it stays for the next test.</summary>
        public void Dispose()
        {
            foreach (Process process in started.Where(p => !p.HasExited))
                process.Kill();
        }

        public Process Start(string program, string arguments, string folder = null)
        {
            // Only the program path is quoted; arguments pass as given, so callers quote their own
            // paths.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(folder ?? Bin, program) + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.WorkingDirectory = folder ?? Bin;
            // Lets Mono accept backslashes and case-mismatched names in the programs'
            // Windows-style paths.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Events;
            // Points at a file inside this run's own folder.
            info.EnvironmentVariables["SETUPAPI_DEVICES"] = Devices;
            Process process = Process.Start(info);
            started.Add(process);
            // Output and error events arrive on other threads, possibly at once, so the builder is
            // locked.
            process.OutputDataReceived += (sender, e) => { lock (Output) Output.AppendLine(e.Data); };
            process.ErrorDataReceived += (sender, e) => { lock (Output) Output.AppendLine(e.Data); };
            // Both streams are drained so the child never blocks on a full pipe.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>A copy of bin/ as an install leaves it: uninstall.xml with these devices, the product's registry keys, the menu entry.</summary>
        public string Install(string uninstallPassword, params string[] xmlDevices)
        {
            // A copy, so changing uninstall.xml never touches the shared bin/.
            string folder = ZenraTecDatabaseTests.TempDir();
            foreach (string file in Directory.GetFiles(Bin))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            XDocument xml = XDocument.Load(Path.Combine(folder, "uninstall.xml"));
            xml.Root.Add(xmlDevices.Select(id => new XElement("deviceid", id)));
            xml.Save(Path.Combine(folder, "uninstall.xml"));
            // Mono keeps each registry key as a folder with a values.xml; the Uninstall value
            // holds the uninstall password.
            string product = Directory.CreateDirectory(Path.Combine(Registry, "LocalMachine", "software", "usbpratirodh")).FullName;
            new XElement("values", new XElement("value", new XAttribute("name", "Uninstall"), new XAttribute("type", "string"), uninstallPassword))
                .Save(Path.Combine(product, "values.xml"));
            Directory.CreateDirectory(Path.Combine(Registry, "LocalMachine", "software", "solroria", "settings"));
            // Registering the menu entry is part of the install; any box it shows is closed.
            CloseBoxesUntilExit(Start("SimpleContextMenu.exe", "-register", folder));
            return folder;
        }

        public bool Exists(string key)
        {
            // The key is a path relative to the registry folder.
            return Directory.Exists(Path.Combine(Registry, key));
        }

        public static string Xdotool(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("xdotool", arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall the child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>Waits for the program to end, closing each box it leaves open with Escape.</summary>
        public static void CloseBoxesUntilExit(Process process, int seconds = 90)
        {
            // Checks every 2 seconds and presses Escape after each failed check; with the default
            // 90 seconds that is at most about 45 presses before kill and throw.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); !process.WaitForExit(2000);)
            {
                if (DateTime.Now > end)
                {
                    process.Kill();
                    throw new TimeoutException("the program did not end");
                }
                Xdotool("key Escape");
            }
            // The wait without a timeout also lets the redirected output handlers finish.
            process.WaitForExit();
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 60)
        {
            // Polls every 200 ms and returns false on timeout instead of throwing, so the caller
            // asserts.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); !condition(); System.Threading.Thread.Sleep(200))
                if (DateTime.Now > end)
                    return false;
            return true;
        }

        public string EventLog()
        {
            // All event files under the folder, at any depth, as one text.
            return string.Join("\n", Directory.GetFiles(Events, "*", SearchOption.AllDirectories).Select(File.ReadAllText));
        }
    }

    public class ContextMenuTests : IDisposable
    {
        readonly ProgramRun run = new ProgramRun();

        public void Dispose()
        {
            run.Dispose();
        }

        /// <summary>
        /// Relative to the registry folder, as the folder shell key under ClassesRoot.
        /// </summary>
        internal const string Menu = "ClassesRoot/folder/shell/usbscanner contextmenu";

        string MenuKey(string sub = "")
        {
            return Path.Combine(run.Registry, Menu, sub);
        }

        [Fact]
        public void Register_WritesTheFolderMenuEntry_AndUnregisterRemovesIt()
        {
            ProgramRun.CloseBoxesUntilExit(run.Start("SimpleContextMenu.exe", ""));
            XElement[] entry = XDocument.Load(Path.Combine(MenuKey(), "values.xml")).Root.Elements().ToArray();
            // The value with an empty name is the key's default value, the menu text.
            Assert.Equal("USB Malware Scanner", entry.Single(v => (string)v.Attribute("name") == "").Value);
            Assert.Equal(ProgramRun.Bin + "\\mps.ico", entry.Single(v => (string)v.Attribute("name") == "icon").Value);
            Assert.Equal("\"" + Path.Combine(ProgramRun.Bin, "SimpleContextMenu.exe") + "\" \"%L\"",
                XDocument.Load(Path.Combine(MenuKey("command"), "values.xml")).Root.Element("value").Value);

            ProgramRun.CloseBoxesUntilExit(run.Start("SimpleContextMenu.exe", "-unregister"));
            Assert.False(Directory.Exists(MenuKey()));
        }

        [Fact]
        public void Unregister_WithoutAnEntry_ShowsTheErrorBox()
        {
            Process process = run.Start("SimpleContextMenu.exe", "-unregister");
            // Still running after 8 seconds means the error box is up rather than the program
            // ending.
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
            // The trailing newline makes this file differ from the exact content, and it is
            // expected to be kept.
            File.WriteAllText(Path.Combine(folder, "clean.txt"), eicar + "\n");
            File.WriteAllText(Path.Combine(folder, "sub", "clean.txt"), "clean");

            Process process = run.Start("SimpleContextMenu.exe", "\"" + folder + "\"");
            Assert.True(ProgramRun.WaitFor(() => !File.Exists(Path.Combine(folder, "sub", "eicar.txt")) && !File.Exists(Path.Combine(folder, "eicar.com"))));
            // The program stays open after deleting, waiting on its box.
            Assert.False(process.WaitForExit(3000));
            ProgramRun.CloseBoxesUntilExit(process);

            Assert.Equal(new[] { "clean.txt", "clean.txt" }, Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(Path.GetFileName));
            // The logged path uses the forward slash of the Linux path given.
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
            // mono-service writes the service's process id to the lock file and returns once it is
            // started.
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
                // In finally so the service is stopped even when the first assertion fails; kill
                // sends SIGTERM, and the stop is expected to log the unregister.
                Process.Start("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
            }
            Assert.True(ProgramRun.WaitFor(() => run.EventLog().Contains("WTSUnRegisterSessionNotification succeeded for hidden form.")));
        }
    }
}

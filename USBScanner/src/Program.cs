using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace USBScanner
{
    /// <summary>
    /// USB Malware Scanner: deletes every file under a folder whose MD5 is in signatures.txt, the
    /// list shipped beside the program (one lowercase hex MD5 a line), and tells the user the result.
    /// </summary>
    public class Program
    {
        private static EventLog USBLog;

        [STAThread]
        public static void Main(string[] args)
        {
            USBLog = new EventLog();
            USBLog.Source = "USBPratirodh";

            // The folder comes as the shell writes it, ending in a backslash ("E:\").
            string folder = args[0].Replace('\\', Path.DirectorySeparatorChar);
            HashSet<string> signatures = new HashSet<string>(File.ReadAllLines(Path.Combine(Application.StartupPath, "signatures.txt")));

            List<string> removed = new List<string>();
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                if (signatures.Contains(GenerateFileMD5Hash(file)))
                {
                    File.Delete(file);
                    removed.Add(file);
                    USBLog.WriteEntry("USBScanner : malware removed : " + file);
                }
            }

            if (removed.Count == 0)
            {
                MessageBox.Show("No malware found in " + args[0], "USB Malware Scanner", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("Malware removed:\n" + string.Join("\n", removed.ToArray()), "USB Malware Scanner", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private static string GenerateFileMD5Hash(string file)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(file))
            {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (byte b in md5.ComputeHash(stream))
                {
                    stringBuilder.Append(b.ToString("x2"));
                }
                return stringBuilder.ToString();
            }
        }
    }
}

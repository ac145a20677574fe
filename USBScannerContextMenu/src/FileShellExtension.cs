using Microsoft.Win32;
using System.Linq;
using System.Windows.Forms;


namespace USBScannerContextMenu
{
    /// <summary>
    /// Writes under HKEY_CLASSES_ROOT, so registering and unregistering need rights to change
    /// machine-wide class keys.
    /// </summary>
    static class FileShellExtension
    {
        /// Adds or updates the menu item on the context menu for files of the specified type registered on this machine
        public static void Register(string fileType, string shellKeyName, string menuText, string menuCommand, string ApplicationPath)
        {
            string keyPath = string.Format(@"{0}\shell\{1}", fileType, shellKeyName);

            // The shell key's default value is the menu caption; its "icon" value is read from the
            // folder passed in, so mps.ico must sit there.
            using (RegistryKey shellKey = Registry.ClassesRoot.CreateSubKey(keyPath))
            {
                shellKey.SetValue(null, menuText);
                shellKey.SetValue("icon", ApplicationPath + "\\mps.ico");
            }

            // The command subkey must exist beside the caption or the entry has nothing to run.
            using (RegistryKey commandKey = Registry.ClassesRoot.CreateSubKey(string.Format(@"{0}\command", keyPath)))
            {
                commandKey.SetValue(null, menuCommand);
            }
        }

        /// Removes the menu item from the context menu for files of the specified type registered on this machine
        public static void Unregister(string fileType, string shellKeyName)
        {
            string keyPath = string.Format(@"{0}\shell\{1}", fileType, shellKeyName);
            // Deletes the whole entry including its command subkey; throws if the entry is not
            // registered.
            Registry.ClassesRoot.DeleteSubKeyTree(keyPath);
        }
    }
}

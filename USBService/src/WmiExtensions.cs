/*
 * Gives WMI searchers a First helper that returns the first query result.
 */
using System.Management;

namespace USBService
{
    public static class WmiExtensions
    {
        public static ManagementObject First(this ManagementObjectSearcher searcher)
        {
            ManagementObject first = null;
            foreach (ManagementBaseObject o in searcher.Get())
            {
                first = (ManagementObject)o;
                break;
            }

            // Stays null when the query returns no objects.
            return first;
        }

    }
}

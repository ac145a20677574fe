using System.Collections.Generic;
using MySql.Data.MySqlClient;
using ZenraTec;

namespace Uninstaller
{
    /// <summary>
    /// Enables again every device registered in the database, as the uninstall does for the
    /// devices of uninstall.xml.
    /// </summary>
    class RollbackDevices
    {
        public void ReadDatabase()
        {
            List<string> deviceIds = new List<string>();
            DBConnect.Initialize("USBPDHDevices");
            if (DBConnect.OpenConnection() == true)
            {
                MySqlDataReader dataReader = new MySqlCommand("select device_id from devices", DBConnect.connection).ExecuteReader();
                while (dataReader.Read())
                {
                    deviceIds.Add(dataReader["device_id"].ToString());
                }
                dataReader.Close();
                DBConnect.CloseConnection();
            }
            foreach (string deviceId in deviceIds)
            {
                Form1.Enforcement(true, deviceId);
            }
        }
    }
}

/*
 * Static data-access methods for users, systems, USB devices, notifications, event logs and the
 * admin login, each reporting its outcome through an out bool. Every method calls
 * DBConnect.Initialize with one of two names ("USBPDHDevices" or "USBPDHAdmin"), then
 * OpenConnection, runs its commands on the static DBConnect.connection, and calls CloseConnection.
 * Exceptions inside the try blocks are written to the console and turned into a false result.
 * Notifications pass through two tables: SetClientNotification writes to notification,
 * SetTotalNotifications moves those rows into notification2, and GetClientsNotification reads
 * notification2.
 */
using System;
using System.Linq;
using System.Data;
using ZenraTec;
using MySql.Data.MySqlClient;

namespace dbdll
{
    /// <summary>
    /// Holds no state of its own. All connection state lives in the static DBConnect, so each
    /// method runs Initialize again before opening, and its normal paths leave the connection
    /// closed.
    /// </summary>
    public class USBPratirodhServer
    {
        /// <summary>
        /// Collects user_name from every users row whose system_name is Roaming-Users. The names go
        /// first into a 5000-slot buffer and are then copied into an array sized to the row count,
        /// so Users.Length equals the number of rows read. IsSuccess is true only when at least one
        /// row came back. An empty result gives false with a zero-length array, the same as a
        /// failed connection.
        /// </summary>
        public static void GetAllUniversalUsers(out string[] Users, out bool IsSuccess)
        {
                    IsSuccess = false;
                    // Called before the try, so an exception thrown by Initialize reaches the
                    // caller instead of becoming IsSuccess false.
                    DBConnect.Initialize("USBPDHDevices");
                    // Fixed capacity. A 5001st row makes str[i] throw IndexOutOfRangeException,
                    // which the catch turns into IsSuccess false. Users is then still the empty
                    // array, because it is only reassigned after the loop.
                    string[] str = new string[5000];
                    // Assigned before the try so the out parameter has a value on every path,
                    // including the catch.
                    Users = new string[0];  
                    try
                     {
                        if (DBConnect.OpenConnection() == true)
                        {
                            int i = 0;
                            MySqlCommand cmd = new MySqlCommand("select * from users where system_name='Roaming-Users'", DBConnect.connection);
                            MySqlDataReader dataReader2 = cmd.ExecuteReader();
                            while (dataReader2.Read())
                            {
                            str[i] = dataReader2["user_name"].ToString();
                                i++;
                                IsSuccess = true;
                            }

                            dataReader2.Close();
                            // Trims to exactly i entries. For example, 3 roaming rows give a
                            // 3-element array holding str[0] to str[2].
                            Users = new string[i];
                            for (int j = 0; j < i; j++)
                            {
                                Users[j] = str[j];
                            }
                         DBConnect.CloseConnection();
                         }
                        else
                         {
                              Console.WriteLine("Error in opening connection to db");
                         }
                }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Exception occurred in GetAllUniversalUsers "+ex.Message);
                        IsSuccess = false;
                    }
              }

        /// <summary>
        /// Returns every row of notification2, the table SetTotalNotifications fills, in a
        /// seven-column string table. Only message, client_ip and time are read. Rows.Add with
        /// three values leaves isReadOnly, isAutoRun, isSystemUser and description as DBNull. The
        /// columns are added only after a successful open, so on a failed open dt is an empty table
        /// with no columns.
        /// </summary>
        public static void GetClientsNotification(out DataTable dt, out bool IsSuccess)
        {
            dt = new DataTable();
            IsSuccess = false;
            DBConnect.Initialize("USBPDHDevices");

            try
            {
                if (DBConnect.OpenConnection() == true)
                {
                    dt.Columns.Add("message", typeof(string));
                    dt.Columns.Add("client_ip", typeof(string));
                    dt.Columns.Add("time", typeof(string));
                    dt.Columns.Add("isReadOnly", typeof(string));
                    dt.Columns.Add("isAutoRun", typeof(string));
                    dt.Columns.Add("isSystemUser", typeof(string));
                    dt.Columns.Add("description", typeof(string));


                    MySqlCommand cmd = new MySqlCommand("select * from notification2", DBConnect.connection);
                    MySqlDataReader dataReader2 = cmd.ExecuteReader();
                    while (dataReader2.Read())
                    {
                        dt.Rows.Add(dataReader2["message"].ToString(), dataReader2["client_ip"].ToString(), dataReader2["time"].ToString());                 
                    }
                    dataReader2.Close();
                    IsSuccess = true;
                }
                else
                {
                    IsSuccess = false;
                }
                // Runs on both branches, including when OpenConnection returned false.
                DBConnect.CloseConnection();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured in SetClientNotification" + ex.Message);
                IsSuccess = false;
            }

        }

        /// <summary>
        /// Inserts one row into notification, with the time stored as the caller's string.
        /// IsSuccess is true when the insert reports at least one affected row. Every path,
        /// including the catch, assigns IsSuccess.
        /// </summary>
        public static void SetClientNotification(string message,string ClientIP,string time,out bool IsSuccess)
        {
            DBConnect.Initialize("USBPDHDevices");

            try
            {
                // The statement has no column list, so the three values bind by table column
                // order: message, client IP, time.
                string query= "insert into notification values(@message,@clientIp,@time)";
               
                if (DBConnect.OpenConnection() == true)
                {
                    MySqlCommand cmd = new MySqlCommand(query, DBConnect.connection);
                    cmd.Parameters.AddWithValue("@message", message);
                    cmd.Parameters.AddWithValue("@clientIp", ClientIP);
                    cmd.Parameters.AddWithValue("@time", time);
                    if (cmd.ExecuteNonQuery() > 0)
                    {

                        IsSuccess = true;
                    }
                    else
                    {
                        IsSuccess = false;
                    }
                    DBConnect.CloseConnection();
                }
                else
                {
                    Console.WriteLine("Connection failed");
                    IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured in SetClientNotification" + ex.Message);
                IsSuccess = false;
            }

        }

        /// <summary>
        /// Moves every pending row from notification into notification2, then empties notification.
        /// message returns the message of the last row read, or an empty string when there are
        /// none. IsSuccess is true only if at least one row was copied.
        /// </summary>
        public static void SetTotalNotifications(out string message,out bool IsSuccess)
        {
            IsSuccess = false;
            message = "";
            DBConnect.Initialize("USBPDHDevices");

            try
            {
                if (DBConnect.OpenConnection() == true)
                {
                    DataTable dt = new DataTable();
                    dt.Columns.Add("message", typeof(string));
                    dt.Columns.Add("client_ip", typeof(string));
                    dt.Columns.Add("time", typeof(string));
                    Boolean success = false;
                    MySqlCommand cmd = new MySqlCommand("select * from notification", DBConnect.connection);
                    MySqlDataReader dataReader2 = cmd.ExecuteReader();
                    while (dataReader2.Read())
                    {
                        dt.Rows.Add(dataReader2["message"].ToString(), dataReader2["client_ip"].ToString(), dataReader2["time"].ToString());
                        // Overwritten on each row, so only the final row's message survives. With
                        // rows m1, m2, m3 the caller gets m3.
                        message= dataReader2["message"].ToString();
                    }
                    // The rows were buffered in dt so this reader could close before the inserts.
                    // The inserts run on the same connection, which cannot execute commands while
                    // a reader is open.
                    dataReader2.Close();
                    // Each buffered row becomes its own insert, with values taken by position 0 to
                    // 2, matching the three columns added above.
                    foreach (DataRow dr in dt.Rows)
                    {
                        MySqlCommand cmd2 = new MySqlCommand("insert into notification2 values(@message,@clientIp,@time)", DBConnect.connection);
                        cmd2.Parameters.AddWithValue("@message", dr.ItemArray[0].ToString());
                        cmd2.Parameters.AddWithValue("@clientIp", dr.ItemArray[1].ToString());
                        cmd2.Parameters.AddWithValue("@time", dr.ItemArray[2].ToString());
                        cmd2.ExecuteNonQuery();
                        success = true;
                    }

                    // Runs whether or not any row was copied. With an empty notification table it
                    // deletes nothing and IsSuccess stays false.
                    MySqlCommand cmdd = new MySqlCommand("DELETE  FROM  notification", DBConnect.connection);
                    cmdd.ExecuteNonQuery();
                    DBConnect.CloseConnection();
                    if (success)
                    {
                        IsSuccess = true;
                    }
                }
                else
                {
                    IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured in AdminLoginRequest" + ex.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Sets the password of the users row matching both UserName and SystemName to the hash of
        /// the same fixed literal that AddNewUser gives new accounts. A name that exists only under
        /// another system name matches nothing, so the result is false.
        /// </summary>
        public static void ResetUserPassword(string UserName,string SystemName,out Boolean IsSuccess)
        {
            DBConnect.Initialize("USBPDHDevices");

            try
            {
                string NewPassword;
                // The hash is computed before the connection is opened, and Hash.GenerateMD5Hash
                // returns its result through the out parameter.
                Hash.GenerateMD5Hash("usbsec@123",out NewPassword);
                string query = "update users set password=@password where user_name=@userName and system_name=@systemName";

                if (DBConnect.OpenConnection() == true)
                {
                    MySqlCommand cmd = new MySqlCommand(query, DBConnect.connection);
                    cmd.Parameters.AddWithValue("@password", NewPassword);
                    cmd.Parameters.AddWithValue("@userName", UserName);
                    cmd.Parameters.AddWithValue("@systemName", SystemName);
                    if (cmd.ExecuteNonQuery() > 0)
                    {

                        IsSuccess = true;
                    }
                    else
                    {
                        IsSuccess = false;
                    }
                    DBConnect.CloseConnection();
                }
                else
                {
                    Console.WriteLine("Connection failed");
                    IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured in ResetAdminPassword" + ex.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Overwrites username and password on every adminlogin row, since the update has no WHERE
        /// clause. The new password is stored as its hash, and the username is forced to
        /// Administrator. IsSuccess reflects whether the update reported any affected rows.
        /// </summary>
        public static void ResetAdminPassword(string NewPass, out Boolean IsSuccess)
        {
            DBConnect.Initialize("USBPDHAdmin");

            try
            {
                string NewPassword;
                Hash.GenerateMD5Hash(NewPass,out NewPassword);
                string query = "update adminlogin set username='Administrator', password='"+ NewPassword + "'";

                if (DBConnect.OpenConnection() == true)
                {
                    MySqlCommand cmd = new MySqlCommand(query, DBConnect.connection);
                    if (cmd.ExecuteNonQuery() > 0)
                    {

                        IsSuccess = true;
                    }
                    else
                    {
                        IsSuccess = false;
                    }
                    DBConnect.CloseConnection();
                }
                else
                {
                    Console.WriteLine("Connection failed");
                    IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured in ResetAdminPassword" + ex.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Reports whether the recovery answers are set. The result is true only when the first
        /// adminlogin row has all three secret_answer columns non-empty. A NULL column reads as
        /// DBNull, whose ToString is an empty string, so NULL counts as unfilled. Later rows are
        /// ignored, and an empty table gives false.
        /// </summary>
        public static void IsForgotPassFormFilled(out Boolean IsSuccess)
        {
            DBConnect.Initialize("USBPDHAdmin");

            try
            {
                if (DBConnect.OpenConnection() == true)
                {
                    MySqlCommand cmd = new MySqlCommand("select * from adminlogin", DBConnect.connection);
                    MySqlDataReader dataReader = cmd.ExecuteReader();

                    if (dataReader.Read())
                    {
                        if (dataReader["secret_answer_1"].ToString() != "" &&
                            dataReader["secret_answer_2"].ToString() != "" &&
                            dataReader["secret_answer_3"].ToString() != "")
                        {
                            IsSuccess = true;
                        }
                        else
                        {
                            IsSuccess = false;
                        }

                        dataReader.Close();
                        DBConnect.CloseConnection();
                    }
                    else
                    {
                        IsSuccess = false;
                        DBConnect.CloseConnection();
                    }
                }
                else
                {
                    IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured in IsServerForgotPassFormFilled" + ex.Message);
                IsSuccess = false;
            }

        }

        /// <summary>
        /// Hashes each answer with the same routine SetSecretAnswer uses, then looks for an
        /// adminlogin row whose three stored hashes match in order. ans1 is compared only with
        /// secret_answer_1, so correct answers given in a different order fail. Any matching row
        /// gives true.
        /// </summary>
        public static void VerifySecretAnswers(string ans1,string ans2,string ans3, out Boolean IsSuccess)
        {
            DBConnect.Initialize("USBPDHAdmin");

            try
            {
                if (DBConnect.OpenConnection() == true)
                {
                    string EnAns1;
                    Hash.GenerateMD5Hash(ans1, out EnAns1);
                    string EnAns2;
                    Hash.GenerateMD5Hash(ans2, out EnAns2);
                    string EnAns3;
                    Hash.GenerateMD5Hash(ans3, out EnAns3);
                    MySqlCommand cmd = new MySqlCommand("select * from adminlogin where secret_answer_1 ='" + EnAns1 + "' and secret_answer_2= '" + EnAns2 + "' and secret_answer_3='" + EnAns3 + "'", DBConnect.connection);
                    MySqlDataReader dataReader = cmd.ExecuteReader();

                    if (dataReader.Read())
                    {
                        IsSuccess = true;
                        dataReader.Close();
                    }
                    else
                    {
                        IsSuccess = false;
                    }
                    DBConnect.CloseConnection();

                }
                else
                {
                    IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured in AdminLoginRequest" + ex.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Stores the hashes of the three answers on every adminlogin row, as the update has no
        /// WHERE clause. Because only hashes are kept, VerifySecretAnswers has to hash its input
        /// the same way for a match.
        /// </summary>
        public static void SetSecretAnswer(string ans1,string ans2,string ans3, out Boolean IsSuccess)
        {
            DBConnect.Initialize("USBPDHAdmin");

            try
            {
                string EnAns1;
                string EnAns2;
                string EnAns3;
                Hash.GenerateMD5Hash(ans1,out EnAns1);
                Hash.GenerateMD5Hash(ans2, out EnAns2);
                Hash.GenerateMD5Hash(ans3, out EnAns3);
                string query = "update adminlogin set secret_answer_1= '" + EnAns1 + "', secret_answer_2='" + EnAns2 + "', secret_answer_3='" + EnAns3 + "'";

                if (DBConnect.OpenConnection() == true)
                {
                    MySqlCommand cmd = new MySqlCommand(query, DBConnect.connection);
                    if (cmd.ExecuteNonQuery() > 0)
                    {

                        IsSuccess = true;
                    }
                    else
                    {
                        IsSuccess = false;
                    }
                    DBConnect.CloseConnection();
                }
                else
                {
                    Console.WriteLine("Connection failed");
                    IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured in SetSecretAnswer" + ex.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// The update also checks the old password. It matches only rows whose stored hash equals
        /// the hash of OldPass, so a wrong old password affects zero rows and gives false. The
        /// username is not part of the match, so every adminlogin row with that old hash is
        /// changed.
        /// </summary>
        public static void ChangeAdminPassword(string OldPass, string newPass, out Boolean IsSuccess)
        {
            DBConnect.Initialize("USBPDHAdmin");

            try
            {
                string EnOldPass;
                string EnNewPass;
                Hash.GenerateMD5Hash(OldPass, out EnOldPass);
                Hash.GenerateMD5Hash(newPass, out EnNewPass);

                string query = "update adminlogin set password='" + EnNewPass + "' where password='" + EnOldPass + "'";

                if (DBConnect.OpenConnection() == true)
                {
                    MySqlCommand cmd = new MySqlCommand(query, DBConnect.connection);
                    if (cmd.ExecuteNonQuery() > 0)
                    {

                        IsSuccess = true;
                    }
                    else
                    {
                        IsSuccess = false;
                    }
                    DBConnect.CloseConnection();
                }
                else
                {
                    Console.WriteLine("Connection failed");
                    IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured in ChangeAdminPassword" + ex.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Succeeds when an adminlogin row has this username and the hash of Password. Only the
        /// hash is sent to the database. Login only works if the hash routine gives the same string
        /// here as it did in ChangeAdminPassword or ResetAdminPassword for the same password.
        /// </summary>
        public static void AdminLoginRequest(string UserName,string Password,out Boolean IsSuccess)
        {
            DBConnect.Initialize("USBPDHAdmin");
               
            try
            {
                if (DBConnect.OpenConnection() == true)
                {
                    string EnPassword;
                    Hash.GenerateMD5Hash(Password, out EnPassword);
                    MySqlCommand cmd = new MySqlCommand("select * from adminlogin where username =@userName and password= @password", DBConnect.connection);
                    cmd.Parameters.AddWithValue("@userName", UserName);
                    cmd.Parameters.AddWithValue("@password", EnPassword);
                    MySqlDataReader dataReader = cmd.ExecuteReader();

                    if (dataReader.Read())
                    {
                        IsSuccess = true;
                        dataReader.Close();
                    }
                    else
                    {
                        IsSuccess = false;
                    }
                    DBConnect.CloseConnection();

                }
                else
                {
                    IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured in AdminLoginRequest" + ex.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Deletes every users row and then every devices row for SystemName. The devices delete
        /// runs only when the users delete removed at least one row. A system with devices but no
        /// users therefore keeps its devices and returns false. If the second delete throws, the
        /// first stays applied and IsSuccess becomes false.
        /// </summary>
        public static void RemoveSystemName(string SystemName,out Boolean IsSuccess )
        {
            DBConnect.Initialize("USBPDHDevices");

            try
            {
                string query1 = "delete from users where system_name=@systemName";
                string query2 = "delete from devices where system_name=@systemName";

                if (DBConnect.OpenConnection() == true)
                {
                    MySqlCommand cmd = new MySqlCommand(query1, DBConnect.connection);
                    MySqlCommand cmd2 = new MySqlCommand(query2, DBConnect.connection);
                    cmd.Parameters.AddWithValue("@systemName", SystemName);
                    cmd2.Parameters.AddWithValue("@systemName", SystemName);
   

                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        cmd2.ExecuteNonQuery();
                        IsSuccess = true;
                    }
                    else
                    {
                        IsSuccess = false;
                    }
                    DBConnect.CloseConnection();
                }
                else
                {
                    Console.WriteLine("Connection failed");
                    IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occurred in RemoveSystemName:" + ex.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Adds a user under SystemName with the default hashed password, after checking that the
        /// name is free. For Roaming-Users the name must be absent from the whole users table. For
        /// any other system it must be absent from both Roaming-Users and that system. Example:
        /// with u1 on PC1, adding u1 to PC2 succeeds but adding u1 to Roaming-Users fails. With u1
        /// roaming, adding u1 to any system fails.
        /// </summary>
        public static void AddNewUser(string UserName, string SystemName,out Boolean IsSuccess)
        {
            // check becomes 1 on the first match found by either scan. flag records that the
            // second, per-system scan is needed.
            int check = 0;
            Boolean flag = false;
            DBConnect.Initialize("USBPDHDevices");

            try
            {
                string EnPassword;
                string query2;
                string query;
                string query3="";
                Hash.GenerateMD5Hash("usbsec@123", out EnPassword);
                query = "insert into users values(@userName,@systemName,@password)";
                

                if (DBConnect.OpenConnection() == true)
                {
                    // An exact, case-sensitive match on the literal Roaming-Users decides which
                    // uniqueness rule applies. The name comparisons in the scans below are also
                    // case-sensitive C# equality.
                    if (SystemName == "Roaming-Users")
                    {
                         query2 = "select * from users";
                    }
                    else
                    {
                        flag = true;
                        query2 = "select * from users where system_name='Roaming-Users'";
                        query3 = "select * from users where system_name=@systemName";
                    }
                   
                    // query2 has no parameters in either branch; only query3 needs @systemName.
                    MySqlCommand cmd = new MySqlCommand(query2, DBConnect.connection);
                      MySqlDataReader dataReader = cmd.ExecuteReader();
                      while (dataReader.Read())
                      {
                        if (dataReader["user_name"].ToString() == UserName)
                        {
                            check = 1;
                            break;
                        };
                      }
                      // Closed before the next command because a MySqlConnection allows only one
                      // open data reader at a time. Without this, the following ExecuteReader or
                      // ExecuteNonQuery would throw.
                      dataReader.Close();
                    if (flag)
                    {
                        cmd = new MySqlCommand(query3, DBConnect.connection);
                        cmd.Parameters.AddWithValue("@systemName", SystemName);
                        dataReader = cmd.ExecuteReader();
                        while (dataReader.Read())
                        {
                            if (dataReader["user_name"].ToString() == UserName)
                            {
                                check = 1;
                                break;
                            };
                        }
                        dataReader.Close();
                    }
                    if (check != 1)
                    {
                           // The insert has no column list, so the values go in table order: user
                           // name, system name, password hash.
                           cmd = new MySqlCommand(query, DBConnect.connection);
                           cmd.Parameters.AddWithValue("@userName", UserName);
                           cmd.Parameters.AddWithValue("@systemName", SystemName);
                           cmd.Parameters.AddWithValue("@password", EnPassword);
                           if (cmd.ExecuteNonQuery() > 0)
                             {

                                IsSuccess = true;
                            }
                            else
                            {
                                IsSuccess = false;
                            }
                    }
                    else
                    {
                        Console.WriteLine("UserName is not available. Try some other name...");
                        IsSuccess = false;
                    }
                   DBConnect.CloseConnection();
                }
                else
                {
                        Console.WriteLine("Connection failed");
                        IsSuccess = false;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occurred in AddNewUser" + ex.Message);
                IsSuccess = false;
            }
		   }


        /// <summary>
        /// True when at least one devices row has both this system_name and this device_id. The
        /// same device id under another system does not count. IsSuccess starts false, so an empty
        /// result, a failed connection and an exception all read as not registered.
        /// </summary>
        public static void USBDeviceRegisteredOrNot(string DeviceID, string SystemName, out Boolean IsSuccess)
        {
            IsSuccess = false;
            DBConnect.Initialize("USBPDHDevices");

            try
            {
                string query = "select * from devices where system_name =@systemName and device_id= @deviceId";

                if (DBConnect.OpenConnection() == true)
                {
                    MySqlCommand cmd = new MySqlCommand(query, DBConnect.connection);
                    cmd.Parameters.AddWithValue("@systemName", SystemName);
                    cmd.Parameters.AddWithValue("@deviceId", DeviceID);
                    MySqlDataReader dataReader = cmd.ExecuteReader();
                    while (dataReader.Read())
                    {
                        IsSuccess = true;
                    }
                    dataReader.Close();
                    DBConnect.CloseConnection();

                }
                else
                {
                    Console.WriteLine("Connection failed");
                    IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occurred in USBDeviceRegisteredOrNot" + ex.Message);
                IsSuccess = false;
            }
       }

        /// <summary>
        /// Removes the users row for this name and system, then that user's devices on the same
        /// system. As in RemoveSystemName, devices are deleted only when the users delete matched
        /// something, and IsSuccess does not depend on how many devices were removed.
        /// </summary>
        public static void RemoveUser(string UserName, string SystemName, out Boolean IsSuccess)
        {
            DBConnect.Initialize("USBPDHDevices");

            try
            {
                string query1 = "delete from users where user_name=@userName and system_name=@systemName";
                string query2 = "delete from devices where user_name=@userName and system_name=@systemName";
                
                if (DBConnect.OpenConnection() == true)
                {
                    MySqlCommand cmd = new MySqlCommand(query1, DBConnect.connection);
                    MySqlCommand cmd2 = new MySqlCommand(query2, DBConnect.connection);
                    cmd.Parameters.AddWithValue("@userName", UserName);
                    cmd.Parameters.AddWithValue("@systemName", SystemName);
                    cmd2.Parameters.AddWithValue("@userName", UserName);
                    cmd2.Parameters.AddWithValue("@systemName", SystemName);
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        cmd2.ExecuteNonQuery();
                        IsSuccess = true;
                    }
                    else
                    {
                        IsSuccess = false;
                    }
                    DBConnect.CloseConnection();
                }
                else
                {
                    Console.WriteLine("Connection failed");
                    IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occurred in RemoveUser:" + ex.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Inserts one devices row for each row of dt, reading the columns by position: 0 user
        /// name, 1 system name, 2 device id, 3 read-only flag, 4 auto-run flag, 5 description. A
        /// row is inserted only if a users row with the same name and system exists. IsSuccess
        /// starts as whether dt has rows, and any failed row sets it false for good. sDeviceId
        /// follows the last row processed: its device id on success, ERROR_STRING otherwise.
        /// </summary>
        public static void BindDevice(DataTable dt, out string sDeviceId, out Boolean IsSuccess)
        {
            DBConnect.Initialize("USBPDHDevices");
            IsSuccess = false;
            sDeviceId = "ERROR_STRING";

            try
            {
                string UserName="";
                string SystemName="";
                string Device_Id="";
                string IsReadOnly="";
                string IsAutoRun="";

                string description = "";

                // An empty table leaves IsSuccess false and sDeviceId at ERROR_STRING without
                // touching the database. If an exception occurs mid-loop, the earlier rows stay
                // inserted but IsSuccess becomes false.
                IsSuccess = dt.Rows.Count > 0;
                foreach (DataRow dr in dt.Rows)
                {
                    Console.WriteLine("--- Row ---");

                    UserName = dr.ItemArray[0].ToString();
                    SystemName = dr.ItemArray[1].ToString();
                    Device_Id = dr.ItemArray[2].ToString();
                    IsReadOnly = dr.ItemArray[3].ToString();
                    IsAutoRun = dr.ItemArray[4].ToString();
                    description= dr.ItemArray[5].ToString();

                    string query2, query3;
                    int readOnly, autoRun;

                    // Only the exact text True, which Boolean.ToString produces, maps to 1. Values
                    // such as true, 1 or an empty cell map to 0.
                    if (IsReadOnly == "True") readOnly = 1;
                    else readOnly = 0;

                    if (IsAutoRun == "True") autoRun = 1;
                    else autoRun = 0;

                    query2= "select * from users where user_name=@userName and system_name=@systemName";
                    // IsSystemUser is always written as '0', and the two flags are passed as the
                    // strings 1 or 0.
                    query3 = "insert into devices (user_name,system_name,device_id,IsReadOnly,IsAutoRun,IsSystemUser,description) values(@userName,@systemName,@deviceId,@readOnly,@autoRun,'0',@description)";

                    // Opened inside the loop, so each row gets its own open and close. A failed
                    // open fails only that row, and the loop moves on to the next.
                    if (DBConnect.OpenConnection() == true)
                    {
                            MySqlCommand cmd = new MySqlCommand(query2, DBConnect.connection);
                            cmd.Parameters.AddWithValue("@userName", UserName);
                            cmd.Parameters.AddWithValue("@systemName", SystemName);
                            MySqlDataReader dataReader = cmd.ExecuteReader();
                            if (dataReader.Read())
                            {
                            // The existence check's reader has to be closed before cmd2 runs on
                            // the same connection.
                            dataReader.Close();
                            MySqlCommand cmd2 = new MySqlCommand(query3, DBConnect.connection);
                            cmd2.Parameters.AddWithValue("@userName", UserName);
                            cmd2.Parameters.AddWithValue("@systemName", SystemName);
                            cmd2.Parameters.AddWithValue("@deviceId", Device_Id);
                            cmd2.Parameters.AddWithValue("@readOnly", readOnly.ToString());
                            cmd2.Parameters.AddWithValue("@autoRun", autoRun.ToString());
                            cmd2.Parameters.AddWithValue("@description", description);
                            if (cmd2.ExecuteNonQuery() > 0)
                            {
                                // IsSuccess is left as it was, so a success after an earlier
                                // failure still reports false overall while sDeviceId shows this
                                // row's id. Example: row A succeeds, B fails and C succeeds,
                                // giving IsSuccess false and sDeviceId equal to C's id.
                                sDeviceId=Device_Id;
                                }
                            else
                            {
                                sDeviceId = "ERROR_STRING";
                                IsSuccess = false;
                            }
                        }
                            else
                            {
                                IsSuccess = false;
                                sDeviceId = "ERROR_STRING";
                            Console.WriteLine("User does not exist. Please Add the user first");
                             }      
                        DBConnect.CloseConnection();
                    }
                    else
                    {
                        Console.WriteLine("Connection failed");
                        sDeviceId = "ERROR_STRING";
                        IsSuccess = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured in BindDevice:" + ex.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Deletes the devices row matching all three of user, system and device id. If no row is
        /// deleted, for example because the device is bound to a different user, the result is
        /// false.
        /// </summary>
        public static void UnbindDevice(string UserName, string SystemName, string DeviceId, out Boolean IsSuccess)
        {
            DBConnect.Initialize("USBPDHDevices");

            try
            {
                string query3 = "delete from devices where user_name=@userName and system_name=@systemName and device_id=@deviceId";
                if (DBConnect.OpenConnection() == true)
                {
                    MySqlCommand cmd = new MySqlCommand(query3, DBConnect.connection);
                    cmd.Parameters.AddWithValue("@userName", UserName);
                    cmd.Parameters.AddWithValue("@systemName", SystemName);
                    cmd.Parameters.AddWithValue("@deviceId", DeviceId);
                    if (cmd.ExecuteNonQuery() > 0) {
                        IsSuccess = true;
                    }
                    else
                    {
                        IsSuccess = false;
                    }
                    DBConnect.CloseConnection();
                }
                else
                {
                    Console.WriteLine("Connection failed");
                    IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured in UnbindDevice:" + ex.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Reads system_name from every row of public_keys into a fixed 5000-slot array. count
        /// gives how many leading slots are filled; the rest stay null. IsSuccess is true only if
        /// at least one row was read. A 5001st row throws inside the loop, and the catch reports
        /// false with count 0 even though the first 5000 slots already hold names.
        /// </summary>
        public static void GetSystemNames(out string[] SystemNames, out int count, out Boolean IsSuccess)
        {
            DBConnect.Initialize("USBPDHDevices");
            int i = 0;
            SystemNames = new string[5000];
            IsSuccess = false;
            count = 0;
            try
            {
                if (DBConnect.OpenConnection() == true)
                {
                    MySqlCommand cmd = new MySqlCommand("select * from public_keys", DBConnect.connection);
                    MySqlDataReader dataReader2 = cmd.ExecuteReader();
                    while (dataReader2.Read())
                    {
                        // i advances after the store, so slots 0 to count-1 hold the names in read
                        // order.
                        SystemNames[i] = dataReader2["system_name"].ToString();  
                        IsSuccess = true;
                        i++;
                        count = i;
                    }

                    dataReader2.Close();
                    DBConnect.CloseConnection();

                }
                else
                {
                    IsSuccess = false;
                    count = 0;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured in AdminLoginRequest" + ex.Message);
                IsSuccess = false;
                count = 0;
            }


        }

        /// <summary>
        /// Fills two tables over one connection. RegisteredUsers gets every devices row with all
        /// seven columns. UnregisteredUsers gets user_name and system_name of every users row,
        /// including users who also have devices. The columns are created only after a successful
        /// open, so on failure both tables are empty with no columns.
        /// </summary>
        public static void GetTableData(out DataTable RegisteredUsers, out DataTable UnregisteredUsers, out Boolean IsSuccess)
        {
            RegisteredUsers = new DataTable();
            UnregisteredUsers = new DataTable();
            DBConnect.Initialize("USBPDHDevices");

            try
            {
                if (DBConnect.OpenConnection() == true)
                {
                    RegisteredUsers.Columns.Add("user_name", typeof(string));
                    RegisteredUsers.Columns.Add("system_name", typeof(string));
                    RegisteredUsers.Columns.Add("device_id", typeof(string));
                    RegisteredUsers.Columns.Add("isReadOnly", typeof(string));
                    RegisteredUsers.Columns.Add("isAutoRun", typeof(string));
                    RegisteredUsers.Columns.Add("isSystemUser", typeof(string));
                    RegisteredUsers.Columns.Add("description", typeof(string));

                    UnregisteredUsers.Columns.Add("user_name", typeof(string));
                    UnregisteredUsers.Columns.Add("system_name", typeof(string));



                    MySqlCommand cmd = new MySqlCommand("select * from devices", DBConnect.connection);
                    MySqlDataReader dataReader2 = cmd.ExecuteReader();
                    while (dataReader2.Read())
                    {
                        // Values are read by column name, so the physical column order of devices
                        // does not affect this table. NULL cells become empty strings through
                        // DBNull.ToString.
                        RegisteredUsers.Rows.Add(dataReader2["user_name"].ToString(), dataReader2["system_name"].ToString(), dataReader2["device_id"].ToString(),
                            dataReader2["isReadOnly"].ToString(), dataReader2["isAutoRun"].ToString(), dataReader2["isSystemUser"].ToString(), dataReader2["description"].ToString());
                    }

                    dataReader2.Close();



                    // The first reader was closed just above, which lets this second query run on
                    // the same connection.
                    cmd = new MySqlCommand("select * from users", DBConnect.connection);
                     dataReader2 = cmd.ExecuteReader();
                    while (dataReader2.Read())
                    {
                        UnregisteredUsers.Rows.Add(dataReader2["user_name"].ToString(), dataReader2["system_name"].ToString());
                    }

                    dataReader2.Close();
                    IsSuccess = true;

                }
                else
                {
                    IsSuccess = false;
                }
                // Called on both branches, including after a failed open.
                DBConnect.CloseConnection();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured in AdminLoginRequest" + ex.Message);
                IsSuccess = false;
            }

        }

        /// <summary>
        /// Makes sure Devices_Encryption has an entry for Device_ID. Each call generates a new
        /// session key and encrypts the device id with it before the lookup. If a row already
        /// exists, nothing is written and IsSuccess is true, so the stored value stays and the new
        /// result is discarded. Otherwise the device id and the encrypted string are inserted in
        /// table column order.
        /// </summary>
        public static void SetDeviceEncryptionKey(string Device_ID,out Boolean IsSuccess)
        {
            DBConnect.Initialize("USBPDHDevices");
            IsSuccess = false;
            try
            {
                string query;

                string EncryptedString;
                string RandomKey="";
                // GenerateSessionKey fills RandomKey through its out parameter. Encrypt then takes
                // the device id, that key and a true flag, and returns the result string through
                // EncryptedString.
                rijndael.GenerateSessionKey(out RandomKey);
                rijndael.Encrypt(Device_ID, RandomKey, true, out EncryptedString);
               
                query= "select * from Devices_Encryption where Device_Id=@deviceId";

                if (DBConnect.OpenConnection() == true)
                {
                    MySqlCommand cmd = new MySqlCommand(query, DBConnect.connection);
                    cmd.Parameters.AddWithValue("@deviceId", Device_ID);
                    MySqlDataReader dataReader = cmd.ExecuteReader();
                    // Used only as an existence test: any matching row sets IsSuccess true, and no
                    // column is read.
                    while (dataReader.Read())
                    {
                        IsSuccess = true;
                    }

                    if (IsSuccess==false)
                    {
                        // The reader is closed before the insert because the connection allows
                        // only one open reader at a time.
                        dataReader.Close();
                        query = "insert  into Devices_Encryption values(@deviceId,@encrypted)";
                        MySqlCommand cmd2 = new MySqlCommand(query, DBConnect.connection);
                        cmd2.Parameters.AddWithValue("@deviceId", Device_ID);
                        cmd2.Parameters.AddWithValue("@encrypted", EncryptedString);
                        if (cmd2.ExecuteNonQuery() > 0)
                        {
                            IsSuccess = true;
                        }
                        else
                        {
                            IsSuccess = false;
                        }

                    }
                    DBConnect.CloseConnection();

                }
                else
                {
                    Console.WriteLine("Connection failed");
                    IsSuccess = false;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured in SetDeviceEncryptionKey:" + ex.Message);
                IsSuccess = false;
            }
        }

        //For Setting the Event Logger In Client PC:

        public static void Set_EventLogger(DataTable Dt, out Boolean IsSuccess)
        {
            // Inserts one EventLogger row for each row of Dt, reading by position: system name, IP
            // address, source, destination, action, time, all as strings. Like BindDevice, it
            // opens and closes the connection per row and starts IsSuccess as whether Dt has rows.
            // An insert reporting zero rows, or a failed open, makes the whole result false while
            // the other rows are still written. An empty Dt gives false without touching the
            // database.
            IsSuccess = false;
            DBConnect.Initialize("USBPDHDevices");

            try
            {
                string SystemName = "";
                string IPAddress = "";
                string Source = "";
                string Destination = "";
                string Action = "";
                string Time = "";


                IsSuccess = Dt.Rows.Count > 0;
                foreach (DataRow dr in Dt.Rows)
                {
                    SystemName = dr.ItemArray[0].ToString();
                    IPAddress = dr.ItemArray[1].ToString();
                    Source = dr.ItemArray[2].ToString();
                    Destination = dr.ItemArray[3].ToString();
                    Action = dr.ItemArray[4].ToString();
                    Time = dr.ItemArray[5].ToString();


                    // The explicit column list binds the six values by name rather than by table
                    // position, unlike the inserts into notification, users and
                    // Devices_Encryption.
                    string strQuery = "insert into EventLogger (SystemName,IPAddress,Source,Destination,Action,Time) values(@systemName,@ipAddress,@source,@destination,@action,@time)";

                    if (DBConnect.OpenConnection() == true)
                    {
                        MySqlCommand cmd = new MySqlCommand(strQuery, DBConnect.connection);
                        cmd.Parameters.AddWithValue("@systemName", SystemName);
                        cmd.Parameters.AddWithValue("@ipAddress", IPAddress);
                        cmd.Parameters.AddWithValue("@source", Source);
                        cmd.Parameters.AddWithValue("@destination", Destination);
                        cmd.Parameters.AddWithValue("@action", Action);
                        cmd.Parameters.AddWithValue("@time", Time);
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            IsSuccess = false;
                        }
                        DBConnect.CloseConnection();
                    }
                    else
                    {
                        Console.WriteLine("Connection failed");
                        IsSuccess = false;
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured in Set_EventLogger" + ex.Message);
                IsSuccess = false;
            }


        }

        //For Getting the Event Logger From Server PC:

        public static void Get_EventLogger(out DataTable EventDetails, out Boolean IsSuccess)
        {
            // Returns every EventLogger row as six string columns, in the same order
            // Set_EventLogger writes them. CloseConnection runs even after a failed open. On
            // failure, EventDetails is an empty table with no columns.
            EventDetails = new DataTable();
            DBConnect.Initialize("USBPDHDevices");

            try
            {
                if (DBConnect.OpenConnection() == true)
                {
                    EventDetails.Columns.Add("SystemName", typeof(string));
                    EventDetails.Columns.Add("IPAddress", typeof(string));
                    EventDetails.Columns.Add("Source", typeof(string));
                    EventDetails.Columns.Add("Destination", typeof(string));
                    EventDetails.Columns.Add("Action", typeof(string));
                    EventDetails.Columns.Add("Time", typeof(string));


                    MySqlCommand cmd = new MySqlCommand("select * from EventLogger", DBConnect.connection);
                    MySqlDataReader dataReader2 = cmd.ExecuteReader();
                    while (dataReader2.Read())
                    {
                        EventDetails.Rows.Add(dataReader2["SystemName"].ToString(), dataReader2["IPAddress"].ToString(), dataReader2["Source"].ToString(),
                            dataReader2["Destination"].ToString(), dataReader2["Action"].ToString(), dataReader2["Time"].ToString());
                    }

                    dataReader2.Close();
                    IsSuccess = true;

                }
                else
                {
                    IsSuccess = false;
                }
                DBConnect.CloseConnection();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured in Get_EventLogger" + ex.Message);
                IsSuccess = false;
            }


        }
    }
}

/*
 * Provisions and serves the MySQL storage behind device access control. CreateMysqlUser sets up a
 * service account, two databases and their tables, and the other static methods read and update
 * rows for devices, users, admin login, notifications, event logs and client public keys. Every
 * method shares one static MySqlConnection and the server, database, uid and password fields, so
 * overlapping calls would replace each other's connection. A typical call runs Initialize for a
 * database, then OpenConnection, then its commands, then CloseConnection. Most methods catch
 * failures, print to the console and report results through out parameters, with false or empty
 * values on failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MySql.Data;
using MySql.Data.MySqlClient;

namespace ZenraTec
{
    public class DBConnect
    {
        /// <summary>
        /// The one connection shared by every method. Initialize and the setup and teardown methods
        /// replace it, and OpenConnection and CloseConnection act on whichever object it holds at
        /// that moment.
        /// </summary>
        public static MySqlConnection connection;
        /// <summary>
        /// These are the last values written by Initialize or the setup code, and each connection
        /// string is built from them. The Linux-client and uninstallation password checks also
        /// write a hash result into password, and it stays there until the next Initialize
        /// overwrites it.
        /// </summary>
        public static string server, database, uid, password;
        /// <summary>
        /// Runs the whole first-time setup in one pass. It logs in as root with the given password,
        /// grants the service account, and creates USBPDHDevices with eight tables. It then creates
        /// USBPDHAdmin with a seeded adminlogin row. IsSuccess is true only if the last step is
        /// reached; any failed open, zero-row CREATE DATABASE or exception ends the method with
        /// false.
        /// </summary>
        public static void CreateMysqlUser(string Password, out bool IsSuccess)
        {
            try
            {
                server = "localhost";
                uid = "root";
                password = Password;
                
                // No DATABASE is set in this connection string, so the statements on it must
                // qualify names themselves, as mysql.user does.
                connection = new MySqlConnection("SERVER=" + server + ";" + "UID=" + uid + ";" + "PASSWORD=" + password + ";");
                if (OpenConnection() == true)
                {
                    Console.WriteLine("Connection Successfull");

                    // The root password is set to the same value the caller just logged in with.
                    // FLUSH PRIVILEGES follows so that a direct edit of the mysql.user table takes
                    // effect.
                    MySqlCommand rootCommand = new MySqlCommand("update mysql.user set password=password(@password) where user='root'", connection);
                    rootCommand.Parameters.AddWithValue("@password", password);
                    rootCommand.ExecuteNonQuery();
                
                    new MySqlCommand("FLUSH PRIVILEGES", connection).ExecuteNonQuery();

                    // The service account's name and password here must match the ones Initialize
                    // and the later steps log in with. Otherwise every other method fails at
                    // OpenConnection.
                    new MySqlCommand("GRANT ALL ON *.* TO 'USBPDH_MYSQL'@'localhost' IDENTIFIED BY \'DB_PASSWORD_PLACEHOLDER\'", connection).ExecuteNonQuery();

                    new MySqlCommand("FLUSH PRIVILEGES", connection).ExecuteNonQuery();

                    // The same root update is issued again after the grant. It is again followed
                    // by FLUSH PRIVILEGES so the grant tables are reloaded.
                    MySqlCommand command = new MySqlCommand("update mysql.user set password=password(@password) where user='root';", connection);
                    command.Parameters.AddWithValue("@password", password);
                    command.ExecuteNonQuery();

                    new MySqlCommand("FLUSH PRIVILEGES", connection).ExecuteNonQuery();

                    // The root session ends here, and everything after this point runs as the
                    // service account granted above.
                    CloseConnection();
                    
                    server = "localhost";
                    uid="USBPDH_MYSQL";
                    password = "DB_PASSWORD_PLACEHOLDER";
                    connection = new MySqlConnection("SERVER=" + server + ";" + "UID=" + uid + ";" + "PASSWORD=" + password + ";");
                    if (OpenConnection() == true)
                    {
                        // A successful CREATE DATABASE reports one affected row, so the check
                        // passes. If the database already exists, MySQL raises an error and
                        // control jumps to the catch block.
                        if (new MySqlCommand("Create database USBPDHDevices", connection).ExecuteNonQuery() > 0)
                        {
                            CloseConnection();

                            //Switch the database
                            server = "localhost";
                            database = "USBPDHDevices";
                            uid = "USBPDH_MYSQL";
                            password = "DB_PASSWORD_PLACEHOLDER";
                            // This reconnects with DATABASE set, so the unqualified CREATE TABLE
                            // statements below land in USBPDHDevices.
                            connection = new MySqlConnection("SERVER=" + server + ";" + "DATABASE=" + database + ";" + "UID=" + uid + ";" + "PASSWORD=" + password + ";");
                            if (OpenConnection() == true)
                            {
                                // All flag columns are tinyint(1). SearchDatabase and
                                // VerifyLoginCredentials read them with Convert.ToBoolean, where
                                // nonzero means true. anti_replay is text and holds the number
                                // SearchDatabase last issued.
                                new MySqlCommand("create table devices(user_name varchar(55), system_name varchar(55), device_id varchar(55), IsReadOnly tinyint(1), IsAutoRun tinyint(1), IsSystemUser tinyint(1),description varchar(255), anti_replay varchar(55));", connection).ExecuteNonQuery();

                                new MySqlCommand("create table notification(message varchar(255), client_ip varchar(55), time varchar(55));", connection).ExecuteNonQuery();

                                new MySqlCommand("create table notification2(message varchar(255), client_ip varchar(55), time varchar(55));", connection).ExecuteNonQuery();

                                // Column order matters: public_key, client_id, session_key,
                                // system_name, ip_address. Initialize_Client_Public_keys inserts
                                // positionally, fills the last four with empty strings, and treats
                                // an empty system_name as an unclaimed key.
                                new MySqlCommand("create table public_keys(public_key varchar(255), client_id varchar(55), session_key varchar(55), system_name varchar(55), ip_address varchar(55));", connection).ExecuteNonQuery();

                                // This holds the rows written by
                                // Initialize_Server_Public_And_Private_keys. Nothing here limits
                                // the table to a single row.
                                new MySqlCommand("create table server_key_pair(public_key varchar(512), private_key varchar(1024));", connection).ExecuteNonQuery();

                                new MySqlCommand("create table users(user_name varchar(55), system_name varchar(55), password varchar(55));", connection).ExecuteNonQuery();

                                // This maps each device ID to its key for GetDeviceEncryptionKey,
                                // which reads only the first matching row.
                                new MySqlCommand("create table Devices_Encryption(Device_Id  varchar(55), Encryption_Key varchar(1024));", connection).ExecuteNonQuery();

                                new MySqlCommand("create table EventLogger(SystemName varchar(55),IPAddress varchar(55),Source varchar(255),Destination varchar(255),Action varchar(55),Time varchar(55));", connection).ExecuteNonQuery();

                                // This runs on the USBPDHDevices connection. CREATE DATABASE acts
                                // server-wide, so the current database does not matter.
                                if (new MySqlCommand("Create database USBPDHAdmin", connection).ExecuteNonQuery() > 0)
                                {
                                    CloseConnection();
                                    //Switch the database
                                    server = "localhost";
                                    database = "USBPDHAdmin";
                                    uid = "USBPDH_MYSQL";
                                    password = "DB_PASSWORD_PLACEHOLDER";
                                    // A third connection is built so the adminlogin table is
                                    // created inside USBPDHAdmin.
                                    connection = new MySqlConnection("SERVER=" + server + ";" + "DATABASE=" + database + ";" + "UID=" + uid + ";" + "PASSWORD=" + password + ";");
                                    if (OpenConnection() == true)
                                    {
                                        new MySqlCommand("create table adminlogin(username varchar(55), password varchar(255), secret_answer_1 varchar(255), secret_answer_2 varchar(255), secret_answer_3 varchar(255));", connection).ExecuteNonQuery();

                                        // This seeds exactly one adminlogin row, with all columns
                                        // set to empty strings. Until those values change,
                                        // AdminPasswordValidation succeeds for an empty name with
                                        // an empty password.
                                        new MySqlCommand("insert into adminlogin values('','','','','');", connection).ExecuteNonQuery();

                                        // The success path returns right after closing, so the
                                        // final false assignment after the branches is never
                                        // reached on success.
                                        IsSuccess = true;
                                        CloseConnection();
                                        return;
                                    }
                                    else
                                    {
                                        Console.WriteLine("Connection to USBPDHAdmin failed");
                                        IsSuccess = false;
                                    }
                                }
                                else
                                {
                                    Console.WriteLine("USBPDHAdmin creation failed");
                                    IsSuccess = false;
                                }
                            }
                            else
                            {
                                Console.WriteLine("Connection to USBPDHDevices failed");
                                IsSuccess = false;
                            }
                        }
                        else
                        {
                            // This branch is reached when CREATE DATABASE USBPDHDevices reports
                            // zero affected rows.
                            Console.WriteLine("Connection to DB_PASSWORD_PLACEHOLDER failed");
                            IsSuccess = false;
                        }
                    }
                    else
                    {
                        Console.WriteLine("Connection Failure");
                        IsSuccess = false;
                    }
                }
                else
                {
                    Console.WriteLine("Connection Failure1");
                    IsSuccess = false;
                }
                // Only the failure branches fall through to here, and each has already set false,
                // so this line does not change the outcome.
                IsSuccess = false;
            }
            catch (Exception exception)
            {
                // Any exception lands here, including one from a CREATE DATABASE for a database
                // that already exists. Whatever steps ran before the exception stay applied.
                Console.WriteLine("Exception in CreateMysqlUser" + exception.Message);
                IsSuccess=false;
            }
        }

        /// <summary>
        /// Tears down both databases while logged in as the service account. USBPDHAdmin is dropped
        /// first, so if that DROP throws, USBPDHDevices is left in place and IsSuccess is false.
        /// </summary>
        public static void DeleteMysqlUser(out bool IsSuccess)
        {

            try
            {
                server = "localhost";
                uid = "USBPDH_MYSQL";
                password = "DB_PASSWORD_PLACEHOLDER";
                connection = new MySqlConnection("SERVER=" + server + ";" + "UID=" + uid + ";" + "PASSWORD=" + password + ";");
                if (OpenConnection() == true)
                {
                    new MySqlCommand("drop database USBPDHAdmin", connection).ExecuteNonQuery();
                    new MySqlCommand("drop database USBPDHDevices", connection).ExecuteNonQuery();
                    CloseConnection();
                    IsSuccess = true;
                }
                else
                {
                    Console.WriteLine("Connection to USBPDH_MYSQL failed");
                    IsSuccess = false;
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception occured in DeleteMysqlUser " + exception.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Empties the notification2 table but keeps the table itself. IsSuccess is true whenever
        /// the DELETE runs without error, even if the table was already empty.
        /// </summary>
        public static void DeleteNotification2(out bool IsSuccess)
        {
            Initialize("USBPDHDevices");
            try
            {
                if (OpenConnection() == true)
                {
                    // DELETE without a WHERE clause removes every row.
                    new MySqlCommand("DELETE  FROM notification2", connection).ExecuteNonQuery();
                  
                    CloseConnection();
                    IsSuccess = true;
                }
                else
                {
                    Console.WriteLine("Connection to USBPDH_MYSQL failed");
                    IsSuccess = false;
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception occured in DeleteNotification2 " + exception.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Works the same way as DeleteNotification2, clearing every row of the event log table in
        /// USBPDHDevices.
        /// </summary>
        public static void DeleteEventlogger(out bool IsSuccess)
        {
            Initialize("USBPDHDevices");
            try
            {
                if (OpenConnection() == true)
                {
                    new MySqlCommand("DELETE  FROM eventlogger", connection).ExecuteNonQuery();

                    CloseConnection();
                    IsSuccess = true;
                }
                else
                {
                    Console.WriteLine("Connection to USBPDH_MYSQL failed");
                    IsSuccess = false;
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception occured in DeleteEventlogger " + exception.Message);
                IsSuccess = false;
            }
        }


        /// <summary>
        /// Only builds a new, unopened connection for the named database using the service account.
        /// Callers must still call OpenConnection, and each call replaces the shared connection
        /// object.
        /// </summary>
        public static void Initialize(string db_name)
        {
            try
            {
                server = "localhost";
                database = db_name;

                uid = "USBPDH_MYSQL";
                password = "DB_PASSWORD_PLACEHOLDER";

                // The connection string is put together by concatenation. A db_name containing a
                // semicolon would therefore add extra connection-string keys.
                connection = new MySqlConnection("SERVER=" + server + ";DATABASE=" + database + ";" + "UID=" + uid + ";" + "PASSWORD=" + password + ";");
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception Occured in Initialize:" + exception.Message);
            }
            
        }


        /// <summary>
        /// Returns false only for a MySqlException. Any other exception, such as one from opening a
        /// connection that is already open, reaches the caller's own catch block.
        /// </summary>
        public static bool OpenConnection()
        {
            try
            {
                connection.Open();
                return true;
            }
            catch (MySqlException exception)
            {
                Console.WriteLine("Cannot Connect to server:" + exception.Message);
                return false;
            }
        }

        /// <summary>
        /// Mirrors OpenConnection: a MySqlException becomes false, and other exceptions propagate
        /// to the caller.
        /// </summary>
        public static bool CloseConnection()
        {
            try
            {
                connection.Close();
                return true;
            }
            catch (MySqlException exception)
            {
                Console.WriteLine("Exception occured while closing connection:" + exception.Message);
                return false;
            }
        }

        /// <summary>
        /// Looks up adminlogin for a row whose username and password equal the arguments exactly as
        /// passed. IsSuccess is true when at least one row matches.
        /// </summary>
        public static void AdminPasswordValidation(string AdminName, string Password, out bool IsSuccess)
        {
            Initialize("USBPDHAdmin");
            try
            {
                if (OpenConnection() == true)
                {
                    // The values go in as parameters, so they are compared as data and never
                    // parsed as SQL.
                    MySqlCommand command = new MySqlCommand("select * from adminlogin where username =@username and password= @password", connection);
                    command.Parameters.AddWithValue("@username", AdminName);
                    command.Parameters.AddWithValue("@password", Password);
                    MySqlDataReader dataReader = command.ExecuteReader();
                    if (dataReader.Read())
                    {
                        IsSuccess = true;
                        dataReader.Close();
                    }
                    else
                    {
                        IsSuccess = false;
                    }
                    CloseConnection();
                }
                else
                {
                    IsSuccess = false;
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error occured in AdminLoginRequest" + exception.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Same check as AdminPasswordValidation, except the password is first passed through
        /// Hash.GenerateMD5Hash. Its result is what gets compared with the stored password column.
        /// </summary>
        public static void AdminPasswordValidationofLinuxClient(string AdminName, string Password, out bool IsSuccess)
        {
            Initialize("USBPDHAdmin");
            try
            {
                if (OpenConnection() == true)
                {
                    // The hash result is written into the shared static password field, not a
                    // local variable. The connection is already open, so it is unaffected, and the
                    // next Initialize resets the field.
                    Hash.GenerateMD5Hash(Password, out password);
                    MySqlCommand command = new MySqlCommand("select * from adminlogin where username =@username and password= @password", connection);
                    command.Parameters.AddWithValue("@username", AdminName);
                    command.Parameters.AddWithValue("@password", password);
                    MySqlDataReader dataReader = command.ExecuteReader();
                    if (dataReader.Read())
                    {
                        IsSuccess = true;
                        dataReader.Close();
                    }
                    else
                    {
                        IsSuccess = false;
                    }
                    CloseConnection();
                }
                else
                {
                    IsSuccess = false;
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error occured in AdminLoginRequest" + exception.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Identical to AdminPasswordValidationofLinuxClient: the password is hashed with
        /// Hash.GenerateMD5Hash and then matched against adminlogin, and IsSuccess reports whether
        /// a row matched.
        /// </summary>
        public static void UninstallationPasswordValidation(string AdminName, string Password, out bool IsSuccess)
        {
            Initialize("USBPDHAdmin");
            try
            {
                if (OpenConnection() == true)
                {
                    // Like the Linux-client check, this overwrites the shared password field with
                    // the hash result until the next Initialize.
                    Hash.GenerateMD5Hash(Password, out password);
                    MySqlCommand command = new MySqlCommand("select * from adminlogin where username =@username and password= @password", connection);
                    command.Parameters.AddWithValue("@username", AdminName);
                    command.Parameters.AddWithValue("@password", password);
                    MySqlDataReader dataReader = command.ExecuteReader();
                    if (dataReader.Read())
                    {
                        IsSuccess = true;
                        dataReader.Close();
                    }
                    else
                    {
                        IsSuccess = false;
                    }
                    CloseConnection();
                }
                else
                {
                    IsSuccess = false;
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error occured in AdminLoginRequest" + exception.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Returns the Encryption_Key of the first Devices_Encryption row for the device ID. On
        /// every failure path the key is set to the literal ERROR_STRING, so callers should test
        /// IsSuccess.
        /// </summary>
        public static void GetDeviceEncryptionKey(string Device_ID, out string Encryption_Key, out bool IsSuccess)
        {
            Initialize("USBPDHDevices");
            try
            {
                if (OpenConnection() == true)
                {
                    MySqlCommand command = new MySqlCommand("select * from Devices_Encryption where Device_Id =@deviceId", connection);
                    command.Parameters.AddWithValue("@deviceId", Device_ID);
                    MySqlDataReader dataReader = command.ExecuteReader();
                    if (dataReader.Read())
                    {
                        // ToString on a NULL column yields an empty string, so a row with a NULL
                        // key still reports success with an empty key.
                        Encryption_Key = dataReader["Encryption_Key"].ToString();
                        IsSuccess = true;
                        dataReader.Close();
                    }
                    else
                    {
                        IsSuccess = false;
                        Encryption_Key = "ERROR_STRING";
                    }
                    CloseConnection();
                }
                else
                {
                    IsSuccess = false;
                    Encryption_Key = "ERROR_STRING";
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error occured in GetDeviceEncryptionKey" + exception.Message);
                IsSuccess = false;
                Encryption_Key = "ERROR_STRING";
            }
        }

        /// <summary>
        /// Finds the system name recorded for an IP address in public_keys. The out values are
        /// preset to empty and false so every exit path leaves them assigned.
        /// </summary>
        public static void GetSystemNameByIp(string IpAddress, out string SystemName, out bool IsSuccess)
        {
            Initialize("USBPDHDevices");
            // The catch block does not touch the outs, so these preset values are what an
            // exception returns.
            SystemName = "";
            IsSuccess = false;
            try
            {
                if (OpenConnection() == true)
                {
                    MySqlCommand command = new MySqlCommand("select * from public_keys where ip_address=@ipAddress", connection);
                    command.Parameters.AddWithValue("@ipAddress", IpAddress);
                    MySqlDataReader dataReader = command.ExecuteReader();
                    if (dataReader.Read())
                    {
                        SystemName = dataReader["system_name"].ToString();
                        dataReader.Close();
                        IsSuccess = true;
                    }
                    else
                    {
                        IsSuccess = false;
                    }
                    CloseConnection();
                }
                else
                {
                    Console.WriteLine("Connection failed");
                    IsSuccess = false;
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error occured in GetSystemNameByIp" + exception.Message);
                IsSuccess = false;
            }
        }
        /// <summary>
        /// If public_keys has a row for the system name, its ip_address is replaced with the given
        /// one. IsSuccess is true when the update reports affected rows; with no matching system it
        /// stays false and nothing is written.
        /// </summary>
        public static void IsNewIp_Linux(string SystemName, string IpAddress, out bool IsSuccess)
        {
            Initialize("USBPDHDevices");
            IsSuccess = false;
            try
            {
                if (OpenConnection() == true)
                {
                    MySqlCommand command = new MySqlCommand("select * from public_keys where system_name=@systemName", connection);
                    command.Parameters.AddWithValue("@systemName", SystemName);
                    MySqlDataReader dataReader = command.ExecuteReader();
                    // The reader must be closed before the UPDATE below runs, because a MySQL
                    // connection allows only one open reader at a time.
                    if (dataReader.Read())
                    {
                        // Every row carrying this system_name is updated, not just the first one
                        // read.
                        string query = "update public_keys set ip_address=@ipAddress where system_name=@systemName ";
                        dataReader.Close();
                        MySqlCommand updateCommand = new MySqlCommand(query, connection);
                        updateCommand.Parameters.AddWithValue("@ipAddress", IpAddress);
                        updateCommand.Parameters.AddWithValue("@systemName", SystemName);
                        if (updateCommand.ExecuteNonQuery()>0)
                        {
                            IsSuccess = true;
                        }
                        else
                        {
                            IsSuccess = false;
                        }
                    }
                    CloseConnection();
                }
                else
                {
                    Console.WriteLine("Connection failed");
                    IsSuccess = false;
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error occured in IsNewIp_Linux" + exception.Message);
                IsSuccess = false;
            }
        }
        /// <summary>
        /// Updates a user's password only when OldPassword matches the stored one. IsSuccess is
        /// true when at least one row changed; a wrong old password or an unknown user changes
        /// nothing and gives false.
        /// </summary>
        public static void ChangePassword(string UserName, string SystemName, string OldPassword, string NewPassword, out bool IsSuccess)
        {
            Initialize("USBPDHDevices");
            try
            {
                if (OpenConnection() == true)
                {
                    string query;

                    // A user with a 'Roaming-Users' row is treated as roaming. Their update
                    // targets that row and ignores SystemName, while other users are updated in
                    // the row for their own system.
                    MySqlCommand command = new MySqlCommand("select * from users where user_name=@userName and system_name='Roaming-Users'", connection);
                    command.Parameters.AddWithValue("@userName", UserName);
                    MySqlDataReader dataReader = command.ExecuteReader();
                    if (dataReader.Read())
                    {
                        query = "update users set password=@newPassword where user_name=@userName and system_name='Roaming-Users' and password=@oldPassword";
                    }
                    else
                    {
                        // The caller's SystemName is used only on this non-roaming path.
                        query = "update users set password=@newPassword where user_name=@userName and system_name=@systemName and password=@oldPassword";
                    }
                    dataReader.Close();

                    // The same four parameters are bound whichever query text was chosen. The
                    // roaming query simply has no @systemName placeholder.
                    command = new MySqlCommand(query,connection);
                    command.Parameters.AddWithValue("@newPassword", NewPassword);
                    command.Parameters.AddWithValue("@userName", UserName);
                    command.Parameters.AddWithValue("@systemName", SystemName);
                    command.Parameters.AddWithValue("@oldPassword", OldPassword);
                    // Rows are matched by user, system and old password together. For example, a
                    // wrong OldPassword matches zero rows and yields false.
                    if (command.ExecuteNonQuery()>0)
                    {
                        IsSuccess = true;
                    }
                    else
                    {
                        IsSuccess = false;
                    }
                    CloseConnection();
                }
                else
                {
                    Console.WriteLine("Connection failed");
                    IsSuccess = false;
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error occured in ChangePassword" + exception.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Looks up a device for a user and reports its flags. When found, it also issues a fresh
        /// anti_replay number, stores it in the row, and returns it. VerifyLoginCredentials later
        /// accepts a login only if that number comes back. A miss or any failure returns every flag
        /// false and AntiReplay 0.
        /// </summary>
        public static void SearchDatabase(string DeviceId, string UserName, string SystemName, out int AntiReplay, out bool IsAutorun, out bool IsFound, out bool IsReadonly, out bool IsSystemUser)
        {
            Initialize("USBPDHDevices");
            try
            {
                string updateQuery, query = "SELECT * FROM devices  where user_name =@userName and device_id =@deviceId and system_name =@systemName";
                // This starting value is always overwritten before the method returns: by a random
                // number, or by 0 on the not-found and failure paths.
                int ant_rep = 1234;
                if (OpenConnection() == true)
                {
                    // This first random value is replaced on both branches below. Callers
                    // therefore only ever see the second value or 0.
                    Hash.GenerateRandomNumber(25000, 50000, out ant_rep);
                    AntiReplay = ant_rep;
                    updateQuery = "select * from devices where user_name=@userName and system_name='Roaming-Users'";

                    MySqlCommand command = new MySqlCommand(updateQuery, connection);
                    command.Parameters.AddWithValue("@userName", UserName);
                    MySqlDataReader dataReader = command.ExecuteReader();
                    // The roaming test looks in devices, unlike ChangePassword, which tests users.
                    // A user with any 'Roaming-Users' device row has all lookups and updates made
                    // against roaming rows.
                    if (dataReader.Read())
                    {
                        query = "select * from devices where user_name=@userName and device_id=@deviceId and system_name='Roaming-Users'";
                        updateQuery = "update devices set anti_replay=@antiReplay where user_name =@userName and device_id =@deviceId and system_name ='Roaming-Users'";
                    }
                    else
                    {
                        query = "select * from devices where user_name=@userName and device_id=@deviceId and system_name=@systemName";
                        updateQuery = "update devices set anti_replay=@antiReplay where user_name =@userName and device_id =@deviceId and system_name =@systemName";
                    }
                    dataReader.Close();

                    // SystemName is bound even for the roaming query, which has no placeholder for
                    // it.
                    command = new MySqlCommand(query, connection);
                    command.Parameters.AddWithValue("@userName", UserName);
                    command.Parameters.AddWithValue("@deviceId", DeviceId);
                    command.Parameters.AddWithValue("@systemName", SystemName);
                    dataReader = command.ExecuteReader();
                    // Only the first matching row supplies the flags, but the later UPDATE writes
                    // the new number to every row matching the same key columns.
                    if (dataReader.Read())
                    {
                        // Convert.ToBoolean turns a nonzero tinyint(1) into true, so a column
                        // value of 1 reports true.
                        IsAutorun = Convert.ToBoolean(dataReader["IsAutoRun"]);
                        IsFound = true;
                        IsReadonly = Convert.ToBoolean(dataReader["IsReadOnly"]);
                        IsSystemUser = Convert.ToBoolean(dataReader["IsSystemUser"]);
                        Console.WriteLine("Record Found");
                        dataReader.Close();
                        // For example, if this yields 31877, the method returns 31877 and stores
                        // the text "31877" in anti_replay. A later VerifyLoginCredentials call
                        // must pass "31877" to authenticate.
                        Hash.GenerateRandomNumber(25000, 50000, out ant_rep);
                        AntiReplay = ant_rep;
                        command = new MySqlCommand(updateQuery, connection);
                        command.Parameters.AddWithValue("@antiReplay", ant_rep.ToString());
                        command.Parameters.AddWithValue("@userName", UserName);
                        command.Parameters.AddWithValue("@deviceId", DeviceId);
                        command.Parameters.AddWithValue("@systemName", SystemName);
                        // The reader is already closed before this UPDATE runs, as the
                        // single-reader rule requires, so the second Close has no further effect.
                        command.ExecuteNonQuery();
                        dataReader.Close();
                    }
                    else
                    {
                        IsAutorun = false;
                        IsFound = false;
                        IsReadonly = false;
                        IsSystemUser = false;
                        // A device that is not found gets 0 here, which the caller can tell apart
                        // from an issued number.
                        AntiReplay = 0;
                        Console.WriteLine("Record not found");
                    }
                    CloseConnection();
                }
                else
                {
                    IsAutorun = false;
                    IsFound = false;
                    IsReadonly = false;
                    IsSystemUser = false;
                    AntiReplay = 0;
                    Console.WriteLine("Connection failed");
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception Occured in SearchDatabase:" + exception.Message);
                IsAutorun = false;
                IsFound = false;
                 IsReadonly = false;
                IsSystemUser = false;
                AntiReplay = 0;
            }
           
        }

        /// <summary>
        /// Authenticates in two stages. First the user name and password must match a users row,
        /// roaming first and then system-specific. Then a devices row for that user must hold the
        /// given AntiReplay value. IsAuth is true only if both stages match, and the device's flags
        /// are returned alongside it.
        /// </summary>
        public static void VerifyLoginCredentials(string UserName, string SystemName, string Password, string AntiReplay, out bool IsAuth, out bool IsAutorun, out bool IsReadonly)
        {
            Initialize("USBPDHDevices");
            IsAuth = false;
            IsAutorun = false;
            IsReadonly = false;
            try
            {
                string query="";
                int flag = 0;
                if (OpenConnection() == true)
                {
                    // A roaming account is tried first. If it matches, the caller's SystemName
                    // plays no part in either stage.
                    MySqlCommand command = new MySqlCommand("select * from users where user_name=@userName and password=@password and system_name='Roaming-Users'", connection);
                    command.Parameters.AddWithValue("@userName", UserName);
                    command.Parameters.AddWithValue("@password", Password);
                    MySqlDataReader dataReader = command.ExecuteReader();
                    if (dataReader.Read())
                    {
                        query = "select * from devices where anti_replay =@antiReplay and user_name=@userName and system_name='Roaming-Users'";
                        dataReader.Close();
                    }
                    else
                    {
                        dataReader.Close();
                        // The system-specific lookup binds all three values and runs only after
                        // the roaming reader is closed.
                        command = new MySqlCommand("select * from users where user_name=@userName and password=@password and system_name=@systemName", connection);
                        command.Parameters.AddWithValue("@userName", UserName);
                        command.Parameters.AddWithValue("@password", Password);
                        command.Parameters.AddWithValue("@systemName", SystemName);
                        dataReader = command.ExecuteReader();
                        if (dataReader.Read())
                        {
                            dataReader.Close();
                            query = "select * from devices where anti_replay =@antiReplay and user_name=@userName and system_name=@systemName";
                        }
                        else
                        {
                            // flag set to 1 means no user matched, and it skips the device stage.
                            // The reader from this failed lookup stays open until the Close after
                            // the branch.
                            flag = 1;
                            IsAuth = false;
                            IsAutorun = false;
                            IsReadonly = false;
                            Console.WriteLine("No User Found");
                        }
                    }

                    // query is still empty when flag is 1, so this guard keeps an empty command
                    // from running.
                    if (flag!=1)
                    {
                        // The device match uses anti_replay, user and system only; no device ID is
                        // part of it. Any device row for the user carrying that number
                        // authenticates.
                        command = new MySqlCommand(query, connection);
                        command.Parameters.AddWithValue("@antiReplay", AntiReplay);
                        command.Parameters.AddWithValue("@userName", UserName);
                        command.Parameters.AddWithValue("@systemName", SystemName);
                        dataReader = command.ExecuteReader();
                        // The AntiReplay text must equal the stored column, so "31877" matches a
                        // row storing "31877". SearchDatabase replaces that value on each lookup.
                        if (dataReader.Read())
                        {
                            IsAuth = true;
                            IsAutorun = Convert.ToBoolean(dataReader["IsAutoRun"]);
                            IsReadonly = Convert.ToBoolean(dataReader["IsReadOnly"]);
                            dataReader.Close();
                        }
                        else
                        {
                            IsAuth = false;
                            IsAutorun = false;
                            IsReadonly = false;
                            Console.WriteLine("No device found");
                        }
                    }
                    // This closes whichever reader was opened last, including the one left open on
                    // the no-user path.
                    dataReader.Close();
                    CloseConnection();
                }
                else
                {
                    IsAuth = false;
                    IsAutorun = false;
                    IsReadonly = false;
                    Console.WriteLine("OpenConnection failed");
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception Occured in VerifyLoginCredentials:" + exception.Message);
                IsAuth = false;
                IsAutorun = false;
                IsReadonly = false;
            }
        }

        /// <summary>
        /// Loads the server key pair from a license file and adds it as a new row in
        /// server_key_pair. The file's first line is the private key and its second the public key,
        /// each passed through DecryptString. A missing line leaves that key as an empty string.
        /// </summary>
        public static void Initialize_Server_Public_And_Private_keys(string ServerKeyPairFileName, out bool IsSuccess)
        {
            // Any path containing this text is accepted, whatever comes before or after it. Other
            // names return false without touching the database.
            if (ServerKeyPairFileName.Contains("Server License.USBPDH"))
            {
                Initialize("USBPDHDevices");

                try
                {
                    if (OpenConnection() == true)
                    {
                        // This opens the file only after the database connection has succeeded. A
                        // missing file throws and lands in the catch block.
                        StreamReader streamReader = new StreamReader(ServerKeyPairFileName);
                        string line;
                        string serverpublicKey = "";
                        string serverprivateKey = "";
                        // The order matters: line one is stored as the private key and line two as
                        // the public key.
                        if ((line = streamReader.ReadLine()) != null)
                        {
                            serverprivateKey = line;
                            serverprivateKey = DecryptString(serverprivateKey, 1024, "RSA_PRIVATE_KEY_XML_PLACEHOLDER");
                        }
                        if ((line = streamReader.ReadLine()) != null)
                        {
                            serverpublicKey = line;
                            serverpublicKey = DecryptString(serverpublicKey, 1024, "RSA_PRIVATE_KEY_XML_PLACEHOLDER");
                        }

                        // This is an insert, not an update, so each successful call adds another
                        // row.
                        MySqlCommand command = new MySqlCommand("insert into server_key_pair values(@publicKey,@privateKey)", connection);
                        command.Parameters.AddWithValue("@publicKey", serverpublicKey);
                        command.Parameters.AddWithValue("@privateKey", serverprivateKey);
                        command.ExecuteNonQuery();
                        CloseConnection();
                        IsSuccess = true;
                    }
                    else
                    {
                        Console.WriteLine("OpenConnection failed");
                        IsSuccess = false;
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine("Exception Occured:" + exception.Message);
                    IsSuccess = false;
                }
            }
            else
            {
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Reverses the chunked RSA encoding used on license file lines. The input is cut into
        /// fixed-size Base64 blocks, and each block is decrypted with the key in xmlString. The
        /// plaintext bytes are joined and read as UTF-32 text. Nothing here catches exceptions, so
        /// malformed input throws into the caller's catch block.
        /// </summary>
        public static string DecryptString(string inputString, int dwKeySize, string xmlString)
        {
            RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider(dwKeySize);
            rsaCryptoServiceProvider.FromXmlString(xmlString);
            // This is the Base64 length of one RSA block of dwKeySize/8 bytes, rounded up to whole
            // 4-character groups. For 1024 bits: 128 bytes, and 128 % 3 = 2, so (42 * 4) + 4 = 172
            // characters.
            int base64BlockSize = ((dwKeySize / 8) % 3 != 0) ?
              (((dwKeySize / 8) / 3) * 4) + 4 : ((dwKeySize / 8) / 3) * 4;
            // Integer division drops any trailing partial block. For example, 350 characters give
            // 2 blocks (344 characters used) and 6 characters ignored. Empty input returns an
            // empty string.
            int iterations = inputString.Length / base64BlockSize;
            ArrayList arrayList = new ArrayList();
            for (int i = 0; i < iterations; i++)
            {
                byte[] encryptedBytes = Convert.FromBase64String(
                     inputString.Substring(base64BlockSize * i, base64BlockSize));
                // Each block's bytes are reversed before decryption. The input must have been
                // produced with the same reversal, or Decrypt fails.
                Array.Reverse(encryptedBytes);
                // The true argument selects OAEP padding, which must match how the blocks were
                // encrypted.
                arrayList.AddRange(rsaCryptoServiceProvider.Decrypt(
                     encryptedBytes, true));
            }
            // The ArrayList holds boxed bytes, and ToArray with the Byte type produces a byte[].
            // UTF-32 uses 4 bytes per character, so 8 bytes of plaintext become 2 characters.
            return Encoding.UTF32.GetString(arrayList.ToArray(
                       Type.GetType("System.Byte")) as byte[]);
        }

        /// <summary>
        /// Loads client public keys from a license file into public_keys, one decrypted key per
        /// line. Each new key gets a row with empty client, session, system and IP columns. When
        /// the table already has rows, a line is added only if its key is not stored yet. IsSuccess
        /// ends true whenever the connection opened and no exception occurred.
        /// </summary>
        public static void Initialize_Client_Public_keys(string PublicKeyFileName, out bool IsSuccess)
        {
            if (PublicKeyFileName.Contains("Client Licenses.USBPDH"))
            {
                bool flag = false;
                Initialize("USBPDHDevices");
                try
                {
                    if (OpenConnection() == true)
                    {
                        MySqlDataReader dataReader = new MySqlCommand("select * from public_keys ", connection).ExecuteReader();
                        // An empty table takes the fast path, where every line is inserted without
                        // duplicate checks.
                        if (!dataReader.Read())
                        {
                            dataReader.Close();
                            StreamReader streamReader = new StreamReader(PublicKeyFileName);
                            string line;
                            // Each line is decrypted and inserted on its own. A bad line throws,
                            // and the keys inserted before it stay in the table.
                            while ((line = streamReader.ReadLine()) != null)
                            {
                                line = DecryptString(line, 1024, "RSA_PRIVATE_KEY_XML_PLACEHOLDER");

                                // The four empty strings fill client_id, session_key, system_name
                                // and ip_address, which marks the key as unclaimed.
                                MySqlCommand command = new MySqlCommand("insert into public_keys values(@publicKey,'','','','')", connection);
                                command.Parameters.AddWithValue("@publicKey", line);
                                command.ExecuteNonQuery();
                                IsSuccess = true;
                            }
                            // The loop only ends at end of file, so this ReadLine returns null and
                            // sets false. The true assigned after the connection closes then
                            // replaces it.
                            if ((line = streamReader.ReadLine()) == null)
                            {
                                IsSuccess = false;
                            }
                            streamReader.Close();

                        }
                        else
                        {
                            Console.WriteLine("elseeeeeeeeeee");
                            dataReader.Close();

                            StreamReader streamReader = new StreamReader(PublicKeyFileName);
                            string line, public_key;
                            // Every line triggers a full scan of public_keys. With n file lines
                            // and m stored rows, that is n scans of up to m rows each.
                            while ((line = streamReader.ReadLine()) != null)
                            {
                                line = DecryptString(line, 1024, "RSA_PRIVATE_KEY_XML_PLACEHOLDER");
                                flag = false;
                                // Re-reading the table inside the loop means keys inserted for
                                // earlier lines are also compared, so a key repeated within the
                                // file is inserted only once.
                                dataReader = new MySqlCommand("select * from public_keys ", connection).ExecuteReader();
                                while (dataReader.Read())
                                {
                                    public_key = dataReader["public_key"].ToString();
                                    // String.Compare does an ordinal-aware, case-sensitive
                                    // comparison here. Keys that differ only in letter case count
                                    // as different and are both stored.
                                    if (String.Compare(line, public_key) == 0)
                                    {
                                        flag = true;
                                    }
                                }
                                if (!flag)
                                {
                                    // The scan reader must be closed before the INSERT runs on the
                                    // same connection.
                                    dataReader.Close();

                                    MySqlCommand command = new MySqlCommand("insert into public_keys values(@publicKey,'','','','')", connection);
                                    command.Parameters.AddWithValue("@publicKey", line);
                                    command.ExecuteNonQuery();

                                    IsSuccess = true;
                                }
                                dataReader.Close();

                            }
                            if ((line = streamReader.ReadLine()) == null)
                            {
                                IsSuccess = false;
                            }
                            streamReader.Close();
                        }
                        dataReader.Close();
                        CloseConnection();
                        // This assignment decides the final result for every path that reaches it,
                        // whatever the branches above set.
                        IsSuccess = true;
                    }
                    else
                    {
                        Console.WriteLine("OpenConnection failed");
                        IsSuccess = false;
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine("Exception Occured:" + exception.Message);
                    IsSuccess = false;
                }
            }
            else
            {
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Reports whether any public_keys row is bound to the IP address. The message printed on
        /// exception names a different method.
        /// </summary>
        public static void IsipAddressExist(string ipaddress, out bool IsSuccess)
        {
            Initialize("USBPDHDevices");
            try
            {
                if (OpenConnection() == true)
                {
                    //get ipaddress key in the database
                    MySqlCommand command = new MySqlCommand("select * from public_keys where ip_address =@ipAddress", connection);
                    command.Parameters.AddWithValue("@ipAddress", ipaddress);
                    MySqlDataReader dataReader = command.ExecuteReader();
                    if (dataReader.Read())
                    {
                        IsSuccess = true;
                        Console.WriteLine("ipaddress exist");
                    }
                    else
                    {
                        IsSuccess = false;
                    }
                    dataReader.Close();
                    CloseConnection();
                }
                else
                {
                    Console.WriteLine("OpenConnection failed");
                    IsSuccess = false;
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception Occured in GenerateClientID_SessionKey:" + exception.Message);
                IsSuccess = false;
            }
        
        }

        /// <summary>
        /// Claims a stored public key for a system. The key must exist and its system_name must be
        /// empty, and then system_name is set to SystemName and IsSuccess is true. A key already
        /// claimed or not found gives false.
        /// </summary>
        public static void IsValidPublicKey(string ClientPublicKey, string SystemName, out bool IsSuccess)
        {
            Initialize("USBPDHDevices");
            try
            {
                if (OpenConnection() == true)
                {
                    //get public key in the database
                    MySqlCommand command = new MySqlCommand("select * from public_keys where public_key =@publicKey", connection);
                    command.Parameters.AddWithValue("@publicKey", ClientPublicKey);
                    MySqlDataReader dataReader = command.ExecuteReader();
                    if (dataReader.Read())
                    {
                        // An empty system_name marks a key that no system holds. RemovePubKey and
                        // RemovePublicKey reset it to empty, which makes the key claimable again.
                        if (dataReader["system_name"].ToString() == "")
                        {
                            dataReader.Close();
                            // Every row holding this key is updated, and the row count is printed
                            // for tracing.
                            MySqlCommand updateCommand = new MySqlCommand("update public_keys set system_name=@systemName where public_key=@publicKey", connection);
                            updateCommand.Parameters.AddWithValue("@systemName", SystemName);
                            updateCommand.Parameters.AddWithValue("@publicKey", ClientPublicKey);
                            int updatedRows = updateCommand.ExecuteNonQuery();
                            IsSuccess = true;
                            Console.WriteLine(updatedRows);
                        }
                        else
                        {
                            IsSuccess = false;
                        }

                    }
                    else
                    {
                        Console.WriteLine("Invalid Public Key. Select Some other Key");
                        IsSuccess = false;
                    }
                    CloseConnection();
                }
                else
                {
                    Console.WriteLine("OpenConnection failed");
                    IsSuccess = false;
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception Occured in GenerateClientID_SessionKey:" + exception.Message);
                IsSuccess = false;
            }

        }

        /// <summary>
        /// Releases whatever key is bound to the IP by blanking its binding columns while keeping
        /// public_key. IsSuccess is true even when no row matched.
        /// </summary>
        public static void RemovePubKey(string ClientIpAddress, out bool IsSuccess)
        {
            Initialize("USBPDHDevices");
            try
            {
                if (OpenConnection() == true)
                {
                    // All four columns are cleared together, which returns the row to the state of
                    // a freshly loaded key.
                    MySqlCommand command = new MySqlCommand("update public_keys set system_name='', client_id='', session_key='', ip_address='' where ip_address=@ipAddress", connection);
                    command.Parameters.AddWithValue("@ipAddress", ClientIpAddress);
                    command.ExecuteNonQuery();

                    IsSuccess = true;

                    CloseConnection();
                }
                else
                {
                    Console.WriteLine("OpenConnection failed");
                    IsSuccess = false;
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception Occured in GenerateClientID_SessionKey:" + exception.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Same release as RemovePubKey, but it selects the row by the key itself instead of by IP
        /// address.
        /// </summary>
        public static void RemovePublicKey(string ClientPublicKey, out bool IsSuccess)
        {
            Initialize("USBPDHDevices");
            try
            {
                if (OpenConnection() == true)
                {
                    MySqlCommand command = new MySqlCommand("update public_keys set system_name='', client_id='', session_key='', ip_address='' where public_key=@publicKey", connection);
                    command.Parameters.AddWithValue("@publicKey", ClientPublicKey);
                    command.ExecuteNonQuery();

                    IsSuccess = true;

                    CloseConnection();
                }
                else
                {
                    Console.WriteLine("OpenConnection failed");
                    IsSuccess = false;
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception Occured in GenerateClientID_SessionKey:" + exception.Message);
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Returns the public key of the first public_keys row bound to the IP address, or an empty
        /// string with false when there is none.
        /// </summary>
        public static void GetClientPublicKey(string IpAddress, out string ClPubKey, out bool IsSuccess)
        {
            Initialize("USBPDHDevices");
            ClPubKey = "";
            try
            {
                if (OpenConnection() == true)
                {
                    //get public key in the database
                    MySqlCommand command = new MySqlCommand("select * from public_keys where ip_address=@ipAddress", connection);
                    command.Parameters.AddWithValue("@ipAddress", IpAddress);
                    MySqlDataReader dataReader = command.ExecuteReader();
                    if (dataReader.Read())
                    {
                        ClPubKey = dataReader["public_key"].ToString();
                        IsSuccess = true;
                        dataReader.Close();
                    }
                    else
                    {
                        Console.WriteLine("Invalid Public Key. Select Some other Key");
                        IsSuccess = false;
                        ClPubKey = "";
                    }
                    CloseConnection();
                }
                else
                {
                    Console.WriteLine("OpenConnection failed");
                    IsSuccess = false;
                    ClPubKey = "";
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception Occured in GenerateClientID_SessionKey:" + exception.Message);
                IsSuccess = false;
            }

        }

        /// <summary>
        /// Returns the session key stored for the IP address, as written by
        /// GenerateClientID_SessionKey. It gives an empty string with false when no row matches.
        /// </summary>
        public static void GetSessionKey(string IpAddress, out string SessionKey, out bool IsSuccess)
        {
            Initialize("USBPDHDevices");
            SessionKey = "";
            try
            {
                if (OpenConnection() == true)
                {
                    MySqlCommand command = new MySqlCommand("select * from public_keys where ip_address=@ipAddress", connection);
                    command.Parameters.AddWithValue("@ipAddress", IpAddress);
                    MySqlDataReader dataReader = command.ExecuteReader();
                    if (dataReader.Read())
                    {
                        SessionKey = dataReader["session_key"].ToString();
                        IsSuccess = true;
                        dataReader.Close();
                    }
                    else
                    {
                        Console.WriteLine("Invalid Public Key. Select Some other Key");
                        IsSuccess = false;
                        SessionKey = "";
                    }
                    CloseConnection();
                }
                else
                {
                    Console.WriteLine("OpenConnection failed");
                    IsSuccess = false;
                    SessionKey = "";
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception Occured in GenerateClientID_SessionKey:" + exception.Message);
                IsSuccess = false;
            }

        }

        /// <summary>
        /// Binds a stored public key to a client. It picks a client ID not yet used in public_keys,
        /// gets a new session key, and writes both along with SystemName and IpAddress into the
        /// key's row. Success requires the key to exist and the update to touch exactly one row.
        /// </summary>
        public static void GenerateClientID_SessionKey(string ClientPublicKey, string SystemName, string IpAddress, out bool IsValidPublicKey, out string ClientID, out string SessionKey)
        {
            Initialize("USBPDHDevices");
            try
            {
                if (OpenConnection() == true)
                {
                    //get public key in the database
                    MySqlCommand command = new MySqlCommand("select * from public_keys where public_key =@publicKey", connection);
                    command.Parameters.AddWithValue("@publicKey", ClientPublicKey);
                    MySqlDataReader dataReader = command.ExecuteReader();
                    if (dataReader.Read())
                    {
                        dataReader.Close();

                        int clientID;
                        bool flag = false;
                        // The loop keeps drawing random IDs until one is found that no row holds.
                        // Each try costs one SELECT.
                        do
                        {
                            // client_id is stored as text, so the number is converted to a string
                            // before comparing and before storing.
                            Hash.GenerateRandomNumber(2000, 50000, out clientID);
                            command = new MySqlCommand("select * from public_keys where client_id=@clientId", connection);
                            command.Parameters.AddWithValue("@clientId", clientID.ToString());
                            dataReader = command.ExecuteReader();
                            if (dataReader.Read())
                            {
                                flag = true;
                            }
                            else
                            {
                                flag = false;
                            }
                            dataReader.Close();
                        } while (flag);

                        string sessionKey;

                        // rijndael.GenerateSessionKey produces the value saved in session_key.
                        // GetSessionKey later returns it for this IP.
                        rijndael.GenerateSessionKey(out sessionKey);

                        // This overwrites any earlier binding for the key, including a system_name
                        // set by IsValidPublicKey.
                        command = new MySqlCommand("update public_keys set client_id=@clientId, session_key=@sessionKey, system_name=@systemName ,ip_address=@ipAddress where public_key=@publicKey", connection);
                        command.Parameters.AddWithValue("@clientId", clientID.ToString());
                        command.Parameters.AddWithValue("@sessionKey", sessionKey);
                        command.Parameters.AddWithValue("@systemName", SystemName);
                        command.Parameters.AddWithValue("@ipAddress", IpAddress);
                        command.Parameters.AddWithValue("@publicKey", ClientPublicKey);
                        // Exactly one row must change. If the same key is stored in two rows, the
                        // count is 2 and the method reports failure, even though both rows were
                        // updated.
                        if (command.ExecuteNonQuery() == 1)
                        {
                            IsValidPublicKey = true;
                            ClientID = clientID.ToString();
                            SessionKey = sessionKey;
                        }
                        else
                        {
                            IsValidPublicKey = false;
                            ClientID = "";
                            SessionKey = "";
                        }
                    }
                    else
                    {
                        Console.WriteLine("Invalid Public Key. Select Some other Key");
                        IsValidPublicKey = false;
                        ClientID = "";
                        SessionKey = "";
                    }
                    CloseConnection();
                }
                else
                {
                    Console.WriteLine("OpenConnection failed");
                    IsValidPublicKey = false;
                    ClientID = "";
                    SessionKey = "";
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception Occured in GenerateClientID_SessionKey:" + exception.Message);
                // Unlike most catch blocks here, this one closes the shared connection before
                // reporting failure.
                CloseConnection();
                IsValidPublicKey = false;
                ClientID = "";
                SessionKey = "";
            }
        }

        /// <summary>
        /// Counts public_keys rows whose system_name is not empty, meaning keys still held by a
        /// system. IsSuccess is true when at least one such row exists. A failed open or an
        /// exception leaves the preset false and 0.
        /// </summary>
        public static void UninstallationPermission(out bool IsSuccess, out int count)
        {
            Initialize("USBPDHDevices");
            IsSuccess = false;
            count = 0;
            try
            {
                if (OpenConnection() == true)
                {
                    MySqlDataReader dataReader = new MySqlCommand("select * from public_keys ", connection).ExecuteReader();
                    while (dataReader.Read())
                    {
                        Console.WriteLine(dataReader["system_name"].ToString());
                        // ToString on a NULL column gives an empty string, so NULL and '' both
                        // count as free. For example, names "", "PC1" and "PC2" give a count of 2
                        // and true.
                        if (String.Compare("", dataReader["system_name"].ToString()) != 0)
                        {
                            count++;
                            IsSuccess = true;
                        }
                    }
                    dataReader.Close();
                    CloseConnection();
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }
        }
    }
}

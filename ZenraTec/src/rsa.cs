using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZenraTec
{
    public class rsa
    {
        /// <summary>
        /// Each method replaces this shared instance with a new one bound to the source
        /// "USBPratirodh" before logging.
        /// </summary>
        public static System.Diagnostics.EventLog USBLog;

        /// <summary>
        /// Generates key in xml string format, keys are stored in KeyFileName. Same key pair can't be generated again.
        /// </summary>
        public static void GenerateKeys(string KeyFileName, out string privKey, out string pubKey)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            try
            {
                // The container name comes from this id. A repeated id reopens the existing
                // machine container and returns the pair already stored there.
                Hash.GenerateRandomNumber(1000, 500000, out int id);
                CspParameters p = new CspParameters(1)
                {
                    KeyContainerName = id.ToString(),
                    Flags = CspProviderFlags.UseMachineKeyStore,
                    ProviderName = "Microsoft Strong Cryptographic Provider"
                };
                RSACryptoServiceProvider RSACryptoUSB = new RSACryptoServiceProvider(p);
                String privatekey = RSACryptoUSB.ToXmlString(true);
                String publickey = RSACryptoUSB.ToXmlString(false);
                privKey = privatekey;
                pubKey = publickey;
                StreamWriter outFile = new StreamWriter(KeyFileName);
                outFile.WriteLine(privatekey);
                outFile.WriteLine(publickey);
                outFile.Close();
            }
            catch (Exception ex)
            {
                // Failure is reported only through these values and nothing is thrown, so callers
                // such as InitialKeySetup carry on with them.
                privKey = "ERROR_STRING";
                pubKey = "ERROR_STRING";
                USBLog.WriteEntry("rsa : Exception in GenerateKeys : " + ex.Message);
            }
        }

        /// <summary>
        /// Generates key pair. If key container already exists it will fetch previously created key
        /// </summary>
        public static void GenerateKey(string DeviceID, out string pubkey, out string privtkey)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            try
            {
                int UniqueSecretNumber = 25000;
                // The container name is "25000" followed by DeviceID, e.g. "25000ABC" for "ABC". A
                // named container persists in the machine key store. Every call with the same
                // DeviceID on this machine therefore returns the same pair, which is what lets
                // EncryptKeyIncludingDeviceID and DecryptKeyIncludingDeviceID pair up. Changing
                // the prefix leaves existing containers unreachable.
                String ID = (UniqueSecretNumber).ToString() + DeviceID;
                CspParameters p = new CspParameters(1)
                {
                    KeyContainerName = ID,
                    Flags = CspProviderFlags.UseMachineKeyStore,
                    ProviderName = "Microsoft Strong Cryptographic Provider"
                };
                RSACryptoServiceProvider RSACryptoUSB = new RSACryptoServiceProvider(p);
                String privatekey = RSACryptoUSB.ToXmlString(true);
                String publickey = RSACryptoUSB.ToXmlString(false);
                privtkey = privatekey;
                pubkey = publickey;
            }
            catch (Exception ex)
            {
                pubkey = "error";
                privtkey = "error";
                USBLog.WriteEntry("rsa : Exception in GenerateKey : " + ex.Message);
            }
        }

        /// <summary>
        /// Reads first pair of keys stored in KeyFileName.
        /// </summary>
        public static void ReadRSAKeys(string KeyFileName, out string privKey, out string pubKey)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            try
            {
                StreamReader inFile = new StreamReader(KeyFileName);
                privKey = inFile.ReadLine();
                pubKey = inFile.ReadLine();
                inFile.Close();
            }
            catch (Exception ex)
            {
                privKey = "ERROR_STRING";
                pubKey = "ERROR_STRING";
                USBLog.WriteEntry("rsa : Exception in ReadRSAKeys : " + ex.Message);
            }
        }

        /// <summary>
        /// Stores 2n number of keys in two different files. n is the number of clients that will be created
        /// </summary>
        public static void InitialKeySetup(String KeyFilePathClient, int No_of_pairs, String KeyFilePathServer)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            try
            {
                //Generate key pair for server
                GenerateKeys(KeyFilePathServer + "\\Server_Key_Pair.USBPDH", out string pri, out string pub);

                string c_privkey, c_pubkey;
                // A No_of_pairs of 0 gives an empty client key list and no license files. A
                // negative value throws here after the server pair is written, and it is only
                // logged.
                string[] public_key_of_client = new string[No_of_pairs];
                // generate a key pair for each client and keep its public key
                for (int k = 0; k < No_of_pairs; k++)
                {
                    // License_k starts with the client private and public keys. Line k of
                    // Client_Public_Keys.USBPDH holds the public key of License_k, so the two
                    // loops must keep the same index order.
                    GenerateKeys(KeyFilePathClient + "\\License_" + k + ".USBPDH", out c_privkey, out c_pubkey);
                    public_key_of_client[k] = c_pubkey;
                }
                // insert all public key of each client to the same file
                StreamWriter outFile = new StreamWriter(KeyFilePathServer + "\\Client_Public_Keys.USBPDH");
                for (int k = 0; k < No_of_pairs; k++)
                {
                    outFile.WriteLine(public_key_of_client[k]);
                }
                outFile.Close();
                //insert public key of the server to each clients private key file
                for (int i = 0; i < No_of_pairs; i++)
                {
                    StreamWriter outFile2 = new StreamWriter(KeyFilePathClient + "\\License_" + i + ".USBPDH", true);
                    outFile2.WriteLine(pub);
                    outFile2.Close();
                }

            }
            catch (Exception ex)
            {
                USBLog.WriteEntry("rsa : Exception in InitialKeySetup : " + ex.Message);
            }
        }

        public static void ReadTripleRSAKeys(String KeyFileName, out string ClientPrivKey, out string ClientPubKey, out string ServerPubKey)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            try
            {
                // Three lines are expected: client private, client public and server public key,
                // each encrypted for the key given to DecryptString. A missing or undecryptable
                // line yields null without throwing. Only file errors reach the catch, which
                // rethrows.
                StreamReader inFile = new StreamReader(KeyFileName);
                ClientPrivKey = inFile.ReadLine();
                ClientPubKey = inFile.ReadLine();
                ServerPubKey = inFile.ReadLine();
                inFile.Close();

                //Final decryption of the three keys
                ClientPrivKey = DecryptString(ClientPrivKey, 1024, "RSA_PRIVATE_KEY_XML_PLACEHOLDER");
                ClientPubKey = DecryptString(ClientPubKey, 1024, "RSA_PRIVATE_KEY_XML_PLACEHOLDER");
                ServerPubKey = DecryptString(ServerPubKey, 1024, "RSA_PRIVATE_KEY_XML_PLACEHOLDER");
            }
            catch (Exception ex)
            {
                USBLog.WriteEntry("rsa : Exception in ReadTripleRSAKeys : " + ex.Message);
                throw new Exception("Exception occured in ReadTripleRSAKeys" + ex.Message);
            }
        }

        public static string DecryptString(string inputString, int dwKeySize, string xmlString)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            try
            {
                RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider(dwKeySize);
                rsaCryptoServiceProvider.FromXmlString(xmlString);
                // For a 1024-bit key one RSA block is 128 bytes. 128 % 3 = 2, so the size is (128
                // / 3) * 4 + 4 = 172, the padded Base64 length of one block. The input is cut into
                // 172-character pieces, and trailing characters short of a full piece are ignored.
                // Empty input gives an empty string. dwKeySize must equal the size of the key in
                // xmlString, since FromXmlString replaces the key the constructor made.
                int base64BlockSize = ((dwKeySize / 8) % 3 != 0) ? (((dwKeySize / 8) / 3) * 4) + 4 : ((dwKeySize / 8) / 3) * 4;
                int iterations = inputString.Length / base64BlockSize;
                ArrayList arrayList = new ArrayList();
                for (int i = 0; i < iterations; i++)
                {
                    byte[] encryptedBytes = Convert.FromBase64String(inputString.Substring(base64BlockSize * i, base64BlockSize));
                    Array.Reverse(encryptedBytes);
                    arrayList.AddRange(rsaCryptoServiceProvider.Decrypt(encryptedBytes, true));
                }
                // Bytes are decoded only after every block is joined. 86 = 21 * 4 + 2, so chunk
                // edges split UTF-32 characters.
                return Encoding.UTF32.GetString(arrayList.ToArray(Type.GetType("System.Byte")) as byte[]);
            }
            catch (Exception ex)
            {
                USBLog.WriteEntry("rsa : Exception in DecryptString : " + ex.Message);
                return null;
            }
        }
        public static string DecryptKeyIncludingDeviceID(string DeviceID, string InputString, int dwKeySize)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            try
            {
                // This reopens the container EncryptKeyIncludingDeviceID used for the same
                // DeviceID, so the text decrypts only on a machine holding that container.
                // dwKeySize must match that key for the 172-character split to line up.
                GenerateKey(DeviceID, out string pub, out string priv);
                RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider(dwKeySize);
                rsaCryptoServiceProvider.FromXmlString(priv);
                int base64BlockSize = ((dwKeySize / 8) % 3 != 0) ? (((dwKeySize / 8) / 3) * 4) + 4 : ((dwKeySize / 8) / 3) * 4;
                Console.WriteLine("base64blocksize : " + base64BlockSize);
                int iterations = InputString.Length / base64BlockSize;
                ArrayList arrayList = new ArrayList();
                for (int i = 0; i < iterations; i++)
                {
                    byte[] encryptedBytes = Convert.FromBase64String(InputString.Substring(base64BlockSize * i, base64BlockSize));
                    Array.Reverse(encryptedBytes);
                    arrayList.AddRange(rsaCryptoServiceProvider.Decrypt(encryptedBytes, true));
                }
                return Encoding.UTF32.GetString(arrayList.ToArray(Type.GetType("System.Byte")) as byte[]);
            }
            catch (Exception ex)
            {
                USBLog.WriteEntry("rsa : Exception in DecryptKeyIncludingDeviceID : " + ex.Message);
                return null;
            }
        }

        public static void ReadClientPubKeys(String FileName, out String[] pub_key)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            try
            {
                //Count total number of lines
                StreamReader inFile = new StreamReader(FileName);
                // The first pass only counts lines so the array is sized exactly, and an empty
                // file gives a zero-length array. If lines are added between the passes, the index
                // overruns and the catch runs.
                int count = 0;
                while (inFile.ReadLine() != null)
                {
                    count++;
                }
                inFile.Close();
                //read all the keys to a string array
                StreamReader inFile2 = new StreamReader(FileName);
                pub_key = new string[count];
                count = 0;
                String line;
                while ((line = inFile2.ReadLine()) != null)
                {
                    pub_key[count] = line;
                    count++;
                }
                inFile2.Close();
            }
            catch (Exception ex)
            {
                USBLog.WriteEntry("rsa : Exception in ReadClientPubKeys: " + ex.Message);
                // On any failure the result is ten null entries rather than an empty array.
                pub_key = new string[10];
            }
        }
        public static void Encrypt(String PublicKey, String plainText, out string cipherText)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            try
            {
                //generate a public/private key pair (1024 bit rsa keys)
                int dwKeySize = 1024;
                RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider(dwKeySize);
                // FromXmlString replaces the key made by the constructor. The block arithmetic
                // below uses dwKeySize = 1024, so it holds only for a 1024-bit public key.
                rsaCryptoServiceProvider.FromXmlString(PublicKey);
                int base64BlockSize = dwKeySize / 8;
                byte[] data = Encoding.UTF32.GetBytes(plainText);
                // 42 is the OAEP overhead with SHA-1 (2 * 20 + 2), so each chunk holds at most 86
                // bytes. UTF-32 uses 4 bytes per character, so a 30-character text is 120 bytes.
                // Then 120 / 86 = 1, the loop runs twice on 86 and 34 bytes, and the result is 2 *
                // 172 = 344 Base64 characters.
                int MaxBlockSize = base64BlockSize - 42; //for OAEP padding 1024/8 = 128 bytes -> max block size is 128 - 42 = 86 bytes
                int dataLength = data.Length;
                int iterations = dataLength / MaxBlockSize;
                StringBuilder sb = new StringBuilder();
                // The bound is inclusive so a short final chunk is covered. When the byte count is
                // an exact multiple of 86, the last pass is handed a zero-length chunk.
                for (int i = 0; i <= iterations; i++)
                {
                    //copy a "MaxBlockSize" number of bytes from offset "MaxBlockSize*i" to tempdata variable
                    byte[] tempdata = new byte[dataLength - MaxBlockSize * i > MaxBlockSize ? MaxBlockSize : dataLength - MaxBlockSize * i];
                    Buffer.BlockCopy(data, MaxBlockSize * i, tempdata, 0, tempdata.Length);
                    // encrypt each chunk
                    byte[] encryptedBytes = rsaCryptoServiceProvider.Encrypt(tempdata, true);
                    // The reversed byte order is part of the stored format. Every decrypt routine
                    // here reverses each block back before Decrypt, and both pass true for OAEP,
                    // so both sides must change together.
                    Array.Reverse(encryptedBytes);
                    sb.Append(Convert.ToBase64String(encryptedBytes)); //append base64 of each 128 bytes into a string. Each block of 128 bytes will give a base64 string of 172
                }
                cipherText = sb.ToString();
            }
            catch (Exception ex)
            {
                cipherText = "ERROR_STRING";
                USBLog.WriteEntry("rsa : Exception in Encrypt : " + ex.Message);
            }
        }

        /// <summary>
        /// generate a session key, get the public key from deviceID, encrypt the session key and return it to the caller
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <param name="dwKeySize"></param>
        /// <returns>encrypted message</returns>
        public static string EncryptKeyIncludingDeviceID(string DeviceID, int dwKeySize)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            try
            {
                //Generate session key
                rijndael.GenerateSessionKey(out string sessionKey);

                //Read the public key
                GenerateKey(DeviceID, out string cpubkey, out string cprivtkey);

                RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider(dwKeySize);
                rsaCryptoServiceProvider.FromXmlString(cpubkey);

                //block size according to key size
                int base64BlockSize = dwKeySize / 8; //for 1024 key base64blocksize is 1024/8 = 128

                byte[] data = Encoding.UTF32.GetBytes(sessionKey);
                int MaxBlockSize = base64BlockSize - 42; //for OAEP padding 1024/8 = 128 bytes -> max block size is 128 - 42 = 86 bytes
                int dataLength = data.Length;
                //iterations
                int iterations = dataLength / MaxBlockSize;
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i <= iterations; i++)
                {
                    //copy a "MaxBlockSize" number of bytes from offset "MaxBlockSize*i" to tempdata variable
                    byte[] tempdata = new byte[dataLength - MaxBlockSize * i > MaxBlockSize ? MaxBlockSize : dataLength - MaxBlockSize * i];
                    Buffer.BlockCopy(data, MaxBlockSize * i, tempdata, 0, tempdata.Length);

                    // encrypt each chunk
                    byte[] encryptedBytes = rsaCryptoServiceProvider.Encrypt(tempdata, true);
                    Array.Reverse(encryptedBytes);
                    sb.Append(Convert.ToBase64String(encryptedBytes)); //append base64 of each 128 bytes into a string. Each block of 128 bytes will give a base64 string of 172
                }
                return sb.ToString();

            }
            catch (Exception ex)
            {
                USBLog.WriteEntry("rsa : Exception in EncryptKeyIncludingDeviceID : " + ex.Message);
                return null;
            }

        }

        public static void Encrypt_from_file(String fileName, String plainText, out string cipherText)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            try
            {
                StreamReader inFile = new StreamReader(fileName);
                inFile.ReadLine();
                string PublicKey = inFile.ReadLine();
                inFile.Close();
                //generate a public/private key pair (1024 bit rsa keys)
                int dwKeySize = 1024;
                RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider(dwKeySize);
                rsaCryptoServiceProvider.FromXmlString(PublicKey);
                int base64BlockSize = dwKeySize / 8;
                byte[] data = Encoding.UTF32.GetBytes(plainText);
                int MaxBlockSize = base64BlockSize - 42; //for OAEP padding 1024/8 = 128 bytes -> max block size is 128 - 42 = 86 bytes
                int dataLength = data.Length;
                int iterations = dataLength / MaxBlockSize;
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i <= iterations; i++)
                {
                    //copy a "MaxBlockSize" number of bytes from offset "MaxBlockSize*i" to tempdata variable
                    byte[] tempdata = new byte[dataLength - MaxBlockSize * i > MaxBlockSize ? MaxBlockSize : dataLength - MaxBlockSize * i];
                    Buffer.BlockCopy(data, MaxBlockSize * i, tempdata, 0, tempdata.Length);
                    // encrypt each chunk
                    byte[] encryptedBytes = rsaCryptoServiceProvider.Encrypt(tempdata, true);
                    Array.Reverse(encryptedBytes);
                    sb.Append(Convert.ToBase64String(encryptedBytes)); //append base64 of each 128 bytes into a string. Each block of 128 bytes will give a base64 string of 172
                }
                cipherText = sb.ToString();
            }
            catch (Exception ex)
            {
                cipherText = "ERROR_STRING";
                USBLog.WriteEntry("rsa : Exception in Encrypt_from_file : " + ex.Message);
            }
        }

        /// <summary>
        /// reads the public private key pair of server from the database "USBPDHDevices", table "server_key_pair"
        /// </summary>
        /// <param name="ServerPublicKey"></param>
        /// <param name="ServerPrivateKey"></param>
        /// <param name="IsSuccess"></param>
        public static void ReadServerKeyPair(out string ServerPublicKey, out string ServerPrivateKey, out bool IsSuccess)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            DBConnect.Initialize("USBPDHDevices");
            // Keys are cleared before the try, so the catch path returns them empty with IsSuccess
            // false.
            ServerPrivateKey = "";
            ServerPublicKey = "";
            try
            {
                if (DBConnect.OpenConnection() == true)
                {
                    string strQuery = "select * from server_key_pair";
                    MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(strQuery, DBConnect.connection);
                    MySql.Data.MySqlClient.MySqlDataReader rdr = cmd.ExecuteReader();
                    // Only the first row of server_key_pair is read.
                    if (rdr.Read() == true)
                    {
                        ServerPublicKey = rdr["public_key"].ToString();
                        ServerPrivateKey = rdr["private_key"].ToString();
                        rdr.Close();
                        IsSuccess = true;
                    }
                    else
                    {
                        Console.WriteLine("Invalid Public Key. Select Some other Key");
                        IsSuccess = false;
                        ServerPrivateKey = "";
                        ServerPublicKey = "";
                    }
                    DBConnect.CloseConnection();
                }
                else
                {
                    Console.WriteLine("Connection failed");
                    IsSuccess = false;
                    ServerPrivateKey = "";
                    ServerPublicKey = "";
                }
            }
            catch (Exception ex)
            {
                USBLog.WriteEntry("rsa : Exception in ReadServerKeyPair : " + ex.Message);
                DBConnect.CloseConnection();
                IsSuccess = false;
            }
        }
        public static void Decrypt(string PrivateKey, string cipherText, out string plainText)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";
            try
            {
                //generate a public/private key pair (1024 bit rsa keys)
                int dwKeySize = 1024;
                RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider(dwKeySize);
                rsaCryptoServiceProvider.FromXmlString(PrivateKey);
                int base64BlockSize = ((dwKeySize / 8) % 3 != 0) ? (((dwKeySize / 8) / 3) * 4) + 4 : ((dwKeySize / 8) / 3) * 4;
                //index of last base64 string
                int iterations = cipherText.Length / base64BlockSize;
                ArrayList arrayList = new ArrayList();
                for (int i = 0; i < iterations; i++)
                {
                    byte[] encryptedBytes = Convert.FromBase64String(cipherText.Substring(base64BlockSize * i, base64BlockSize));
                    Array.Reverse(encryptedBytes);
                    arrayList.AddRange(rsaCryptoServiceProvider.Decrypt(encryptedBytes, true));
                }
                // reverse of UTF32.GetBytes - converting the byte array to utf32 string encoded.
                plainText = Encoding.UTF32.GetString(arrayList.ToArray(Type.GetType("System.Byte")) as byte[]);
            }
            catch (Exception ex)
            {
                plainText = "ERROR_STRING";
                USBLog.WriteEntry("rsa : Exception in Decrypt : " + ex.Message);
            }
        }

        public static void Decrypt_from_file(string fileName, string cipherText, out string plainText)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            try
            {
                StreamReader inFile = new StreamReader(fileName);
                string PrivateKey = inFile.ReadLine();
                inFile.ReadLine();
                inFile.Close();
                //generate a public/private key pair (1024 bit rsa keys)
                int dwKeySize = 1024;
                RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider(dwKeySize);
                rsaCryptoServiceProvider.FromXmlString(PrivateKey);
                int base64BlockSize = ((dwKeySize / 8) % 3 != 0) ? (((dwKeySize / 8) / 3) * 4) + 4 : ((dwKeySize / 8) / 3) * 4;
                //index of last base64 string
                int iterations = cipherText.Length / base64BlockSize;
                ArrayList arrayList = new ArrayList();
                for (int i = 0; i < iterations; i++)
                {
                    byte[] encryptedBytes = Convert.FromBase64String(cipherText.Substring(base64BlockSize * i, base64BlockSize));
                    Array.Reverse(encryptedBytes);
                    arrayList.AddRange(rsaCryptoServiceProvider.Decrypt(encryptedBytes, true));
                }
                // reverse of UTF32.GetBytes - converting the byte array to utf32 string encoded.
                plainText = Encoding.UTF32.GetString(arrayList.ToArray(Type.GetType("System.Byte")) as byte[]);
            }
            catch (Exception ex)
            {
                plainText = "ERROR_STRING";
                USBLog.WriteEntry("rsa : Exception in Decrypt_from_file : " + ex.Message);
            }
        }


        public static void ServerKeyPairHash(String KeyFilePathServer, out string hash)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            try
            {
                // Calculate hash of the server key pair
                Console.WriteLine(KeyFilePathServer);
                StreamReader inFile = new StreamReader(KeyFilePathServer);
                Hash.GenerateMD5Hash(inFile.ReadLine() + inFile.ReadLine(), out hash);
                inFile.Close();
            }
            catch (Exception ex)
            {
                USBLog.WriteEntry("rsa : Exception in ServerKeyPairHash : " + ex.Message);
                throw new Exception("Exception occured in ServerKeyPairHash" + ex.Message);
            }
        }

        /// <summary>
        /// opens the folder, if there is an inner folder then search once more within that folder recursively, once a folder or files are present ProcessFile is called
        /// </summary>
        /// <param name="targetDirectory">disk location for the folder that needes to be processed</param>
        /// <param name="DecryptedKey">decrypted session key of the device user</param>
        /// <param name="driveltr"></param>
        /// <param name="destinationPath"></param>
        /// <param name="EncryptionOrDecryption"></param>
        /// <param name="deleteOriginalFile"></param>
        /// <returns></returns>
        public static bool ProcessDirectory(string targetDirectory, string DecryptedKey, string driveltr, string destinationPath, bool EncryptionOrDecryption, bool deleteOriginalFile)
        {
            //process files if there is
            string[] fileEntries = Directory.GetFiles(targetDirectory);
            foreach (string fileName in fileEntries)
            {
                // The walk is depth-first, files of a folder before its subfolders. The file list
                // is taken before processing, so outputs written into this folder are not visited
                // again. The first false stops the walk: earlier files stay processed and later
                // ones are untouched. Errors from GetFiles or GetDirectories propagate.
                if (!ProcessFile(fileName, DecryptedKey, driveltr, destinationPath, EncryptionOrDecryption, deleteOriginalFile))
                    return false;

            }
            //recurse inside to find if there is any folders
            string[] subdirectoryEntries = Directory.GetDirectories(targetDirectory);
            foreach (string subdirectory in subdirectoryEntries)
            {
                if (!ProcessDirectory(subdirectory, DecryptedKey, driveltr, destinationPath, EncryptionOrDecryption, deleteOriginalFile))
                    return false;
            }
            return true;
        }

        /// <summary>
        ///to process a folder and sub folder recursively and call folder
        /// </summary>
        /// <param name="source">location of source folder whose contents have to be encrypted/decrypted</param>
        /// <param name="destination">the destination location for the folder to be copied</param>
        public static void DoCopyFolder(String source, string destination)
        {
            // Create all of the directories in the folder level 
            foreach (string dirPath in Directory.GetDirectories(source))
            {
                //create corresponding destination folder if it does not exist
                if (!Directory.Exists(destination.Substring(0, destination.IndexOf('\\')) + dirPath.Substring(dirPath.IndexOf('\\'))))
                    Directory.CreateDirectory(destination.Substring(0, destination.IndexOf('\\')) + dirPath.Substring(dirPath.IndexOf('\\')));

                // The target keeps only destination's text before its first backslash and appends
                // dirPath from its first backslash on. Destination "E:\Backup" with dirPath
                // "C:\Data\Sub" gives "E:\Data\Sub". Both paths need a backslash, or Substring(0,
                // -1) throws, and nothing here catches it. Files of the current level go into
                // destination as passed.
                DoCopyFolder(dirPath, destination.Substring(0, destination.IndexOf('\\')) + dirPath.Substring(dirPath.IndexOf('\\')));
            }

            // copy the files in the folder to corresponding folder if it does exist
            foreach (string newPath in Directory.GetFiles(source))
            {
                //copying the file to corresponding  folder in remote drive
                DoCopyFile(newPath, destination);
            }
        }

        /// <summary>
        /// copy the files in the folder to corresponding folder if it does exist
        /// </summary>
        public static void DoCopyFile(string source, string destination)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            try
            {
                // File.Copy does not overwrite. An existing file of that name raises an exception
                // that is logged, and the folder copy continues past it.
                File.Copy(source, destination + "\\" + Path.GetFileName(source));
            }
            catch (Exception ex)
            {
                USBLog.WriteEntry("rsa : Exception  in DoCopyFile : " + ex.Message);
            }
        }
        public static void CopyFolder(string sourceFolder, string destFolder)
        {
            // Every level gets the suffix: CopyFolder("C:\A", "D:\A") creates D:\A.USBPDH, and a
            // subfolder B becomes D:\A.USBPDH\B.USBPDH. File.Copy does not overwrite, and its
            // exceptions propagate to the caller.
            destFolder += ".USBPDH";
            if (!Directory.Exists(destFolder))
                Directory.CreateDirectory(destFolder);
            //copy the files in the directory to destination folder
            
            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                File.Copy(file, dest);
            }
            //check if there is any directory and call the same function inside
            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destFolder, name);
                CopyFolder(folder, dest);
            }
        }

        public static void DeCopyFolder(string sourceFolder, string destFolder)
        {
            // DeCopyFolder expects the layout CopyFolder makes: "D:\A.USBPDH" becomes "D:\A". A
            // name without the suffix makes LastIndexOf return -1, and Substring throws
            // ArgumentOutOfRangeException.
            destFolder = destFolder.Substring(0, destFolder.LastIndexOf(".USBPDH"));
            if (!Directory.Exists(destFolder))
                Directory.CreateDirectory(destFolder);
            //copy the files in the directory to destination folder

            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                File.Copy(file, dest);
            }
            //check if there is any directory and call the same function inside
            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destFolder, name);
                DeCopyFolder(folder, dest);
            }
        }
        public static bool ProcessFile(string path, string DecryptedKey, string driveltr, string destinationPath, bool EncryptionOrDecryption, bool DeleteOriginalFile)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            try
            {
                bool result = false;
                // True writes path + ".USBPDH" beside the file. False writes the file minus its
                // last ".USBPDH". The original is deleted only when encryption succeeded and
                // DeleteOriginalFile is set. Exceptions are logged and reported as false.
                if (EncryptionOrDecryption == true)
                {
                    Rename(path, path, true);
                    // ***   Encryption     ***
                    EncryptFile(path, "", DecryptedKey, driveltr, DeleteOriginalFile, out result);
                    //deleting original file
                    if (result && DeleteOriginalFile && File.Exists(path))
                        File.Delete(path);
                }
                else
                {
                    // ***   Decryption     ***
                    DecryptFile(path, "", DecryptedKey, destinationPath, out result);
                }
                return result;
            }
            catch (Exception ex)
            {
                USBLog.WriteEntry("rsa :  Exception in ProcessFile : " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// bIsExt==true >> renaming for decryption of files,  bIsExt==false >> renaming for encryption of files
        /// </summary>
        private static string Rename(string cName, string oName, bool bIsExt)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            try
            {
                string tmp = cName;
                string eStr = ".USBPDH";//<< lastpart
                int extIndex = cName.LastIndexOf(".USBPDH");
                if (bIsExt)// during decryption
                {
                    // The test is > 0, so a name lacking the suffix or starting with it comes back
                    // unchanged. The cut is at the last occurrence: "a.USBPDH.USBPDH" becomes
                    // "a.USBPDH".
                    if (extIndex > 0)
                        tmp = cName.Substring(0, extIndex);
                }
                else// during encryption
                {
                    // cName is ignored on this path; the result is oName + ".USBPDH".
                    tmp = oName;
                    tmp += eStr;
                }
                return tmp;
            }
            catch (Exception ex)
            {
                USBLog.WriteEntry("rsa : Exception in Rename : " + ex.Message);
                return null;
            }
        }
        public static void EncryptFile(string fileIn, string fileOut, string Password, string driveletter, bool deleteOriginalfile, out bool bIsSuccess)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";
            try
            {
                bIsSuccess = false;
                if (!File.Exists(fileIn)) //<< if file does not exist 
                {
                    bIsSuccess = false;
                    return;
                }
                // The output name comes from fileIn whatever fileOut was passed: "C:\f.txt"
                // becomes "C:\f.txt.USBPDH". FileMode.Create truncates any existing file there.
                fileOut = Rename(fileOut, fileIn, false);
                string saltValueString = "SALT_PLACEHOLDER";//salt value string which will be used with PasswordDeriveBytes
                string hashValueString = "HASH_SALT_PLACEHOLDER";

                string hashName = "SHA1";
                int passwordIterations = 2;

                byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValueString);
                byte[] hashValueBytes = Encoding.ASCII.GetBytes(hashValueString);

                System.IO.FileStream fin = new System.IO.FileStream(fileIn, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                System.IO.FileStream fout = new System.IO.FileStream(fileOut, System.IO.FileMode.Create, System.IO.FileAccess.Write);

                // hashValueBytes is the salt given to PasswordDeriveBytes, and saltValueBytes is
                // used as the IV below. Password, both strings, SHA1 and the iteration count must
                // match DecryptFile exactly, or a different key is derived.
                PasswordDeriveBytes passwordDerivedBytes = new PasswordDeriveBytes(Password, hashValueBytes, hashName, passwordIterations);

                Rijndael rijndael = Rijndael.Create();

                // PasswordDeriveBytes returns successive output, so the key is its first 32 bytes,
                // and swapping these two calls changes the key.
                rijndael.Key = passwordDerivedBytes.GetBytes(32);
                rijndael.IV = passwordDerivedBytes.GetBytes(16);

                // The encryptor takes saltValueBytes as its IV. It must be one 16-byte block, and
                // DecryptFile must pass the same bytes.
                CryptoStream encStream = new CryptoStream(fout, rijndael.CreateEncryptor(rijndael.Key, saltValueBytes), CryptoStreamMode.Write);

                int bufferSize = 4096;
                byte[] bytearrayinput = new byte[bufferSize];//bytearrayinput contains converted content of the file fin
                int bytesRead;

                // The last pass reads 0 bytes and writes nothing, which ends the loop.
                do
                {
                    bytesRead = fin.Read(bytearrayinput, 0, bufferSize);
                    encStream.Write(bytearrayinput, 0, bytesRead);
                }
                while (bytesRead != 0);

                // Closing writes the final padded block and closes fout. With the default PKCS7
                // padding a 100-byte file becomes 112 bytes and a 4096-byte file becomes 4112.
                encStream.Close();
                fin.Close();

                bIsSuccess = true;
            }
            catch (Exception ex)
            {
                bIsSuccess = false;
                USBLog.WriteEntry("rsa : Exception in EncryptFile : " + ex.Message);
            }
        }
        public static void DecryptFile(string fileIn, string fileOut, string Password, string DestinationPath, out bool bIsSuccess)
        {
            USBLog = new System.Diagnostics.EventLog();
            USBLog.Source = "USBPratirodh";

            //############### Check, if file is not an encrypted file, return false
            if (0 > fileIn.LastIndexOf(".USBPDH"))
            {
                // Any name containing ".USBPDH" anywhere counts as encrypted.
                bIsSuccess = false;
                return;
            }

            //############### Check, if file doesn't exist, return false
            if (!File.Exists(fileIn))
            {
                bIsSuccess = false;
                return;
            }

            // With bIsExt true the name is derived from fileIn alone: "x.txt.USBPDH" becomes
            // "x.txt". FileMode.Create truncates an existing file of that name.
            fileOut = Rename(fileIn, fileOut, true);

            //############### Define header data (hash, salt, hashname, iterations, ...)
            string saltValueString = "SALT_PLACEHOLDER";          // salt value string which will be used with PasswordDeriveBytes
            string hashValueString = "HASH_SALT_PLACEHOLDER";      // as defined for encryption
            string hashName = "SHA1";			      // as defined for encryption
            int passwordIterations = 2;			      // as defined for encryption
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValueString);
            byte[] hashValueBytes = Encoding.ASCII.GetBytes(hashValueString);

            // Opening the streams and building the decryptor happen outside the try, so their
            // exceptions reach the caller instead of the catch below.
            System.IO.FileStream fin = new System.IO.FileStream(fileIn, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            System.IO.FileStream fout = new System.IO.FileStream(fileOut, System.IO.FileMode.Create, System.IO.FileAccess.Write);

            PasswordDeriveBytes passwordDerivedBytes = new PasswordDeriveBytes(Password, hashValueBytes, hashName, passwordIterations);

            Rijndael rijndael = Rijndael.Create();

            rijndael.Key = passwordDerivedBytes.GetBytes(32);
            rijndael.IV = passwordDerivedBytes.GetBytes(16);

            CryptoStream encStream = new CryptoStream(fout, rijndael.CreateDecryptor(rijndael.Key, saltValueBytes), CryptoStreamMode.Write);

            try
            {
                int bufferSize = 4096;
                byte[] bytearrayinput = new byte[bufferSize];
                int bytesRead;

                do
                {
                    bytesRead = fin.Read(bytearrayinput, 0, bufferSize);
                    encStream.Write(bytearrayinput, 0, bytesRead);
                }
                while (bytesRead != 0);

                // A wrong password or damaged input typically surfaces here as a padding
                // CryptographicException when the final block is flushed, and the catch then runs.
                encStream.Close();
                fin.Close();

                bIsSuccess = true;
                USBLog.WriteEntry("rsa : DecryptFile Function: ");
            }
            catch (Exception ex)
            {
                bIsSuccess = false;
                encStream.Close();
                fin.Close();
                // Removes the partly written output, so a failed decryption leaves only the
                // encrypted file.
                File.Delete(fileOut);
                USBLog.WriteEntry("rsa : Exception in DecryptFile : " + ex.Message);
            }
        }
    }
}

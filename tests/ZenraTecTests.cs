/*
 * Exercises the database layer's provisioning, password, licence-key, login and device-key
 * functions against a live database, and the hashing, Rijndael and RSA helpers against temporary
 * folders. The database tests share the Database collection with the uninstaller tests and read or
 * seed tables through DatabaseFixture.Sql, which takes @p0-style parameters and returns one value,
 * as the count asserts show. Several tests remove the rows they add so that later counts stay
 * right. The crypto tests use no database. TempDir gives each test a fresh folder under the temp
 * path, and the crypto tests reuse it.
 */
using System;
using System.IO;
using System.Linq;
using dbdll;
using Xunit;
using ZenraTec;

namespace Security.Tests
{
    /// <summary>
    /// Shares the collection with the uninstaller tests, so no two tests write the same tables at
    /// once.
    /// </summary>
    [Collection("Database")]
    public class ZenraTecDatabaseTests
    {
        /// <summary>
        /// Database name as the fixture uses it; information_schema lists it in lower case, as the
        /// provisioning test queries it.
        /// </summary>
        const string Devices = "USBPDHDevices";

        static string AddKey()
        {
            // The Guid makes each key unique, so keys left by earlier runs cannot match; the four
            // empty strings fill the rest of the row.
            string key = "<RSAKeyValue>" + Guid.NewGuid() + "</RSAKeyValue>";
            DatabaseFixture.Sql(Devices, "insert into public_keys values(@p0,'','','','')", key);
            return key;
        }

        [Fact]
        public void Provisioning_CreatesBothDatabases_AndRefusesAWrongRootPassword()
        {
            // A wrong root password only reports false.
            DBConnect.CreateMysqlUser("not the root password", out bool wrong);
            Assert.False(wrong);

            // Dropping first gives a known start: afterwards neither database appears in
            // information_schema.
            DBConnect.DeleteMysqlUser(out bool deleted);
            Assert.True(deleted);
            Assert.Equal(0L, DatabaseFixture.Sql("information_schema", "select count(*) from schemata where schema_name in ('usbpdhdevices','usbpdhadmin')"));

            DBConnect.CreateMysqlUser(DatabaseFixture.RootPassword, out bool created);
            Assert.True(created);
            // Provisioning creates eight tables in the device database.
            Assert.Equal(8L, DatabaseFixture.Sql("information_schema", "select count(*) from tables where table_schema='usbpdhdevices'"));
            // concat returns NULL if any column is NULL, so "" shows that the single admin row
            // holds empty strings in all five fields.
            Assert.Equal("", DatabaseFixture.Sql("USBPDHAdmin", "select concat(username,password,secret_answer_1,secret_answer_2,secret_answer_3) from adminlogin"));
            Assert.Equal(1L, DatabaseFixture.Sql("USBPDHAdmin", "select count(*) from adminlogin"));
        }

        [Fact]
        public void AdminPasswords_PlainForTheServer_Md5ForLinuxClientAndUninstall()
        {
            USBPratirodhServer.ResetAdminPassword("secret1", out bool reset);
            Assert.True(reset);
            Hash.GenerateMD5Hash("secret1", out string md5);

            // The general check matches only the MD5 text, so callers must hash first. The Linux
            // client and uninstall checks accept the plain password, and the uninstall check fails
            // for another user name.
            DBConnect.AdminPasswordValidation("Administrator", md5, out bool asStored);
            DBConnect.AdminPasswordValidation("Administrator", "secret1", out bool plain);
            DBConnect.AdminPasswordValidationofLinuxClient("Administrator", "secret1", out bool linux);
            DBConnect.AdminPasswordValidationofLinuxClient("Administrator", "secret2", out bool linuxWrong);
            DBConnect.UninstallationPasswordValidation("Administrator", "secret1", out bool uninstall);
            DBConnect.UninstallationPasswordValidation("Guest", "secret1", out bool otherName);
            Assert.Equal(new[] { true, false, true, false, true, false }, new[] { asStored, plain, linux, linuxWrong, uninstall, otherName });
        }

        [Fact]
        public void LicenceFiles_CannotBeLoadedWithoutTheHiddenKey()
        {
            string dir = TempDir();
            string server = Path.Combine(dir, "Server License.USBPDH");
            string clients = Path.Combine(dir, "Client Licenses.USBPDH");
            // Lines of 172 'A' characters that every loader below must refuse.
            File.WriteAllText(server, new string('A', 172) + "\n" + new string('A', 172) + "\n");
            File.WriteAllText(clients, new string('A', 172) + "\n");
            // Kept as the raw returned value so it can be compared directly with the count taken
            // afterwards.
            object keysBefore = DatabaseFixture.Sql(Devices, "select count(*) from public_keys");

            DBConnect.Initialize_Server_Public_And_Private_keys(server, out bool serverLoaded);
            DBConnect.Initialize_Client_Public_keys(clients, out bool clientsLoaded);
            // Passing the server licence to the client loader checks that a file with the wrong
            // name is refused.
            DBConnect.Initialize_Client_Public_keys(server, out bool wrongName);
            // On failure the private key comes back null.
            rsa.ReadTripleRSAKeys(clients, out string clientPriv, out string clientPub, out string serverPub);

            Assert.False(serverLoaded);
            Assert.False(clientsLoaded);
            Assert.False(wrongName);
            Assert.Null(clientPriv);
            // The failed loads store nothing in either key table.
            Assert.Equal(0L, DatabaseFixture.Sql(Devices, "select count(*) from server_key_pair"));
            Assert.Equal(keysBefore, DatabaseFixture.Sql(Devices, "select count(*) from public_keys"));
        }

        [Fact]
        public void LicenceKey_BindsASystem_IssuesASession_AndIsFreedAgain()
        {
            // Two fresh keys; only key is bound, and both are removed at the end.
            string key = AddKey(), other = AddKey();
            // The bound count before the test, since other rows may already be bound.
            DBConnect.UninstallationPermission(out bool anyBound, out int before);

            // A key binds to the first system that presents it; a second system and an unknown key
            // are both refused.
            DBConnect.IsValidPublicKey(key, "PC-LIC", out bool bound);
            DBConnect.IsValidPublicKey(key, "PC-OTHER", out bool boundTwice);
            DBConnect.IsValidPublicKey("<RSAKeyValue>unknown</RSAKeyValue>", "PC-LIC", out bool unknown);
            Assert.True(bound);
            Assert.False(boundTwice);
            Assert.False(unknown);

            // A valid key yields a client id between 2000 and 50000 and a session key of 32
            // uppercase hex digits, which is 16 bytes.
            DBConnect.GenerateClientID_SessionKey(key, "PC-LIC", "ip-of-pc-lic", out bool valid, out string clientId, out string sessionKey);
            Assert.True(valid);
            Assert.InRange(int.Parse(clientId), 2000, 50000);
            Assert.Matches("^[0-9A-F]{32}$", sessionKey);
            DBConnect.GenerateClientID_SessionKey("<RSAKeyValue>unknown</RSAKeyValue>", "PC-LIC", "ip-x", out bool invalid, out _, out _);
            Assert.False(invalid);

            // Every lookup by the IP returns what the session call recorded for it.
            DBConnect.GetClientPublicKey("ip-of-pc-lic", out string pub, out bool hasPub);
            DBConnect.GetSessionKey("ip-of-pc-lic", out string session, out bool hasSession);
            DBConnect.GetSystemNameByIp("ip-of-pc-lic", out string systemName, out bool hasName);
            DBConnect.IsipAddressExist("ip-of-pc-lic", out bool ipKnown);
            Assert.Equal(key, pub);
            Assert.Equal(sessionKey, session);
            Assert.Equal("PC-LIC", systemName);
            Assert.True(hasPub && hasSession && hasName && ipKnown);

            DBConnect.UninstallationPermission(out anyBound, out int count);
            Assert.True(anyBound);
            // Binding one key raises the count by exactly one.
            Assert.Equal(before + 1, count);

            // Moving to a new IP drops the old IP, and a system with no record reports false.
            DBConnect.IsNewIp_Linux("PC-LIC", "new-ip-of-pc-lic", out bool moved);
            DBConnect.IsNewIp_Linux("PC-NONE", "new-ip-of-pc-lic", out bool unknownSystem);
            DBConnect.IsipAddressExist("ip-of-pc-lic", out bool oldIp);
            Assert.True(moved);
            Assert.False(unknownSystem);
            Assert.False(oldIp);

            // Removing by IP and then by key each frees the key, so it can bind again to a new
            // system.
            DBConnect.RemovePubKey("new-ip-of-pc-lic", out bool removed);
            DBConnect.IsValidPublicKey(key, "PC-AGAIN", out bool boundAgain);
            DBConnect.RemovePublicKey(key, out bool removedByKey);
            DBConnect.IsValidPublicKey(key, "PC-THIRD", out bool boundThird);
            Assert.True(removed && boundAgain && removedByKey && boundThird);
            // After removal the session key for the new IP is gone as well.
            DBConnect.GetSessionKey("new-ip-of-pc-lic", out _, out bool gone);
            Assert.False(gone);
            // Cleanup, so the bound count starts from the same base on later runs.
            DBConnect.RemovePublicKey(key, out _);
            DBConnect.RemovePublicKey(other, out _);
        }

        [Fact]
        public void ReadServerKeyPair_ReadsTheStoredPair()
        {
            // With the table empty, the read reports false.
            rsa.ReadServerKeyPair(out _, out _, out bool none);
            Assert.False(none);
            DatabaseFixture.Sql(Devices, "insert into server_key_pair values(@p0,@p1)", "server-public", "server-private");
            rsa.ReadServerKeyPair(out string pub, out string priv, out bool read);
            // The row is deleted before the asserts so that a failure does not leave it for other
            // tests.
            DatabaseFixture.Sql(Devices, "delete from server_key_pair");
            Assert.True(read);
            Assert.Equal("server-public", pub);
            Assert.Equal("server-private", priv);
        }

        [Fact]
        public void UserLogin_FindsTheDevice_VerifiesWithTheAntiReplayNumber_AndChangesPassword()
        {
            // New users start with this password; the login check compares its MD5 text.
            Hash.GenerateMD5Hash("usbsec@123", out string defaultPassword);
            USBPratirodhServer.AddNewUser("login-user", "PC-LOGIN", out bool added);
            Assert.True(added);
            USBPratirodhServer.BindDevice(DbdllTests.DeviceRow("login-user", "PC-LOGIN", "USB\\LOGIN\\1", true, false), out _, out bool bound);
            Assert.True(bound);

            // The flags given to DeviceRow come back here as read-only set and autorun clear, and
            // the number matches the stored anti_replay column.
            DBConnect.SearchDatabase("USB\\LOGIN\\1", "login-user", "PC-LOGIN", out int antiReplay, out bool autorun, out bool found, out bool readOnly, out bool systemUser);
            Assert.True(found);
            Assert.True(readOnly);
            Assert.False(autorun || systemUser);
            Assert.Equal(antiReplay.ToString(), DatabaseFixture.Sql(Devices, "select anti_replay from devices where device_id=@p0", "USB\\LOGIN\\1"));
            // The same device and user on another system are not found, and the number comes back
            // 0.
            DBConnect.SearchDatabase("USB\\LOGIN\\1", "login-user", "PC-ELSEWHERE", out int none, out _, out bool elsewhere, out _, out _);
            Assert.False(elsewhere);
            Assert.Equal(0, none);

            DBConnect.VerifyLoginCredentials("login-user", "PC-LOGIN", defaultPassword, antiReplay.ToString(), out bool auth, out _, out bool authReadOnly);
            DBConnect.VerifyLoginCredentials("login-user", "PC-LOGIN", "wrong", antiReplay.ToString(), out bool wrongPassword, out _, out _);
            // Login needs both the password and the current anti-replay number; "1" stands for a
            // stale number.
            DBConnect.VerifyLoginCredentials("login-user", "PC-LOGIN", defaultPassword, "1", out bool wrongNumber, out _, out _);
            Assert.True(auth && authReadOnly);
            Assert.False(wrongPassword);
            Assert.False(wrongNumber);

            // A change needs the current password. The new value is accepted afterwards exactly as
            // it was passed, unhashed.
            DBConnect.ChangePassword("login-user", "PC-LOGIN", "wrong", "new-password", out bool changedFromWrong);
            DBConnect.ChangePassword("login-user", "PC-LOGIN", defaultPassword, "new-password", out bool changed);
            Assert.False(changedFromWrong);
            Assert.True(changed);
            DBConnect.VerifyLoginCredentials("login-user", "PC-LOGIN", "new-password", antiReplay.ToString(), out bool authNew, out _, out _);
            Assert.True(authNew);
        }

        [Fact]
        public void UserLogin_RoamingUserLogsInOnAnySystem()
        {
            Hash.GenerateMD5Hash("usbsec@123", out string defaultPassword);
            // A user under the Roaming-Users system is found, logs in and changes password from
            // any system name.
            USBPratirodhServer.AddNewUser("roaming-login", "Roaming-Users", out _);
            USBPratirodhServer.BindDevice(DbdllTests.DeviceRow("roaming-login", "Roaming-Users", "USB\\ROAM\\1", false, true), out _, out _);

            DBConnect.SearchDatabase("USB\\ROAM\\1", "roaming-login", "ANY-PC", out int antiReplay, out bool autorun, out bool found, out _, out _);
            DBConnect.VerifyLoginCredentials("roaming-login", "ANY-PC", defaultPassword, antiReplay.ToString(), out bool auth, out bool authAutorun, out _);
            DBConnect.ChangePassword("roaming-login", "ANY-PC", defaultPassword, "roaming-new", out bool changed);
            Assert.True(found && autorun && auth && authAutorun && changed);
        }

        [Fact]
        public void GetDeviceEncryptionKey_ReturnsTheStoredKey_OrErrorString()
        {
            DatabaseFixture.Sql(Devices, "insert into Devices_Encryption values(@p0,@p1)", "USB\\KEY\\1", "stored-key");
            DBConnect.GetDeviceEncryptionKey("USB\\KEY\\1", out string key, out bool found);
            // A missing device returns the text "ERROR_STRING" instead of a key, with found false.
            DBConnect.GetDeviceEncryptionKey("USB\\KEY\\NONE", out string missing, out bool notFound);
            Assert.True(found);
            Assert.Equal("stored-key", key);
            Assert.False(notFound);
            Assert.Equal("ERROR_STRING", missing);
        }

        [Fact]
        public void DeleteNotification2AndDeleteEventlogger_EmptyTheirTables()
        {
            // A row goes into each table first, so emptying them is observable.
            DatabaseFixture.Sql(Devices, "insert into notification2 values('m','c','t')");
            DatabaseFixture.Sql(Devices, "insert into EventLogger values('s','i','src','dst','a','t')");
            DBConnect.DeleteNotification2(out bool notifications);
            DBConnect.DeleteEventlogger(out bool events);
            Assert.True(notifications && events);
            Assert.Equal(0L, DatabaseFixture.Sql(Devices, "select count(*) from notification2"));
            Assert.Equal(0L, DatabaseFixture.Sql(Devices, "select count(*) from EventLogger"));
        }

        internal static string TempDir()
        {
            // A new Guid per call gives every test its own folder; the tests do not delete these
            // folders.
            string dir = Path.Combine(Path.GetTempPath(), "security-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// Not in the Database collection, so these tests may run alongside others.
    /// </summary>
    public class ZenraTecCryptoTests
    {
        [Fact]
        public void Hash_Md5IsLowercaseHex_AndRandomNumbersStayInRange()
        {
            Hash.GenerateMD5Hash("abc", out string md5);
            // MD5 of "abc" written as lowercase hex.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", md5);
            for (int i = 0; i < 50; i++)
            {
                // Both bounds are inclusive: across 50 draws every value stays within 5 to 7.
                Hash.GenerateRandomNumber(5, 7, out int n);
                Assert.InRange(n, 5, 7);
            }
        }

        [Fact]
        public void Rijndael_RoundTripsWithAndWithoutDeviceId_AndRefusesAnotherKey()
        {
            rijndael.GenerateSessionKey(out string generated);
            // A generated session key is 32 uppercase hex digits, the same form as the fixed key
            // below.
            Assert.Matches("^[0-9A-F]{32}$", generated);
            const string key = "00112233445566778899AABBCCDDEEFF";
            foreach (bool deviceId in new[] { false, true })
            {
                // Both modes round-trip, and the non-ASCII character checks that the text encoding
                // survives.
                rijndael.Encrypt(key, "plain text ünicode", deviceId, out string cipher);
                rijndael.Decrypt(key, cipher, deviceId, out string plain);
                Assert.Equal("plain text ünicode", plain);
            }
            rijndael.Encrypt(key, "plain text", false, out string c);
            // Decrypting with another key gives "ERROR_STRING" rather than an exception.
            rijndael.Decrypt("FFEEDDCCBBAA99887766554433221100", c, false, out string wrong);
            Assert.Equal("ERROR_STRING", wrong);
        }

        [Fact]
        public void RsaKeys_AreWrittenRead_AndStableForADevice()
        {
            string dir = ZenraTecDatabaseTests.TempDir();
            string file = Path.Combine(dir, "pair.USBPDH");
            // The pair written to the file reads back unchanged; the <P> element shows that the
            // private XML holds the full private key.
            rsa.GenerateKeys(file, out string priv, out string pub);
            rsa.ReadRSAKeys(file, out string readPriv, out string readPub);
            Assert.Contains("<P>", priv);
            Assert.Equal(priv, readPriv);
            Assert.Equal(pub, readPub);

            // Keys derived from a device id are stable: the same id gives the same pair, and
            // another id gives a different public key.
            rsa.GenerateKey("USB\\STABLE\\1", out string pub1, out string priv1);
            rsa.GenerateKey("USB\\STABLE\\1", out string pub2, out string priv2);
            rsa.GenerateKey("USB\\STABLE\\2", out string pub3, out _);
            Assert.Equal(pub1, pub2);
            Assert.Equal(priv1, priv2);
            Assert.NotEqual(pub1, pub3);
        }

        [Fact]
        public void InitialKeySetup_WritesServerPairLicencesAndClientKeys()
        {
            string clients = ZenraTecDatabaseTests.TempDir(), server = ZenraTecDatabaseTests.TempDir();
            // Two clients give License_0 and License_1, plus the server pair and a file holding
            // both client public keys.
            rsa.InitialKeySetup(clients, 2, server);

            string[] serverPair = File.ReadAllLines(Path.Combine(server, "Server_Key_Pair.USBPDH"));
            rsa.ReadClientPubKeys(Path.Combine(server, "Client_Public_Keys.USBPDH"), out string[] clientKeys);
            Assert.Equal(2, clientKeys.Length);
            for (int k = 0; k < 2; k++)
            {
                string[] licence = File.ReadAllLines(Path.Combine(clients, "License_" + k + ".USBPDH"));
                Assert.Equal(new[] { licence[1] }, new[] { clientKeys[k] });
                Assert.Equal(serverPair[1], licence[2]);
            }
            rsa.ServerKeyPairHash(Path.Combine(server, "Server_Key_Pair.USBPDH"), out string hash);
            // The pair hash is the MD5 of the file's first two lines joined without a separator.
            Hash.GenerateMD5Hash(serverPair[0] + serverPair[1], out string expected);
            Assert.Equal(expected, hash);
            // A missing file throws exactly Exception; Assert.Throws does not accept derived
            // types.
            Assert.Throws<Exception>(() => rsa.ServerKeyPairHash(Path.Combine(server, "none"), out _));
        }

        [Fact]
        public void RsaText_RoundTripsThroughKeysFilesAndDeviceIds()
        {
            string file = Path.Combine(ZenraTecDatabaseTests.TempDir(), "pair.USBPDH");
            rsa.GenerateKeys(file, out string priv, out string pub);
            string text = new string('x', 100) + " across several blocks";

            rsa.Encrypt(pub, text, out string cipher);
            rsa.Decrypt(priv, cipher, out string plain);
            rsa.Encrypt_from_file(file, text, out string cipherFromFile);
            rsa.Decrypt_from_file(file, cipherFromFile, out string plainFromFile);
            Assert.Equal(text, plain);
            Assert.Equal(text, plainFromFile);

            // A session key sealed with a device id opens only with that id; another id gives
            // null.
            string sessionCipher = rsa.EncryptKeyIncludingDeviceID("USB\\SESSION\\1", 1024);
            Assert.Matches("^[0-9A-F]{32}$", rsa.DecryptKeyIncludingDeviceID("USB\\SESSION\\1", sessionCipher, 1024));
            Assert.Null(rsa.DecryptKeyIncludingDeviceID("USB\\SESSION\\2", sessionCipher, 1024));

            // A bad public key or undecodable ciphertext gives "ERROR_STRING".
            rsa.Encrypt("not a key", text, out string bad);
            rsa.Decrypt(priv, "not base64 at all, and long enough to fill one whole block of base64 text that the decryptor reads first; " + new string('!', 100), out string badPlain);
            Assert.Equal("ERROR_STRING", bad);
            Assert.Equal("ERROR_STRING", badPlain);
        }

        [Fact]
        public void RsaFiles_EncryptAFolderTree_AndDecryptItBack()
        {
            string dir = ZenraTecDatabaseTests.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "a.txt"), "first file");
            // Byte i holds i mod 256, so index 255 holding 255 after the round trip checks
            // content, not only length.
            File.WriteAllBytes(Path.Combine(dir, "sub", "b.bin"), Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray());

            // With both flags true the tree is encrypted in place: each file, in subfolders too,
            // is replaced by its name plus .USBPDH.
            Assert.True(rsa.ProcessDirectory(dir, "device key", "", "", true, true));
            Assert.Equal(new[] { "a.txt.USBPDH", "b.bin.USBPDH" }, Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(n => n));
            Assert.NotEqual("first file", File.ReadAllText(Path.Combine(dir, "a.txt.USBPDH")));

            // With both flags false the .USBPDH files are decrypted back to their original names.
            Assert.True(rsa.ProcessDirectory(dir, "device key", "", "", false, false));
            Assert.Equal("first file", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Assert.Equal(10000, File.ReadAllBytes(Path.Combine(dir, "sub", "b.bin")).Length);
            Assert.Equal(255, File.ReadAllBytes(Path.Combine(dir, "sub", "b.bin"))[255]);

            // A file without the .USBPDH form is refused.
            rsa.DecryptFile(Path.Combine(dir, "a.txt"), "", "device key", "", out bool plainRefused);
            Assert.False(plainRefused);

            // An older, longer output is replaced; a damaged encrypted file is kept.
            File.WriteAllText(Path.Combine(dir, "a.txt"), "an older file, longer than the first");
            rsa.DecryptFile(Path.Combine(dir, "a.txt.USBPDH"), "", "device key", "", out bool again);
            Assert.True(again);
            Assert.Equal("first file", File.ReadAllText(Path.Combine(dir, "a.txt")));
            // Three bytes cannot decrypt, so the call reports false.
            File.WriteAllText(Path.Combine(dir, "damaged.USBPDH"), "abc");
            rsa.DecryptFile(Path.Combine(dir, "damaged.USBPDH"), "", "device key", "", out bool damaged);
            Assert.False(damaged);
            Assert.True(File.Exists(Path.Combine(dir, "damaged.USBPDH")));

            // A file that fails in a subfolder fails the tree.
            string tree = ZenraTecDatabaseTests.TempDir();
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(tree, "sub")).FullName, "plain.txt"), "plain");
            // The only file here is plain, so decryption of the tree reports false.
            Assert.False(rsa.ProcessDirectory(tree, "device key", "", "", false, false));
        }

        [Fact]
        public void CopyFolders_CopyATree()
        {
            string dir = ZenraTecDatabaseTests.TempDir();
            string source = Path.Combine(dir, "src");
            Directory.CreateDirectory(Path.Combine(source, "inner"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "inner", "b.txt"), "b");

            // CopyFolder adds .USBPDH to the target and subfolder names but not to file names;
            // DeCopyFolder strips it from the target and subfolders.
            rsa.CopyFolder(source, Path.Combine(dir, "copy"));
            Assert.Equal("b", File.ReadAllText(Path.Combine(dir, "copy.USBPDH", "inner.USBPDH", "b.txt")));
            rsa.DeCopyFolder(Path.Combine(dir, "copy.USBPDH"), Path.Combine(dir, "back.USBPDH"));
            Assert.Equal("b", File.ReadAllText(Path.Combine(dir, "back", "inner", "b.txt")));

            // DoCopyFolder rebuilds subfolder paths from Windows drive letters; a folder of files copies here.
            string flat = Directory.CreateDirectory(Path.Combine(dir, "flat")).FullName;
            rsa.DoCopyFolder(Path.Combine(source, "inner"), flat);
            Assert.Equal("b", File.ReadAllText(Path.Combine(flat, "b.txt")));
        }
    }
}

/*
 * Encrypts and decrypts strings with 128-bit Rijndael (AES) in CBC mode and makes random hex
 * session keys. GenerateSessionKey builds a key string from cryptographic random bytes. Encrypt
 * turns a key string into key bytes with PasswordDeriveBytes and returns Base64 ciphertext, and
 * Decrypt reverses it. Both must get the same key string and the same bIsDeviceID flag. Every
 * method reports failure by setting its out value to "ERROR_STRING" and writing the exception
 * message to the event log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

// FIPS 197. RIJNDAEL
namespace ZenraTec
{
    public class rijndael
    {
        /// <summary>
        /// Shared by all methods and replaced with a new EventLog at the start of each call, so it
        /// only holds the log of the latest call.
        /// </summary>
        public static EventLog USBLog;

        public static void GenerateSessionKey(out string sessionKey)
        {
            USBLog = new EventLog();
            USBLog.Source = "USBPratirodh";
            try
            {
                using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                {
                    // 16 random bytes give 128 bits, and each byte becomes two hex digits, so the
                    // key is 32 characters long.
                    byte[] randomNumber = new byte[16];
                    rng.GetBytes(randomNumber);

                    StringBuilder key = new StringBuilder(64);
                    for (int i = 0; i < randomNumber.Length; i++)
                    {
                        // X2 writes uppercase and zero-pads, so byte 0x0A becomes "0A" and the
                        // length stays fixed.
                        key.Append(string.Format("{0:X2}", randomNumber[i]));
                    }
                    sessionKey = key.ToString();
                }
            }catch(Exception ex)
            {
                // The out value is set on both paths, so callers have to compare the result with
                // this sentinel to detect failure.
                sessionKey = "ERROR_STRING";
                USBLog.WriteEntry("rijndael : Exception in GenerateSessionKey : " + ex.Message);
            }
        }

        public static void Encrypt(string sessionKey, string plainText, bool bIsDeviceID, out string CipherText)
        {
            USBLog = new EventLog();
            USBLog.Source = "USBPratirodh";
            try
            {
                string _initVectorString = "@1B2c3D4e5F6g7H8";
                string _saltString = "<SALT_PLACEHOLDER>";

                string hashAlgorithm = "SHA1";
                int passWordIterations = 2;
                int keySize = 128;

                // The suffix is added before key derivation, so text encrypted with the flag set
                // only decrypts with the flag set.
                if (bIsDeviceID)
                {
                    sessionKey += "<DEVICE_KEY_PLACEHOLDER>";
                }

                // The 16 ASCII characters give 16 bytes, which matches the 128-bit block size that
                // CBC needs for its IV.
                byte[] _initVector = Encoding.ASCII.GetBytes(_initVectorString);
                byte[] _salt = Encoding.ASCII.GetBytes(_saltString);
                byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

                PasswordDeriveBytes derivedPassword = new PasswordDeriveBytes(sessionKey, _salt, hashAlgorithm, passWordIterations);
                // keySize / 8 = 16 bytes, so this is a 128-bit key.
                byte[] keyBytes = derivedPassword.GetBytes(keySize / 8);

                RijndaelManaged symmetricKey = new RijndaelManaged();
                symmetricKey.Mode = CipherMode.CBC;

                ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, _initVector);

                MemoryStream memStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write);

                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                // This writes the final padded block. Under the default PKCS7 padding, 5 plaintext
                // bytes give 16 ciphertext bytes and 16 give 32.
                cryptoStream.FlushFinalBlock();

                byte[] cipherTextBytes = memStream.ToArray();
                memStream.Close();
                cryptoStream.Close();

                CipherText = Convert.ToBase64String(cipherTextBytes);
            }catch(Exception ex)
            {
                CipherText = "ERROR_STRING";
                USBLog.WriteEntry("rijndael : Exception in Encrypt : " + ex.Message);
            }
        }

        public static void Decrypt(string sessionKey, string CipherText, bool bIsDeviceID, out string PlainText)
        {
            USBLog = new EventLog();
            USBLog.Source = "USBPratirodh";
            try
            {
                string _initVectorString = "@1B2c3D4e5F6g7H8";
                string _saltString = "<SALT_PLACEHOLDER>";

                string hashAlgorithm = "SHA1";
                int passWordIterations = 2;
                int keySize = 128;
                if (bIsDeviceID)
                {
                    sessionKey += "<DEVICE_KEY_PLACEHOLDER>";
                }
                byte[] _initVector = Encoding.ASCII.GetBytes(_initVectorString);
                byte[] _salt = Encoding.ASCII.GetBytes(_saltString);
                // Input that is not valid Base64 throws here and ends in the catch block.
                byte[] cipherTextBytes = Convert.FromBase64String(CipherText);

                PasswordDeriveBytes derivedPassword = new PasswordDeriveBytes(sessionKey, _salt, hashAlgorithm, passWordIterations);
                byte[] keyBytes = derivedPassword.GetBytes(keySize / 8);
 
                RijndaelManaged symmetricKey = new RijndaelManaged();
                symmetricKey.Mode = CipherMode.CBC;

                ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, _initVector);

                MemoryStream memStream = new MemoryStream(cipherTextBytes);
                CryptoStream cryptoStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read);

                // Padded ciphertext is never shorter than its plaintext, so this buffer is always
                // large enough.
                byte[] plainTextBytes = new byte[cipherTextBytes.Length];

                int decryptedByteCount = 0, bytesRead;
                // Read may return fewer bytes than requested, so the loop keeps reading until it
                // returns 0.
                while ((bytesRead = cryptoStream.Read(plainTextBytes, decryptedByteCount, plainTextBytes.Length - decryptedByteCount)) > 0)
                {
                    decryptedByteCount += bytesRead;
                }

                memStream.Close();
                cryptoStream.Close();
                // Only decryptedByteCount bytes are decoded, which leaves out the unused tail of
                // the buffer.
                PlainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
            }catch(Exception ex)
            {
                PlainText = "ERROR_STRING";
                USBLog.WriteEntry("rijndael : Exception in Decrypt : " + ex.Message);
            }
        }
    }
}

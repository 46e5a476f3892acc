/*
 * Encrypts and decrypts strings with AES in CBC mode with PKCS7 padding, and passes ciphertext
 * around as Base64. The key and the IV are both cut from the UTF-8 bytes of one secret string: the
 * caller's secretKey when it is non-empty, otherwise the device key held in a static field.
 * GetEncryptionKey builds a 32-character hex string that fills the key slot exactly. Errors are
 * logged and show up only as an empty return value.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Syrovex.Utils
{
    public static class AESCrypt
    {
        /// <summary>
        /// Read once, when the class is first used, so a later change to the device key is not seen
        /// here unless a secretKey is passed.
        /// </summary>
        private static string encrpytionKey = Helper.DeviceInfoHelper.GetInstance.EncrpytionKey;

        public static string Encrypt(string data, string secretKey = null)
        {
            var EncryptData = "";

            // An empty secretKey falls back to the stored device key, the same as null.
            var encrpytionKeyFinal = string.IsNullOrEmpty(secretKey) ? encrpytionKey : secretKey;
            try
            {
                AesManaged aes = new AesManaged
                {
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7,
                    Key = GetGenerateKey(encrpytionKeyFinal),
                    IV = GetGenerateIV(encrpytionKeyFinal),
                };

                ICryptoTransform encryptor = aes.CreateEncryptor();
                byte[] data_p = Encoding.UTF8.GetBytes(data);
                // Null data throws inside GetBytes and ends in the catch, so the method returns an
                // empty string.
                EncryptData = Convert.ToBase64String(encryptor.TransformFinalBlock(data_p, 0, data_p.Length));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Logging.LogException(ex);
            }

            return EncryptData;
        }
        public static string Decrypt(string textToDecrypt, string secretKey = null)
        {
            var DecryptData = "";

            var encrpytionKeyFinal = string.IsNullOrEmpty(secretKey) ? encrpytionKey : secretKey;
            try
            {
                AesManaged aes = new AesManaged
                {
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7,
                    Key = GetGenerateKey(encrpytionKeyFinal),
                    IV = GetGenerateIV(encrpytionKeyFinal)
                };

                // Input that is not valid Base64 throws here, and Decrypt returns an empty string.
                var data = Convert.FromBase64String(textToDecrypt);
                ICryptoTransform decryptor = aes.CreateDecryptor();
                byte[] de = decryptor.TransformFinalBlock(data, 0, data.Length);
                DecryptData = Encoding.UTF8.GetString(de);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Logging.LogException(ex);
            }

            return DecryptData;
        }

        public static async Task<string> GetEncryptionKey()
        {
            string salt = "SALT_PLACEHOLDER";
            var uniqueId = await Helper.DeviceInfoHelper.GetInstance.GetUniqueDeviceId();
            var key = salt + uniqueId;
            
            MD5 md5Hash = MD5.Create();
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(key));

            StringBuilder sBuilder = new StringBuilder();

            for (int i = 0; i < data.Length; i++)
            {
                // "x2" writes each byte as two lowercase hex digits, so the 16-byte MD5 digest
                // becomes a 32-character string.
                sBuilder.Append(data[i].ToString("x2"));
            }

            string encKey = sBuilder.ToString();
            return encKey;
        }

        /// <summary>
        /// Copies at most 32 UTF-8 bytes of the secret into a zero-filled 32-byte key. Shorter
        /// secrets are zero-padded and longer ones are truncated, so a 32-character hex key fills
        /// it exactly.
        /// </summary>
        static byte[] GetGenerateKey(string password)
        {
            byte[] bytePassword = Encoding.UTF8.GetBytes(password);
            byte[] ret_password = new byte[32];
            int lenPassword = bytePassword.Length;
            if (lenPassword > ret_password.Length)
            {
                lenPassword = ret_password.Length;
            }
            Array.Copy(bytePassword, ret_password, lenPassword);
            return ret_password;
        }

        /// <summary>
        /// Uses the same scheme at the 16-byte AES block size. The IV is the first 16 UTF-8 bytes
        /// of the same secret, so a given secret always yields the same IV.
        /// </summary>
        static byte[] GetGenerateIV(string password)
        {
            byte[] bytePassword = Encoding.UTF8.GetBytes(password);
            byte[] ret_password = new byte[16]; //init to zero
            int lenPassword = bytePassword.Length;
            if (lenPassword > ret_password.Length)
            {
                lenPassword = ret_password.Length;
            }
            Array.Copy(bytePassword, ret_password, lenPassword);
            return ret_password;
        }
    }
}

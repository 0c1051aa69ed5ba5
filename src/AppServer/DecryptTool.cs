/*
 * Turns a Base64 string back into text by decrypting it with a Rijndael decryptor and reading the
 * result as UTF-8. The decryptor is built once from key and IV bytes held in static fields.
 * Failures are rethrown unless the input was null or empty, which yields an empty string.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace IxmeZo.Mseries.AppServer
{
    class DecryptTool
    {
        private static RijndaelManaged symmetricKey = new RijndaelManaged();
        private static byte[] initVectorBytes  = Encoding.ASCII.GetBytes("initvector123456");
        private static byte[] keyBytes = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                          0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00}; 
        private static ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);
        /// <summary>
        /// Built once when the type is initialized and shared by every Decrypt call.
        /// </summary>
        private static ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);
        public static string Decrypt(string cipherText)
        {
            string plainText = "";
            try
            {
                // Get the bytes of the string
                byte[] cipherTextBytes = System.Convert.FromBase64String(cipherText);
                using (var msDecrypt = new MemoryStream(cipherTextBytes))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        // Sized to the ciphertext length, which padded decryption output cannot
                        // exceed. Only the count actually read is decoded, so 32 cipher bytes
                        // holding 20 plain bytes give a 20-byte string.
                        byte[] plainTextBytes = new byte[cipherTextBytes.Length];
                        int decryptedByteCount = csDecrypt.Read(plainTextBytes, 0, plainTextBytes.Length);
                        plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                        csDecrypt.Close();
                    }
                    msDecrypt.Close();
                }
            }
            catch
            {
                // as in UserCredentials2: only an empty value reads as empty; what does not decrypt is refused
                if (!string.IsNullOrEmpty(cipherText))
                {
                    // A bare throw passes the original exception and stack on to the caller. Null
                    // or empty input skips it and falls through to return an empty string.
                    throw;
                }
                plainText = "";
            }
            return plainText ;
        }
    }
}

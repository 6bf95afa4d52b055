using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using System.Diagnostics;

namespace SelvaZo
{
    /// <summary>
    /// This class is used to decrypt file into MemoryScream
    /// and encrypt raw text into encrypted text.
    /// </summary>
    public class Encryptor : IDisposable
    {
        public Encryptor()
        {
            passPhrase = "<passphrase>"; //Passphrase from which a pseudo-random password will be derived.
            saltValue = @"<salt>"; //Salt value used along with passphrase to generate password.
            hashAlgorithm = "SHA1"; // Hash algorithm used. Can be: MD5 or SHA1.
            passwordIterations = 2; // Number of iterations used to generate password. One or two iterations are enough.
            initVector = @"@1B2c3D4e5F6g7H8"; // Initialization VectorUsed to encrypt first block of text, must be 16 bytes.
            keySize = 256; // Sizeof encryption key. Possible values: 128, 192 and 256.
        }

        public void Dispose()
        {
            if (ms != null)
            {
                ms.Close();
                ms.Dispose();
            }            
        }
        private string cipherText;
        private string passPhrase;
        private string saltValue;
        private string hashAlgorithm;
        private int passwordIterations;
        private string initVector;
        private int keySize;
        private MemoryStream ms;

        /// <summary>
        /// This method is used to encrypt local file 'fileName'.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool EncryptFile(string fileName)
        {
            string encryptedfileData = string.Empty;
            cipherText = File.ReadAllText(fileName);

            if (cipherText.Length == 0)
            {
                return false;
            }

            try
            {
                encryptedfileData = Encrypt(cipherText, passPhrase,
                        saltValue, hashAlgorithm, passwordIterations,
                        initVector, keySize);
            }
            catch (Exception)
            {
                return false;
            }
          
            File.WriteAllText(fileName, encryptedfileData);

            return true;
        }

        /// <summary>
        ///  This method is used to encrypt raw text to encrypted text.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string EncryptText(string text)
        {
            string encryptedText = string.Empty;
            
            if (text.Length == 0)
            {
                return string.Empty;
            }
            
            try
            {
                encryptedText = Encrypt(text, passPhrase,
                        saltValue, hashAlgorithm, passwordIterations,
                        initVector, keySize);
            }
            catch (Exception)
            {
                return string.Empty;
            }
           
            return encryptedText;
        }
        
        /// <summary>
        ///  This method is used to decrypt encrypted text into raw text.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string DecryptText(string data)
        {
            string decrytedText = string.Empty;

            if (data.Length == 0)
            {
                return string.Empty;
            }

            try
            {
                decrytedText = Decrypt(data, passPhrase,
                        saltValue, hashAlgorithm, passwordIterations,
                        initVector, keySize);
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return decrytedText;
        }
        
        /// <summary>
        /// This method is used to decrypt local file.
        /// </summary>
        /// <param name="fileName"></param>
        public MemoryStream DecryptFile(string fileName)
        {
            cipherText = File.ReadAllText(fileName);

            if (cipherText == string.Empty)
            {
                throw new Exception("No data has found in file '" + 
                    fileName + "'!");
            }

            string plainText = string.Empty;

            try
            {
                plainText = Decrypt(cipherText, passPhrase,
                        saltValue, hashAlgorithm, passwordIterations,
                        initVector, keySize);
            }
            catch (Exception ex)
            {
                Trace.Write("No decrypted data found! " +
                    ex.Message +
                    " with File Error: " +
                    DateTime.UtcNow +
                    " Stack Trace: " +
                    ex.StackTrace);
                Trace.Flush();
            }
          
            ms = new MemoryStream(
                Encoding.UTF8.GetBytes(plainText));

            // assert: ms postion is at head of stream.
            return ms;
        }

        #region Private methods

        private static string Encrypt(string plainText, string passPhrase,
            string saltValue, string hashAlgorithm, int passwordIterations,
            string initVector, int keySize)
        {
            // Convert strings into byte arrays.
            // Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8 
            // encoding.
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

            // Convert our plaintext into a byte array.
            // Let us assume that plaintext contains UTF8-encoded characters.
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // First, we must create a password, from which the key will be derived.
            // This password will be generated from the specified passphrase and 
            // salt value. The password will be created using the specified hash 
            // algorithm. Password creation can be done in several iterations.
            PasswordDeriveBytes derivedPassword = new PasswordDeriveBytes(passPhrase,
                saltValueBytes, hashAlgorithm, passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = derivedPassword.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate encryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream();

            // Define cryptographic stream (always use Write mode for encryption).
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

            // Start encrypting.
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

            // Finish encrypting.
            cryptoStream.FlushFinalBlock();

            // Convert our encrypted data from a memory stream into a byte array.
            byte[] cipherTextBytes = memoryStream.ToArray();

            // Close both streams.
            memoryStream.Close();
            cryptoStream.Close();

            // Convert encrypted data into a base64-encoded string.
            string cipherText = Convert.ToBase64String(cipherTextBytes);

            // Return encrypted string.
            return cipherText;
        }

        /// <summary>
        ///  Decrypt text using the key derived from the passphrase.
        /// </summary>
        /// <param name="cipherText"></param>
        /// <param name="passPhrase"></param>
        /// <param name="saltValue"></param>
        /// <param name="hashAlgorithm"></param>
        /// <param name="passwordIterations"></param>
        /// <param name="initVector"></param>
        /// <param name="keySize"></param>
        /// <returns></returns>
        private static string Decrypt(string cipherText, string passPhrase,
            string saltValue, string hashAlgorithm, int passwordIterations,
            string initVector, int keySize)
        {
            if (cipherText == string.Empty)
            {
                return string.Empty;
            }

            // Convert strings defining encryption key characteristics into byte
            // arrays. Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8
            // encoding.
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

            // Convert our ciphertext into a byte array.
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

            // First, we must create a password, from which the key will be 
            // derived. This password will be generated from the specified 
            // passphrase and salt value. The password will be created using
            // the specified hash algorithm. Password creation can be done in
            // several iterations.
            PasswordDeriveBytes derivedPassword = new PasswordDeriveBytes(
                passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = derivedPassword.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate decryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream(cipherTextBytes);

            // Define memory stream which will be used to hold encrypted data.
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            // Since at this point we don't know what the size of decrypted data
            // will be, allocate the buffer long enough to hold ciphertext;
            // plaintext is never longer than ciphertext.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            // Start decrypting.
            int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

            // Close both streams.
            memoryStream.Close();
            cryptoStream.Close();

            // Convert decrypted data into a string. 
            // Let us assume that the original plaintext string was UTF8-encoded.
            string plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);

            // Return decrypted string.   
            return plainText;
        }
        #endregion
    }
}

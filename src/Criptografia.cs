/*
 * Wraps RSA encryption and decryption with XML-formatted keys, MD5, SHA-1 and SHA-512 hashing, key
 * pair creation, and saving or loading key text as UTF-16 files.
 */
namespace VALTARA
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Security.Cryptography;
    using System.IO;

    public class Criptografia
    {

        /// <summary>
        /// Uses OAEP padding, because the second argument is true. On a CryptographicException it
        /// writes the message to the console and returns null, so callers must check for null.
        /// </summary>
        public byte[] Encriptar(byte[] datosAEncriptar, string publicKey) {
            byte[] cipherbytes;
           
            try {
                // Create a new instance of RSACryptoServiceProvider.
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                RSA.FromXmlString(publicKey);

                cipherbytes = RSA.Encrypt(datosAEncriptar, true);

                return cipherbytes;
            }catch (CryptographicException e) {
                Console.WriteLine(e.Message);
                return null;
            }

        }
        /// <summary>
        /// Encodes the text as UTF-16, so each character takes two bytes toward the RSA size limit.
        /// Null text gives an empty array without encrypting anything.
        /// </summary>
        public byte[] Encriptar(string datosAEncriptar, string publicKey) {

            return (datosAEncriptar == null ? new byte[0] : this.Encriptar(System.Text.Encoding.Unicode.GetBytes(datosAEncriptar), publicKey));
        }

        /// <summary>
        /// Needs the XML key that includes private parameters, and OAEP to match Encriptar. Returns
        /// null on a CryptographicException.
        /// </summary>
        public byte[] Desencriptar(byte[] datos, string privateKey) {
            byte[] decryptedBytes;
          
            try{
                // Create a new instance of RSACryptoServiceProvider.
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                RSA.FromXmlString(privateKey);

                decryptedBytes = RSA.Decrypt(datos, true);

                return decryptedBytes;
            }catch (CryptographicException e) {
                Console.WriteLine(e.ToString());
                return null;
            }

        }

        /// <summary>
        /// Returns the raw 16-byte MD5 digest.
        /// </summary>
        public byte[] CalcularHash(byte[] data) {

            MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
            return provider.ComputeHash(data);
        }

        /// <summary>
        /// The 64-byte SHA-512 digest of the UTF-16 text is read back as UTF-16, which gives 32
        /// characters. Null input returns an empty string.
        /// </summary>
        public string CalcularHash(string data)
        {
            if (data == null)
            {
                return "";
            }
            else
            {
                SHA512Managed provider = new SHA512Managed();
                return System.Text.Encoding.Unicode.GetString(provider.ComputeHash(System.Text.Encoding.Unicode.GetBytes(data)));
            }
        }

        public byte[] CalcularHashSHA1(byte[] data) {
            SHA1Managed manager = new SHA1Managed();
            return manager.ComputeHash(data);
        }

        //Crea y retorna un par de llaves.  La primera es publicKey la segunda privateKey
        public string[] CrearKeys() {

            // keys[0] is the public-only XML from ToXmlString(false), and keys[1] includes the
            // private parameters.
            string[] keys = new string[2];
            
            // Create a new instance of RSACryptoServiceProvider.
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            
            // Get the key from CSP.
            keys[0] = RSA.ToXmlString(false);
            keys[1] = RSA.ToXmlString(true);

            return keys;
        }

        /// <summary>
        /// Writes UTF-16 text; LoadKey reads with the same encoding, so the two must stay paired.
        /// </summary>
        public void SaveKey(string fullPath, string key)
        {
            File.WriteAllText(fullPath, key, Encoding.Unicode);
        }

        public string LoadKey(string fullPath)
        {
            return File.ReadAllText(fullPath, Encoding.Unicode);
        }
    }
}

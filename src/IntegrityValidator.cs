/*
 * Checks that VALTARA.dll in the application's base folder matches the hash stored in VALTARA.key.
 * It decrypts the key file with the private key from Key, hashes the DLL through Criptografia, and
 * compares the two byte arrays. The decrypted bytes are also returned as hex through md5.
 */
using System;
using System.IO;

namespace VALTARA
{
    public class IntegrityValidator
    {        
        public bool Validate(out string md5)
        {
            md5 = "";
            Criptografia cripto = new Criptografia();
            string rutaFichero    = AppDomain.CurrentDomain.BaseDirectory + "VALTARA.key";
            string rutaFicheroDLL = AppDomain.CurrentDomain.BaseDirectory + "VALTARA.dll";
            // Either file missing returns false and leaves md5 as "".
            if (!File.Exists(rutaFichero) || !File.Exists(rutaFicheroDLL)) { return false; }
            

            //Leemos el ficheroKey            
            byte[] ficheroEncriptado = File.ReadAllBytes(rutaFichero);
            byte[] ficheroDesecriptado = cripto.Desencriptar(ficheroEncriptado, new Key().GetPrivateKey());
            // BitConverter gives upper-case hex pairs joined by '-'. Removing the dashes leaves
            // one continuous hex string.
            md5 = BitConverter.ToString(ficheroDesecriptado).Replace("-", "");

            //Leer ficheroDLL            
            byte[] ficheroDLL = File.ReadAllBytes(rutaFicheroDLL);
            byte[] hashDLL = cripto.CalcularHash(ficheroDLL);

            //Comparamos
            if (ficheroDesecriptado.Length != hashDLL.Length) { return false; }

            // Returns true only if lengths match and every byte matches. The first differing byte
            // returns false.
            for (int i = 0; i < ficheroDesecriptado.Length; i++)
            {
                if (ficheroDesecriptado[i] != hashDLL[i])
                {
                    return false;
                }
            }

            return true;
        }               
    }
}

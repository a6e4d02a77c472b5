/*
 * Unit checks of library parts that need neither a scale nor a server: key-file validation, the
 * Criptografia helpers, the embedded script batches, the settings file and the SQL error map. The
 * assembly attribute turns off parallel execution across all test classes of the assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using VALTARA;
using Xunit;

// The serial line, the stand-ins and the settings file beside the assembly are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALTARA.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void IntegrityValidatorRefusesWithoutKeyFile()
        {
            // With no VALTARA.key beside the assembly, Validate is expected to return false and to
            // set md5 to an empty string.
            File.Delete(AppDomain.CurrentDomain.BaseDirectory + "VALTARA.key");
            string md5;
            Assert.False(new IntegrityValidator().Validate(out md5));
            Assert.Equal("", md5);
        }

        [Fact]
        public void CriptografiaEncryptsDecryptsAndHashes()
        {
            Criptografia cripto = new Criptografia();
            // keys[1] contains a <D> element and keys[0] does not. The test encrypts with keys[0]
            // and decrypts with keys[1].
            string[] keys = cripto.CrearKeys();
            Assert.DoesNotContain("<D>", keys[0]);
            Assert.Contains("<D>", keys[1]);

            byte[] cipher = cripto.Encriptar("hola", keys[0]);
            // The decrypted bytes are read as UTF-16 text through Encoding.Unicode.
            Assert.Equal("hola", Encoding.Unicode.GetString(cripto.Desencriptar(cipher, keys[1])));
            // Decrypting with the key of another pair is expected to return null rather than
            // throw.
            Assert.Null(cripto.Desencriptar(cipher, new Criptografia().CrearKeys()[1]));
            // Encrypting null text is expected to give an empty array.
            Assert.Empty(cripto.Encriptar((string)null, keys[0]));

            // The byte overload's digest is compared as upper-case hex with the hyphens removed.
            // CalcularHashSHA1 gives 20 bytes, the string overload 32 characters, and null an
            // empty string.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", BitConverter.ToString(cripto.CalcularHash(Encoding.ASCII.GetBytes("abc"))).Replace("-", ""));
            Assert.Equal(20, cripto.CalcularHashSHA1(new byte[] { 1 }).Length);
            Assert.Equal(32, cripto.CalcularHash("abc").Length);
            Assert.Equal("", cripto.CalcularHash((string)null));

            string path = Path.GetTempFileName();
            // Round trip through a temporary file; the key must come back unchanged.
            cripto.SaveKey(path, keys[0]);
            Assert.Equal(keys[0], cripto.LoadKey(path));
            File.Delete(path);
        }

        [Fact]
        public void ScriptLoaderReturnsTheEmbeddedScriptInBatches()
        {
            string[] scripts = new ScriptLoader().LoadScripts("Shop", "ShopFile", "", "");
            // The script is expected to split into three batches named with the given database
            // name. No batch may still hold a '$' or a GO after a CRLF.
            Assert.Equal(3, scripts.Length);
            Assert.Contains("CREATE DATABASE [Shop]", scripts[0]);
            Assert.Contains("USE [Shop]", scripts[1]);
            Assert.Contains("CREATE TABLE [dbo].[Transactions]", scripts[2]);
            Assert.DoesNotContain(scripts, s => s.Contains("$") || s.Contains("\r\nGO"));
        }

        [Fact]
        public void ConfigurationSavesAndLoadsTheLocalServer()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "VALTARA.settings";
            File.Delete(path);
            Configuration configuration = new Configuration();
            configuration.Load();
            // With no file, Load leaves an empty string rather than null.
            Assert.Equal("", configuration.LocalServer);

            // A backslash in the server name must survive the save and load.
            configuration.LocalServer = @"PC1\SQLEXPRESS";
            configuration.Save();
            Configuration loaded = new Configuration();
            loaded.Load();
            Assert.Equal(@"PC1\SQLEXPRESS", loaded.LocalServer);
            File.Delete(path);
        }

        [Fact]
        public void ErrorSQLMapsServerAndClientNumbers()
        {
            // One number from several categories, plus 208, which is not listed and gives
            // ErrorNoDefinido.
            Assert.Equal(TipoErrorSQL.LaBaseDatosYaExiste, ErrorSQL.GetTipoErrorByErrorNumber(1801));
            Assert.Equal(TipoErrorSQL.BaseDatosNoExiste, ErrorSQL.GetTipoErrorByErrorNumber(4060));
            Assert.Equal(TipoErrorSQL.NoHayPermisoAccesoFicheroDatos, ErrorSQL.GetTipoErrorByErrorNumber(5123));
            Assert.Equal(TipoErrorSQL.ErrorIdentificacionBaseDatos, ErrorSQL.GetTipoErrorByErrorNumber(18456));
            Assert.Equal(TipoErrorSQL.ErrorConexion, ErrorSQL.GetTipoErrorByErrorNumber(0));
            Assert.Equal(TipoErrorSQL.ErrorConexion, ErrorSQL.GetTipoErrorByErrorNumber(10061));
            Assert.Equal(TipoErrorSQL.ErrorNoDefinido, ErrorSQL.GetTipoErrorByErrorNumber(208));
        }
    }
}

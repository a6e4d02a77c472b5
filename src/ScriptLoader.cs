/*
 * Reads an SQL script embedded in this assembly, fills in its database name, file name, login and
 * password placeholders, and splits it into batches at GO lines.
 */
using System;
using System.Reflection;
using System.IO;
using System.Data.SqlClient;

namespace VALTARA
{
    public class ScriptLoader
    {
        private const string DATABASE_NAME = "$DatabaseName";
        private const string DATABASE_FILE_NAME = "$DatabaseFileName";
        private const string LOGIN = "$LOGIN";
        private const string PASSWORD = "$PASSWORD";
        private const string SCRIPT_FILE_NAME = "VALTARA.DataAccess.Script.Script.sql";

        public string[] LoadScripts(string databaseName, string databaseFileName, string defaultUser, string defaultPassword)
        {
            string[] scripts = new string[] { "" };

            Assembly assembly = Assembly.GetExecutingAssembly();
            // The resource name must match the embedded file's manifest name exactly, including
            // its namespace path.
            using (Stream stream = assembly.GetManifestResourceStream(SCRIPT_FILE_NAME))
            using (StreamReader reader = new StreamReader(stream))
            {
                string script = reader.ReadToEnd();
                script = script.Replace(DATABASE_NAME, databaseName);
                script = script.Replace(DATABASE_FILE_NAME, databaseFileName);
                script = script.Replace(LOGIN, defaultUser);
                script = script.Replace(PASSWORD, defaultPassword);
                // Trimming first removes the trailing newline after the last GO, so no empty batch
                // is produced. Empty pieces are also dropped, and each batch except the first
                // starts with the newline that followed GO.
                scripts = script.Trim().Split(new string[] { "\r\nGO" }, StringSplitOptions.RemoveEmptyEntries);
            }
            return scripts;
        }
    }
}

using System;
using System.IO;

namespace VALTARA
{
    /// <summary>
    /// Local settings of the library, kept in VALTARA.settings beside the assembly. The file
    /// holds the local SQL Server name as its only line.
    /// </summary>
    public class Configuration
    {
        private static readonly string FilePath = AppDomain.CurrentDomain.BaseDirectory + "VALTARA.settings";

        public string LocalServer { get; set; }

        /// <summary>
        /// With no file, LocalServer is left empty: nothing is stored yet.
        /// </summary>
        public void Load()
        {
            LocalServer = File.Exists(FilePath) ? File.ReadAllText(FilePath).Trim() : "";
        }

        public void Save()
        {
            File.WriteAllText(FilePath, LocalServer ?? "");
        }
    }
}

/*
 * Lets a local file override a computed connection string. When the first line of crystal.dat in
 * the Config folder under common application data is non-empty, that line is returned; otherwise
 * the string passed to the constructor is.
 */
using System;
using System.IO;
using NLog;

namespace CrystalConfig
{
    class CrystalConfReader
    {
        #region Members

        private static Logger logger = LogManager.GetCurrentClassLogger();
        private static readonly string FileNameConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CylaLia", "CT Label Printing", "Config", "crystal.dat");
        private string connection;

        #endregion

        #region Constructors

        public CrystalConfReader(string connection)
        {
            this.connection = connection;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The file is read again on every call, so edits take effect on the next lookup. An empty
        /// first line falls back to the constructor value, and read errors such as a locked file
        /// are thrown to the caller.
        /// </summary>
        public string GetConnection()
        {
            string conn = GetConnectionFromFile();
            if (!string.IsNullOrEmpty(conn))
            {
                logger.Trace("Connection from config file");
                return conn;
            }
            return this.connection;
        }

        private string GetConnectionFromFile()
        {
            if (File.Exists(FileNameConfigPath))
            {
                var strings = File.ReadAllLines(FileNameConfigPath);
                // Only the first line is used, untrimmed; later lines are ignored.
                return strings.Length > 0 ? strings[0] : string.Empty;
            }
            return string.Empty;
        }


        #endregion
    }
}

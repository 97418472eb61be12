// Stand-in for the CT Label Printing host's driver SDK: the host's data folders.
using System;
using System.IO;

namespace CompuTec.LabelPrinting.Drivers
{
    public static class FolderPaths
    {
        public static readonly string DataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CylaLia", "CT Label Printing");

        public static string DriverDir(string driverName)
        {
            return Path.Combine(DataDir, "Drivers", driverName);
        }

        public static string TextPath(string driverName)
        {
            return Path.Combine(DriverDir(driverName), "PrintLog.txt");
        }

        public static string ReportDir(string shortDriverName)
        {
            string dir = Path.Combine(DataDir, "Reports", shortDriverName) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}

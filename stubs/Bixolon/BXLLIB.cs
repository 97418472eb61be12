// Stand-in for BXLLIB, the Bixolon label printer's API (a device, not rebuilt here): only the calls the driver makes.
// It connects only to a printer that the system has, and writes each label it is sent to standard output.
using System;
using System.Drawing.Printing;
using System.Linq;
using System.Text;

namespace BixolonDriver
{
    public static class BXLLIB
    {
        public const int Success = 0;
        public const int NotConnected = -1;

        private static string printerName;
        private static StringBuilder label;

        public static bool ConnectPrinter(string name)
        {
            printerName = PrinterSettings.InstalledPrinters.Cast<string>().Contains(name) ? name : null;
            return printerName != null;
        }

        public static int StartLabel()
        {
            if (printerName == null)
                return NotConnected;
            label = new StringBuilder();
            return Success;
        }

        public static int PrintDirect(string data)
        {
            if (printerName == null || label == null)
                return NotConnected;
            label.Append(data);
            return Success;
        }

        public static int Prints(int labelSet, int copies)
        {
            if (printerName == null || label == null)
                return NotConnected;
            for (int i = 0; i < copies; i++)
                Console.WriteLine("[{0}]{1}{2}", printerName, Environment.NewLine, label);
            return Success;
        }

        public static int EndLabel()
        {
            if (printerName == null)
                return NotConnected;
            label = null;
            return Success;
        }

        public static int DisconnectPrinter()
        {
            if (printerName == null)
                return NotConnected;
            printerName = null;
            return Success;
        }
    }
}

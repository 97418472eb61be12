using CompuTec.LabelPrinting.Drivers;
using System;
using System.IO;

namespace DriverTests
{
    /// <summary>
    /// What the printer and hub stand-ins write to standard output during a call.
    /// </summary>
    internal static class ConsoleOutput
    {
        public static string Of(Func<PrintResult> call, out PrintResult result)
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                result = call();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString().Replace(Environment.NewLine, "\n");
        }
    }
}

// Example host: does the CT Label Printing host's part for one call of a driver.
//   ExampleHost <driver.dll> test <printer> <report path> [Name=Value ...]
//   ExampleHost <driver.dll> print <printer> <report> [Name=Value ...]
// Name=Value sets the RunParameters property of that name, or else sets or adds the driver setting of that name;
// Param:Name=Value adds a report parameter and Connection=... gives the connection string, for the Print overload with both.
// The Crystal driver's calls with SAP Business One, whose company is a folder here (see stubs/SAPbobsCOM):
//   ExampleHost CrystalDriver.dll sapreport <printer> <SAP folder> <company> <server> <user> <password> [<NDB> [<report type>]]
//   ExampleHost CrystalDriver.dll getfile <report code> <file name> <SAP folder>
using CompuTec.LabelPrinting.Drivers;
using SAPbobsCOM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ExampleHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: ExampleHost <driver.dll> test|print <printer> <report> [Name=Value ...]");
                return 2;
            }
            IDriver driver = LoadDriver(args[0]);
            if (args[1] == "getfile")
            {
                bool written = ((dynamic)driver).GetFile(args[2], args[3], new CompanyService(args[4]));
                Console.WriteLine(written ? "OK" : "GetFile failed");
                return written ? 0 : 1;
            }
            string printer = args[2], reportPath = args[3];
            if (args[1] == "sapreport")
                return Show(((dynamic)driver).PrintTestReport(printer, new CompanyService(reportPath), args[4], args[5], args[6], args[7], args.ElementAtOrDefault(8) ?? "", args.ElementAtOrDefault(9) ?? "INV20002"));
            var parameters = new RunParameters { PrinterCode = printer };
            var reportParameters = new List<KeyValuePair<string, string>>();
            string connection = null;
            foreach (string pair in args.Skip(4))
            {
                string name = pair.Substring(0, pair.IndexOf('=')), value = pair.Substring(pair.IndexOf('=') + 1);
                if (name.StartsWith("Param:"))
                    reportParameters.Add(new KeyValuePair<string, string>(name.Substring(6), value));
                else if (name == "Connection")
                    connection = value;
                else
                    Set(driver, parameters, name, value);
            }
            PrintResult result;
            if (args[1] == "test")
            {
                result = driver.Test(printer, reportPath);
            }
            else
            {
                byte[] file = reportPath.EndsWith(".rpt", StringComparison.OrdinalIgnoreCase) ? Encoding.UTF8.GetBytes(reportPath) : File.ReadAllBytes(reportPath);
                var report = new Report(reportPath, file);
                if (connection == null && reportParameters.Count == 0)
                    result = driver.Print(report, parameters, driver.DriverSettings);
                else
                    result = driver.Print(report, parameters, reportParameters, connection ?? string.Empty, driver.DriverSettings);
            }
            return Show(result);
        }

        // Prints each error, the PDF written, or OK; exits non-zero on errors.
        private static int Show(PrintResult result)
        {
            foreach (var error in result.Errors)
                Console.WriteLine("Error {0}: {1}", error.Key, error.Value);
            if (!string.IsNullOrEmpty(result.OutputFilePdf))
                Console.WriteLine("PDF: " + result.OutputFilePdf);
            if (result.Errors.Count == 0)
                Console.WriteLine("OK");
            return result.Errors.Count == 0 ? 0 : 1;
        }

        // As the host does with DriverFileName: the file as given, else beside this program.
        private static IDriver LoadDriver(string fileName)
        {
            string path = File.Exists(fileName) ? fileName : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            Type type = Assembly.LoadFrom(path).GetTypes().First(t => typeof(IDriver).IsAssignableFrom(t) && !t.IsAbstract);
            var driver = (IDriver)Activator.CreateInstance(type);
            driver.DriverFileName = Path.GetFullPath(path);
            return driver;
        }

        private static void Set(IDriver driver, RunParameters parameters, string name, string value)
        {
            PropertyInfo property = typeof(RunParameters).GetProperty(name);
            if (property != null)
            {
                property.SetValue(parameters, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                return;
            }
            IDriverProperty setting = driver.DriverSettings.FirstOrDefault(s => s.ParameterName == name);
            if (setting == null)
                driver.DriverSettings.Add(setting = new DriverProperty { ParameterName = name, ValueType = typeof(string) });
            setting.Value = Convert.ChangeType(value, setting.ValueType ?? typeof(string), CultureInfo.InvariantCulture);
        }
    }
}

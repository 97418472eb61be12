using CompuTec.LabelPrinting.Drivers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Xunit;

namespace DriverTests
{
    public class ProxyDriverTests
    {
        private const string Hub = "http://localhost:8090/";
        private const string ReportPath = @"C:\ProgramData\CylaLia\CT Label Printing\Reports\Labels\box.rpt";
        private readonly ProxyDriver.ZalviTix driver = new ProxyDriver.ZalviTix();

        private List<IDriverProperty> Settings(string hub, params IDriverProperty[] more)
        {
            driver.DriverSettings.First(s => s.ParameterName == "CTServiceLayer").Value = hub;
            return driver.DriverSettings.Concat(more).ToList();
        }

        private static Report BoxReport()
        {
            return new Report(ReportPath, Encoding.UTF8.GetBytes(ReportPath));
        }

        private static T Deserialize<T>(string output)
        {
            string xml = Regex.Match(output, "<" + typeof(T).Name + " .*?</" + typeof(T).Name + ">", RegexOptions.Singleline).Value;
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }

        [Fact]
        public void PrintSendsTheReportRelativeToItsReportsFolderAndTheParameters()
        {
            string output = ConsoleOutput.Of(() => driver.Print(BoxReport(), new RunParameters { PrinterCode = "LabelPrinter", StringPar1 = "abc", IntPar1 = 3 }, Settings(Hub)), out PrintResult result);

            Assert.Empty(result.Errors);
            Assert.StartsWith("[HUB " + Hub + "] Print on LabelPrinter\n", output);
            Assert.Equal(@"Labels\box.rpt", Encoding.UTF8.GetString(Deserialize<Report>(output).ReportFile));
            var parameters = Deserialize<RunParameters>(output);
            Assert.Equal("abc", parameters.StringPar1);
            Assert.Equal(3, parameters.IntPar1);
        }

        [Fact]
        public void PrintUsingPdfAsksTheHubToPrintTheFileFromTheWebAddress()
        {
            var pdf = new DriverProperty { ParameterName = "WebAddress", Value = "http://localhost:8090/pdf" };
            List<IDriverProperty> settings = Settings(Hub, pdf);
            settings.First(s => s.ParameterName == "PrintUsingPDF").Value = 1;
            var report = new Report("box.rpt", Encoding.UTF8.GetBytes(ReportPath));

            string output = ConsoleOutput.Of(() => driver.Print(report, new RunParameters { PrinterCode = "LabelPrinter" }, settings), out PrintResult result);

            Assert.Empty(result.Errors);
            Assert.Equal("[HUB " + Hub + "] Print PDF on LabelPrinter: box.rpt from http://localhost:8090/pdf\n", output);
        }

        [Fact]
        public void PrintWithAConnectionSendsTheReportParametersAndTheEncryptedConnection()
        {
            const string connection = "databaseName=SBODEMO;serverName=hana:30015;userName=SYSTEM;password=secret";
            var reportParameters = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("DocKey@", "5") };

            string output = ConsoleOutput.Of(() => driver.Print(BoxReport(), new RunParameters { PrinterCode = "LabelPrinter" }, reportParameters, connection, Settings(Hub)), out PrintResult result);

            Assert.Empty(result.Errors);
            Assert.Equal(@"Labels\box.rpt", Encoding.UTF8.GetString(Deserialize<Report>(output).ReportFile));
            string[] lines = output.Split('\n');
            int parameterLine = System.Array.IndexOf(lines, "Report item: DocKey@=5");
            Assert.True(parameterLine > 0);
            string encrypted = lines[parameterLine + 1].Substring("Report item: ".Length);
            Assert.NotEmpty(System.Convert.FromBase64String(encrypted));
            Assert.DoesNotContain("secret", output);
            Assert.StartsWith("Parameter item: ", lines[parameterLine + 2]);
        }

        [Fact]
        public void APathOutsideAReportsFolderIsSentAsItIs()
        {
            Func<Report> outside = () => new Report("box.rpt", Encoding.UTF8.GetBytes(@"Labels\box.rpt"));
            var empty = new List<KeyValuePair<string, string>>();

            string print = ConsoleOutput.Of(() => driver.Print(outside(), new RunParameters { PrinterCode = "LabelPrinter" }, Settings(Hub)), out PrintResult printResult);
            string withConnection = ConsoleOutput.Of(() => driver.Print(outside(), new RunParameters { PrinterCode = "LabelPrinter" }, empty, "", Settings(Hub)), out PrintResult withConnectionResult);

            Assert.Empty(printResult.Errors.Concat(withConnectionResult.Errors));
            foreach (string output in new[] { print, withConnection })
                Assert.Equal(@"Labels\box.rpt", Encoding.UTF8.GetString(Deserialize<Report>(output).ReportFile));
        }

        [Fact]
        public void TestSendsTheTestReportThroughTheHub()
        {
            driver.DriverSettings = Settings(Hub);

            string output = ConsoleOutput.Of(() => driver.Test("LabelPrinter", @"C:\ProgramData\CylaLia\CT Label Printing\Reports\Test.rpt"), out PrintResult result);

            Assert.Empty(result.Errors);
            Assert.StartsWith("[HUB " + Hub + "] Print on LabelPrinter\n", output);
            Assert.Equal("Test.rpt", Encoding.UTF8.GetString(Deserialize<Report>(output).ReportFile));
        }

        [Fact]
        public void EveryPrintReportsAHubThatIsNotConnected()
        {
            var empty = new List<KeyValuePair<string, string>>();
            driver.DriverSettings = Settings("None");

            string output = ConsoleOutput.Of(() => driver.Print(BoxReport(), new RunParameters(), driver.DriverSettings), out PrintResult print);
            output += ConsoleOutput.Of(() => driver.Print(BoxReport(), new RunParameters(), empty, "", driver.DriverSettings), out PrintResult withConnection);
            output += ConsoleOutput.Of(() => driver.PrintByPDF(BoxReport(), new RunParameters(), empty, ""), out PrintResult byPdf);
            output += ConsoleOutput.Of(() => driver.Test("LabelPrinter", ReportPath), out PrintResult test);

            Assert.Equal("", output);
            foreach (PrintResult result in new[] { print, withConnection, byPdf, test })
                Assert.Equal(new KeyValuePair<int, string>(100, "Not connected to HUB[None]"), Assert.Single(result.Errors));
        }

        [Fact]
        public void PrintByPdfSendsNothingWithoutAWebAddress()
        {
            driver.DriverSettings = Settings(Hub);
            var withAddress = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("WebAddress", "http://localhost:8090/pdf") };

            string without = ConsoleOutput.Of(() => driver.PrintByPDF(BoxReport(), new RunParameters { PrinterCode = "LabelPrinter" }, new List<KeyValuePair<string, string>>(), ""), out PrintResult result);
            string with = ConsoleOutput.Of(() => driver.PrintByPDF(new Report("box.rpt", new byte[0]), new RunParameters { PrinterCode = "LabelPrinter" }, withAddress, ""), out PrintResult _);

            Assert.Equal("", without);
            Assert.Equal(new KeyValuePair<int, string>(0, "No WebAddress"), Assert.Single(result.Errors));
            Assert.Equal("[HUB " + Hub + "] Print PDF on LabelPrinter: box.rpt from http://localhost:8090/pdf\n", with);
        }
    }
}

using CompuTec.LabelPrinting.Drivers;
using CrystalDecisions.Shared;
using CrystalDriver;
using SAPbobsCOM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace DriverTests
{
    public class CrystalDriverTests : IDisposable
    {
        private readonly CrystalDriver.CrystalDriver driver = new CrystalDriver.CrystalDriver();
        /// <summary>
        /// A new temporary folder for each test instance holds the templates and the SAP company
        /// folder; Dispose deletes it.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "crystal-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// A unique template code keeps one test's PDF names from colliding with another's in the
        /// shared report folder.
        /// </summary>
        private readonly string code = "T" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Paths under the host's report folder that Dispose removes, whether they turn out to be
        /// files or whole folders.
        /// </summary>
        private readonly List<string> outputs = new List<string>();

        public void Dispose()
        {
            Directory.Delete(dir, true);
            outputs.ForEach(o => { if (File.Exists(o)) File.Delete(o); else if (Directory.Exists(o)) Directory.Delete(o, true); });
        }

        private Report Template(string name, string text)
        {
            File.WriteAllText(Path.Combine(dir, name), text);
            // ReportFile carries the UTF-8 bytes of the template's path, not its content, as the
            // example host does for .rpt files.
            return new Report(name, Encoding.UTF8.GetBytes(Path.Combine(dir, name)));
        }

        // A SAP Business One company holding the report template INV20002.
        private CompanyService Sap(string template)
        {
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "RDOC")).FullName, "INV20002"), template);
            return new CompanyService(dir);
        }

        private string ReportDir(string name)
        {
            // FolderPaths.ReportDir lies outside the temporary folder, so each path is recorded
            // for Dispose, whether it serves as an expectation or only for cleanup.
            string path = Path.Combine(FolderPaths.ReportDir(driver.ShortDriverName), name);
            outputs.Add(path);
            return path;
        }

        [Fact]
        public void PrintPrintsEachCopyAndSavesAPdfOfEach()
        {
            Report report = Template("box.rpt", "Box {?StringPar1} x{?IntPar1} copy {?CCNo}");
            var parameters = new RunParameters { PrinterCode = "LabelPrinter", StringPar1 = "Gloves", IntPar1 = 12, TemplateCode = code, NoOfCopies = 2, StartFrom = 4 };

            string output = ConsoleOutput.Of(() => driver.Print(report, parameters, driver.DriverSettings), out PrintResult result);

            Assert.Empty(result.Errors);
            Assert.Equal("[LabelPrinter]\nBox Gloves x12 copy 5\n[LabelPrinter]\nBox Gloves x12 copy 6\n", output);
            // PDFs are named TemplateCode_0_<n>, with n counting copies from 1 regardless of
            // StartFrom: copies 5 and 6 go to _0_1 and _0_2, and OutputFilePdf names the last one.
            Assert.Equal("Box Gloves x12 copy 5", File.ReadAllText(ReportDir(code + "_0_1.pdf")));
            Assert.Equal("Box Gloves x12 copy 6", File.ReadAllText(ReportDir(code + "_0_2.pdf")));
            Assert.Equal(ReportDir(code + "_0_2.pdf"), result.OutputFilePdf);
        }

        [Fact]
        public void PrintWithoutAPrinterCodeStillSavesThePdf()
        {
            ConsoleOutput.Of(() => driver.Print(Template("box.rpt", "Box {?StringPar1}"), new RunParameters { StringPar1 = "Gloves", TemplateCode = code }, driver.DriverSettings), out PrintResult result);

            Assert.Empty(result.Errors);
            // With NoOfCopies left at 0, this overload still saves one PDF, numbered _0_1.
            Assert.Equal("Box Gloves", File.ReadAllText(ReportDir(code + "_0_1.pdf")));
        }

        [Theory]
        [InlineData("Default\\{0}", "{0}")]
        [InlineData("{0}/@StringPar1-@TemplateCode", "{0}/Gloves-BOX")]
        public void PdfPathsAreUnderTheReportFolderAndNonePrintsNothing(string setting, string folder)
        {
            // @Name tokens in OutputPathPDF take run parameter values, so
            // @StringPar1-@TemplateCode gives Gloves-BOX, and a Default\ prefix is expected to
            // leave just the report folder; the two-argument Print is expected to use these
            // changed DriverSettings.
            driver.DriverSettings.First(s => s.ParameterName == "OutputPathPDF").Value = string.Format(setting, code);
            // Registering the code folder lets Dispose remove it and everything written beneath
            // it.
            ReportDir(code);

            // Printer code None is expected to print nothing, while the PDF is still saved.
            string output = ConsoleOutput.Of(() => driver.Print(Template("box.rpt", "Box {?StringPar1}"), new RunParameters { PrinterCode = "None", StringPar1 = "Gloves", TemplateCode = "BOX" }), out PrintResult result);

            Assert.Empty(result.Errors);
            Assert.Equal("", output);
            Assert.Equal("Box Gloves", File.ReadAllText(Path.Combine(ReportDir(string.Format(folder, code)), "BOX_0_1.pdf")));
        }

        [Fact]
        public void PrintWithAConnectionLogsTheTablesOnAndSetsTheReportParameters()
        {
            Report report = Template("inv.rpt", "Invoice {?DocKey@} {OINV.DocNum} copy {?CCNo}");
            var reportParameters = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("DocKey@", "7") };
            var parameters = new RunParameters { PrinterCode = "LabelPrinter", TemplateCode = code };

            // The part of serverName before @ is dropped from the server the tables log on to, and
            // DocKey@ fills {?DocKey@}. Here zero copies give copy number 0 and a PDF named _0_0,
            // unlike the overload without a connection.
            string output = ConsoleOutput.Of(() => driver.Print(report, parameters, reportParameters, "databaseName=SBODEMO;serverName=NDB@hana:30015;userName=SYSTEM;password=pw", driver.DriverSettings), out PrintResult result);

            Assert.Empty(result.Errors);
            Assert.Equal("[LabelPrinter]\nInvoice 7 [OINV.DocNum: SBODEMO on hana:30015] copy 0\n", output);
            Assert.Equal(ReportDir(code + "_0_0.pdf"), result.OutputFilePdf);
        }

        [Fact]
        public void AReportWithATableFailsOnLogonWithoutAConnection()
        {
            Report report = Template("inv.rpt", "Invoice {?IntPar1} {OINV.DocNum}");

            string output = ConsoleOutput.Of(() => driver.Print(report, new RunParameters { PrinterCode = "LabelPrinter", TemplateCode = code }), out PrintResult result);

            Assert.Equal("", output);
            // The logon failure is expected under error codes 1 and 2, and nothing reaches the
            // printer.
            Assert.Equal(new[] { 1, 2 }, result.Errors.Select(e => e.Key));
            Assert.All(result.Errors, e => Assert.Equal("Database logon failed", e.Value));
        }

        [Fact]
        public void TestPrintsTheShippedLayout()
        {
            string layout = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, driver.TestReportFile);

            string output = ConsoleOutput.Of(() => driver.Test("LabelPrinter", layout), out PrintResult result);

            Assert.Empty(result.Errors);
            Assert.StartsWith("[LabelPrinter]\nCT Label Printing - Crystal test layout\nStringPar1 StringPar2\n22 11\n", output);
        }

        [Fact]
        public void PrintTestReportPrintsTheTemplateFromSap()
        {
            CompanyService companyService = Sap("Invoice {?DocKey@} {OINV.DocNum}");

            string output = ConsoleOutput.Of(() => driver.PrintTestReport("LabelPrinter", companyService, "SBODEMO", "hana:30015", "SYSTEM", "pw", ""), out PrintResult result);
            // This call's PDF path is not predicted, so it is taken from the result for Dispose.
            outputs.Add(result.OutputFilePdf);

            Assert.Empty(result.Errors);
            // {?DocKey@} is expected to be 1 here, a value the test does not pass.
            Assert.Equal("[LabelPrinter]\nInvoice 1 [OINV.DocNum: SBODEMO on hana:30015]\n", output);
        }

        [Fact]
        public void GetFileWritesTheTemplateFromSapAndAnswersFalseForAMissingCode()
        {
            CompanyService companyService = Sap("Invoice {?DocKey@}");

            Assert.True(driver.GetFile("INV20002", Path.Combine(dir, "inv.rpt"), companyService));
            Assert.Equal("Invoice {?DocKey@}", File.ReadAllText(Path.Combine(dir, "inv.rpt")));
            Assert.False(driver.GetFile("INV99999", Path.Combine(dir, "missing.rpt"), companyService));
            Assert.False(File.Exists(Path.Combine(dir, "missing.rpt")));
        }

        [Fact]
        public void ADocumentTypeReportLogsOnWithTheUserFromTheAppSettings()
        {
            string filename = Path.Combine(dir, "inv.rpt");
            File.WriteAllText(filename, "Invoice {?DocKey@} {OINV.DocNum}");

            // The test passes no logon user or password; it expects B1READER and pw on the first
            // table of the loaded report.
            ConnectionInfo logon = BlobManager2.GetReportDocument("INV", "7", ref filename).Database.Tables[0].LogOnInfo.ConnectionInfo;

            Assert.Equal("B1READER", logon.UserID);
            Assert.Equal("pw", logon.Password);
        }

        [Fact]
        public void AnOdbcReportLogsTheTablesOnWithTheProxyConnectionStringOrTheOneInCrystalDat()
        {
            // The QE_DatabaseType line is not expected in the printed text.
            Report report = Template("inv.rpt", "QE_DatabaseType=ODBC (RDO)\nInvoice {?DocKey@} {OINV.DocNum}");
            var reportParameters = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("DocKey@", "7") };
            string crystalDat = Path.Combine(FolderPaths.DataDir, "Config", "crystal.dat");
            Func<string> print = () => ConsoleOutput.Of(() => driver.Print(report, new RunParameters { PrinterCode = "LabelPrinter", TemplateCode = code }, reportParameters, "databaseName=SBODEMO;serverName=NDB1@hana:30015;userName=SYSTEM;password=pw", driver.DriverSettings), out PrintResult _);
            // Both calls discard their results, so the PDFs they are expected to leave are
            // recorded here for Dispose.
            ReportDir(code + "_0_0.pdf");
            ReportDir(code + "_0_0_0.pdf");

            // Without crystal.dat, the tables log on with a connection string built from the proxy
            // values: SERVERNODE from after the @, DATABASENAME NDB1 from before it.
            Assert.Equal("[LabelPrinter]\nInvoice 7 [OINV.DocNum: SBODEMO on DRIVER={B1CRHPROXY};SERVERNODE=hana:30015;DATABASE=SBODEMO;DATABASENAME=NDB1]\n", print());
            Directory.CreateDirectory(Path.GetDirectoryName(crystalDat));
            // A DSN line in crystal.dat is expected to replace that connection string; the file
            // lies in the shared data folder, so it is deleted afterwards.
            File.WriteAllText(crystalDat, "DSN=HANA_B1\n");
            try
            {
                Assert.Equal("[LabelPrinter]\nInvoice 7 [OINV.DocNum: SBODEMO on DSN=HANA_B1]\n", print());
            }
            finally
            {
                File.Delete(crystalDat);
            }
        }
    }
}

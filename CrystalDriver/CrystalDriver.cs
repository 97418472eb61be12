/*
 * Implements the Crystal Reports label-printing driver. Every Print overload ends in one of two
 * PrintDocument methods. These print the requested number of copies through ReportManager and,
 * when the SaveAsPdf setting is "1", also export each copy to a PDF file. Overloads that take a
 * property list replace the instance's settings first, because PrintDocument reads them. The
 * connection-string overload turns the string into a BlobManager2.Conf and gets a ReportDocument
 * back, while the Report overload loads the document itself. PDF paths come from the OutputPathPDF
 * setting or this driver's default folder, and prints to one printer code are serialized through a
 * static lock table.
 */
using NLog;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CompuTec.LabelPrinting.Drivers;
using SAPbobsCOM;
using System.Runtime.InteropServices;
using System.IO;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;
using System.Threading;

namespace CrystalDriver {
    public class CrystalDriver:IDriver {
        /// <summary>
        /// Static, so every driver instance writes to the same "CrystalLogger" logger.
        /// </summary>
        public static NLog.Logger logger = NLog.LogManager.GetLogger("CrystalLogger");

        /// <summary>
        /// Backing store for DriverSettings. Both PrintDocument overloads and
        /// GetOutputPathPDFFromProperties read it. The settings-taking Print overloads and Test
        /// replace it wholesale, so the last caller's settings win on a shared instance.
        /// </summary>
        private List<IDriverProperty> driverSettings;

        public string TestReportFile { get; set; }

        public string ShortDriverName { get; set; }

        public string DriverName { get; set; }

        public string DriverFileName { get; set; }

        public List<IDriverProperty> DriverSettings {
            get { return driverSettings; }
            set { driverSettings = value; }
        }

        //Constructor
        public CrystalDriver() {
            logger.Trace("Init - Crystal Driver");
            TestReportFile = "LabelPrintingAyCrystalLayout.rpt";
            // GetDefaultOutputPathPDF passes this short name to FolderPaths.ReportDir, so changing
            // it moves the default PDF folder.
            ShortDriverName = "Crystal";
            DriverName = "CrystalDriver";
            DriverSettings = new List<IDriverProperty>();
            InitializeProperties();
        }

        //Add Driver Settings
        private void InitializeProperties() {
            // Display list for the SaveAsPdf choice; its keys "0" and "1" are the strings
            // PrintDocument compares against Value.ToString().
            List<KeyValuePair<string, string>> SaveToPdfDefinition = new List<KeyValuePair<string, string>>();
            SaveToPdfDefinition.Add(new KeyValuePair<string, string>("0", "False")); SaveToPdfDefinition.Add(new KeyValuePair<string, string>("1", "True"));

            // Default Value 1 means PDF export is on unless the caller's settings say otherwise.
            DriverSettings.Add(new DriverProperty() { ParameterName = "SaveAsPdf", Description = "Save the file to pdf format", ValueType = typeof(int), Value = 1, ItemSourceType = typeof(List<KeyValuePair<string, string>>), ItemSourceValue = SaveToPdfDefinition });
            DriverSettings.Add(new DriverProperty() { ParameterName = "PhysicalName", Description = "Printer Physical Name", ValueType = typeof(string), Value = "None", ItemSourceType = typeof(List<KeyValuePair<string, string>>) });
            // "Default" makes GetOutPutPathPDF return the driver's default folder unchanged.
            DriverSettings.Add(new DriverProperty() { ParameterName = "OutputPathPDF", Description = "Output Path PDF", ValueType = typeof(string), Value = "Default", ItemSourceType = typeof(string) });
        }

        public PrintResult Print(Report report, RunParameters parameters) {
            return PrintDocument(report, parameters);
        }

        // Print with settings
        public PrintResult Print(Report report, RunParameters parameters, IList<IDriverProperty> dpList) {
            // Copies the caller's list into a new list, so later changes to dpList do not reach
            // this driver; a null dpList throws before printing starts.
            DriverSettings = new List<IDriverProperty>(dpList);
            return Print(report, parameters);
        }

        // Print with connection
        public PrintResult Print(Report report, RunParameters parameters, List<KeyValuePair<string, string>> repParameters, string connection) {

            //From ConnectionString to Dictionary
            Dictionary<string, string> connDictionary = DictionaryBuilder.BuildDictFromString(connection);
            // The raw report bytes are decoded as UTF-8 and handed by ref to
            // BlobManager2.GetReportDocument, which may change the string.
            string blobdata = Encoding.UTF8.GetString(report.ReportFile);
            logger.Trace("ReportName from Report model: " + report.ReportName);
            logger.Trace("ReportFile from Report File: " + report.ReportFile?.ToString());

            // From Dictionary to SQLConnector Conf class
            string company; connDictionary.TryGetValue("databaseName", out company);
            // TryGetValue leaves any key missing from the connection string as null in the Conf.
            string server; connDictionary.TryGetValue("serverName", out server);
            string username; connDictionary.TryGetValue("userName", out username);
            string pass; connDictionary.TryGetValue("password", out pass);
            string ndbname; connDictionary.TryGetValue("NDBName", out ndbname);

            // Distinguish NDB db:
            if (string.IsNullOrEmpty(ndbname)) {
                // Splits a server written as "name@host" when no NDBName was given: "NDB1@sql01"
                // gives ndbname "NDB1" and server "sql01". An "@" at index 0 is not split.
                int indxNDB = server.IndexOf("@");
                if (indxNDB > 0) {
                    ndbname = server.Substring(0, indxNDB);
                    server = server.Substring(indxNDB + 1);
                    logger.Trace("Detected NDB");
                }
            }

            BlobManager2.Conf cnf = new BlobManager2.Conf {
                Company = company,
                SQLServer = server,
                SQLUserName = username,
                SQLPassword = pass,
                NDBName = ndbname
            };

            // The returned document is passed to PrintDocument(ReportDocument, …), which closes
            // and disposes it.
            var doc = BlobManager2.GetReportDocument(ref blobdata, cnf, repParameters);

            logger.Trace("Print document");
            return PrintDocument(doc, parameters);
        }

        // Print a test report taken from SAP
        public PrintResult PrintTestReport(string printer, CompanyService companyService, string company, string sqlServer, string sqlUserName, string sqlPassword, string NDBName, string reportType = "INV20002") {
            // Fetches the report of the given type (default "INV20002") through BlobManager2 and
            // prints it with only PrinterCode set. NoOfCopies is therefore 0, which PrintDocument
            // turns into one copy; the current DriverSettings still decide PDF export.
            logger.Trace($"Start getting Report from SAP: {reportType} ");
            BlobManager2.TestResult testResult = BlobManager2.GetReportToTest(companyService, company, sqlServer, sqlUserName, sqlPassword, NDBName, reportType);
            logger.Trace($"End getting Report from SAP: {reportType}, filename {testResult.fileName} ");
            logger.Trace("Print test report document");
            return PrintDocument(testResult.doc, new RunParameters { PrinterCode = printer });
        }

        private string GetOutPutPathPDF(RunParameters parameters, string reportName) {
            // An empty value, "Default" or "Custom" returns the default folder as is, with no
            // placeholder replacement and no directory creation.
            string resultPath = GetOutputPathPDFFromProperties();

            if ( string.IsNullOrEmpty(resultPath) || resultPath.Equals("Default", StringComparison.InvariantCultureIgnoreCase) || resultPath.Equals("Custom", StringComparison.InvariantCultureIgnoreCase) ) {
                return GetDefaultOutputPathPDF();

            } else {
                // Try to determine user intent from default folder in settings
                if ( resultPath.StartsWith("Default", System.StringComparison.InvariantCultureIgnoreCase) ) {
                    // Substring(8) drops "Default" plus the one character after it, so
                    // "Default\Labels" becomes the default folder followed by "Labels".
                    resultPath = GetDefaultOutputPathPDF() + resultPath.Substring(8);

                } else if ( !resultPath.Contains(":\\") && !resultPath.StartsWith("\\") ) {
                    // A value with neither a drive ("X:\") nor a leading backslash counts as
                    // relative and is appended to the default folder.
                    resultPath = GetDefaultOutputPathPDF()+resultPath;
                }
                OutputTools outputTools = new OutputTools();
                // OutputTools handles the "@"-prefixed placeholders first; "@ReportName" is then
                // replaced with the template code or report name the caller passed.
                outputTools.PrepareOutputFileName(ref resultPath, parameters, "@");
                resultPath = resultPath.Replace("@ReportName", reportName);
                try {
                    string fileDirectory = Path.GetDirectoryName(resultPath);
                    if ( !Directory.Exists(fileDirectory) ) {
                        logger.Trace("Create report directory: " + fileDirectory);
                        Directory.CreateDirectory(Path.GetDirectoryName(resultPath));
                    }
                    // A path not ending in ".pdf" is treated as a folder and created itself; a
                    // ".pdf" path only gets its parent folder.
                    if ( !resultPath.EndsWith(".pdf", System.StringComparison.InvariantCultureIgnoreCase) )
                        if ( !Directory.Exists(resultPath) ) {
                            logger.Trace("Create report directory: " + resultPath);
                            Directory.CreateDirectory(resultPath);
                        }
                } catch ( Exception e ) {
                    // Directory errors are only logged, and the path is still returned; any
                    // failure then surfaces later as a PDF export error.
                    logger.Trace("Canot create report directory: " + e.Message + e.StackTrace);
                }
                return resultPath;
            }
        }

        /// <summary>
        /// Returns the OutputPathPDF setting when its Value is a string, otherwise "Default". If
        /// the lookup throws, for example when a setting has a null ParameterName, the empty
        /// initial value is returned. GetOutPutPathPDF treats that empty value as the default
        /// folder too.
        /// </summary>
        private string GetOutputPathPDFFromProperties() {
            string outputPathPDF = string.Empty;
            try {
                IDriverProperty driverPropertyOutPutToPDF = driverSettings.FirstOrDefault(c => c.ParameterName.Equals("OutputPathPDF", StringComparison.InvariantCultureIgnoreCase));
                if ( driverPropertyOutPutToPDF != null && driverPropertyOutPutToPDF.Value != null && driverPropertyOutPutToPDF.Value is string ) {

                    outputPathPDF = (string)driverPropertyOutPutToPDF.Value;
                }
                if ( string.IsNullOrEmpty(outputPathPDF) )
                    outputPathPDF = "Default";
            } catch ( Exception e ) {
                logger.Error("Output path to PDF: " + outputPathPDF + e.Message + e.InnerException + e.StackTrace);
            }
            logger.Trace("Output path to PDF: " + outputPathPDF);
            return outputPathPDF;
        }

        private string GetDefaultOutputPathPDF() {
            string outputPathPDF = FolderPaths.ReportDir(this.ShortDriverName);
            logger.Trace("Default outut path to PDF: " + outputPathPDF);
            return outputPathPDF;
        }

        /// <summary>
        /// Prints a ready document, used by the connection and test-report paths. Copies are
        /// numbered from 0 here: StartFrom + 0 for the first copy. The document is closed and
        /// disposed in the finally block, so the caller must not use it afterwards. The PrintResult
        /// error codes are 1 for a failed print, 2 for a failed PDF export and 3 for anything else.
        /// </summary>
        public PrintResult PrintDocument(ReportDocument rm, RunParameters parameters) {
            logger.Trace("Print Document Operation Print with 2 parameters (ReportDocument, RunParameters)");
            var result = new PrintResult();

            try {
                string OutputFilePdf = string.Empty;
                // NoOfCopies 0 becomes one copy; a negative count runs the loop zero times.
                int noOfCopies = parameters.NoOfCopies == 0 ? 1 : parameters.NoOfCopies;
                logger.Trace("Number of copies: " + noOfCopies.ToString());
                //Read Driver Setting
                var srchSaveAsPdf = driverSettings.Where(c => c.ParameterName == "SaveAsPdf").FirstOrDefault(); //Search SavePdf
                bool SaveAsPdf = false;
                string pathToOutputPDF = string.Empty;
                try {
                    // A missing SaveAsPdf setting throws here, is swallowed, and leaves PDF export
                    // off.
                    SaveAsPdf = srchSaveAsPdf.Value != null && srchSaveAsPdf.Value.ToString() == "1";
                } catch ( Exception ) {
                }

                if (SaveAsPdf) {
                    // In this overload the template code stands in for @ReportName in the output
                    // path.
                    pathToOutputPDF = GetOutPutPathPDF(parameters, parameters.TemplateCode);
                }

                // Printing and PDF export of one copy have separate try blocks, so a failed print
                // still attempts the export and one failed copy does not stop the next.
                for ( int loop = 0; loop < noOfCopies; loop++ ) {
                    try {
                        logger.Trace($"Use Report Manager to print a document.");
                        ReportManager.PrintReportDocument(rm, parameters, OutputFilePdf, parameters.StartFrom + loop);
                        logger.Trace($"Print succeeded.");
                    } catch ( Exception e ) {
                        // Apostrophes in the print error message are replaced with "//" before
                        // being recorded; the log keeps the original text.
                        var msg = e.Message.Replace("'", "//");
                        result.AddError(1, msg);
                        logger.Error("Error Spotted. Message = " + e.Message);
                        if ( e.InnerException != null ) {
                            logger.Error("InnerEx: " + e.InnerException.Message);
                        }
                    }
                    try {
                        if ( SaveAsPdf ) {
                            string fileOutput = GetFullFileNameForPDF(parameters, pathToOutputPDF, loop);
                            fileOutput = AddCCNoIfFileExists(loop, fileOutput);

                            logger.Trace("Save as Pdf ? Yes. Loc: " + fileOutput);
                            rm.ExportToDisk(ExportFormatType.PortableDocFormat, fileOutput);
                            // Each successful export overwrites OutputFilePdf, so the result holds
                            // only the last copy's file.
                            result.OutputFilePdf = fileOutput;
                        } else {
                            logger.Trace("Save as Pdf ? No");
                        }
                    } catch ( Exception e ) {
                        result.AddError(2, e.Message);
                        logger.Error("Error Spotted. Message = " + e.Message + Environment.NewLine);
                    }
                }
            } catch ( Exception e ) {
                result.AddError(3, e.Message);
                logger.Error("Error spotted. Message: " + e.Message + Environment.NewLine);
            } finally {

                if ( rm != null ) {
                    try {
                        // Waits 800 ms after all copies before closing and disposing; a close
                        // failure is only logged and does not change the result.
                        System.Threading.Thread.Sleep(800);
                        rm.Close();
                        rm.Dispose();
                    } catch ( Exception e ) {
                        logger.Error("Error spotted finally. Message: " + e.Message + Environment.NewLine);
                    }
                }

            }
            return result;
        }

        private static string GetFullFileNameForPDF(RunParameters parameters, string pathToOutputPDF, int loop) {
            string fileOutput;
            if ( Directory.Exists(pathToOutputPDF) ||
                Path.GetExtension(pathToOutputPDF).Equals("PDF", System.StringComparison.InvariantCultureIgnoreCase) ) {
                string loopStr = string.Format("_{0}_{1}", parameters.RequestId, loop);
                fileOutput = Path.Combine(pathToOutputPDF, parameters.TemplateCode + loopStr + ".pdf");
            } else

                fileOutput = pathToOutputPDF.Replace("@CCNo", loop.ToString());
            return fileOutput;
        }

        /// <summary>
        /// Loads and prints a Report, used by the plain Print overload and by Test. Unlike the
        /// other overload, copies are numbered from 1. The decoded bytes are given to rm.Load as
        /// the report's file name, and the same string is passed to ReportManager.
        /// </summary>
        public PrintResult PrintDocument(Report report, RunParameters parameters) {
            logger.Trace("Operation Print with 2 parameters");
            var result = new PrintResult();
            ReportDocument rm = new ReportDocument();

            try {
                string blobdata = Encoding.UTF8.GetString(report.ReportFile);
                logger.Trace("ReportName from Report model: " + report.ReportName);
                logger.Trace("ReportFile from Report File: " + report.ReportFile?.ToString());
                logger.Trace("Blobdata: " + blobdata);
                int noOfCopies = parameters.NoOfCopies == 0 ? 1 : parameters.NoOfCopies;
                logger.Trace("Number of copies: " + noOfCopies.ToString());
                //Read Driver Setting
                var srchSaveAsPdf = driverSettings.Where(c => c.ParameterName == "SaveAsPdf").FirstOrDefault(); //Search SavePdf
                // Only a present setting whose value prints as "1" turns PDF export on; Test's
                // settings have no SaveAsPdf entry, so its runs never export.
                bool SaveAsPdf = srchSaveAsPdf != null && srchSaveAsPdf.Value.ToString() == "1";
                // The report name without extension feeds @ReportName: "Label.rpt" gives "Label".
                string OutputFilePDFName = Path.GetFileNameWithoutExtension(report.ReportName);
                string pathToOutputPDF = string.Empty;
                if (SaveAsPdf) {
                    pathToOutputPDF = GetOutPutPathPDF(parameters, OutputFilePDFName);
                }


                rm.Load(blobdata);
                // One lock object per printer code, with a null code sharing the "" key. Copies
                // for the same printer run one batch at a time across all instances, while
                // different printers proceed in parallel.
                object _lock = _locks.GetOrAdd(parameters.PrinterCode ?? string.Empty, _ => new object());
                lock ( _lock )

                    for ( int loop = 1; loop <= noOfCopies; loop++ ) {
                        try {
                            logger.Trace($"Use Report Manager to print a document.");
                            bool RMResult = ReportManager
                                .PrintReportDocument(rm, parameters, blobdata, parameters.StartFrom + loop);
                            if ( RMResult )
                                logger.Trace($"Print succeeded.");
                            else logger.Trace($"Print unsucceeded.");
                            // With more than one copy, each print is followed by a 600 ms pause,
                            // still inside the printer lock.
                            if ( noOfCopies > 1 )
                                System.Threading.Thread.Sleep(600);

                        } catch ( Exception e ) {
                            result.AddError(1, e.Message);
                            logger.Error("Error Spotted. Message = " + e.Message);
                            if ( e.InnerException != null ) {
                                logger.Error("InnerEx: " + e.InnerException.Message);
                            }
                        }
                        try {
                            if ( SaveAsPdf ) {
                                string fileOutput = GetFullFileNameForPDF(parameters, pathToOutputPDF, loop);
                                fileOutput = AddCCNoIfFileExists(loop, fileOutput);

                                logger.Trace("Save as Pdf ? Yes. Loc: " + fileOutput);
                                rm.ExportToDisk(ExportFormatType.PortableDocFormat, fileOutput);
                                result.OutputFilePdf = fileOutput;

                            } else {
                                logger.Trace("Save as Pdf ? No");
                            }
                        } catch ( Exception e ) {
                            result.AddError(2, e.Message);
                            logger.Error("Error Spotted. Message = " + e.Message + Environment.NewLine);
                        }
                    }

            } catch ( Exception e ) {
                result.AddError(3, e.Message);
                logger.Error("Error spotted. Message: " + e.Message + Environment.NewLine);
            } finally {

                if ( rm != null ) {
                    try {
                        System.Threading.Thread.Sleep(800);
                        rm.Close();
                        rm.Dispose();
                    } catch ( Exception e ) {
                        logger.Error("Error spotted finally. Message: " + e.Message + Environment.NewLine);
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// pdf: 
        ///   -o check if directory
        ///     -y -check if out file exists
        ///       -y -add n
        /// </summary>
        /// <param name="ccno"></param>
        /// <param name="fileOutput"></param>
        /// <returns></returns>
        private static string AddCCNoIfFileExists(int ccno, string fileOutput) {
            // Tries one alternative name only: an existing "C:\out\LBL.pdf" with ccno 2 becomes
            // "C:\out\LBL_2.pdf", which is not checked again.
            if ( File.Exists(fileOutput) ) {
                var sDir = Path.GetDirectoryName(fileOutput);
                var sFile = Path.GetFileNameWithoutExtension(fileOutput);
                var sOut = Path.Combine(sDir, sFile);
                var sCCNo = string.Format("_{0}", ccno);
                fileOutput = sOut + sCCNo + ".pdf";
            }
            return fileOutput;
        }

        /// <summary>
        /// Static and only ever added to, so one entry stays for each printer code seen during the
        /// process lifetime.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> _locks = new ConcurrentDictionary<string, object>();

        public PrintResult Test(string printercode, string reportpath) {

            logger.Trace("Operation Test");


            //Set Driver Setting
            DriverSettings = new List<IDriverProperty>();
            // Replaces all settings with just PrintToFile, which drops SaveAsPdf and OutputPathPDF
            // for this and later prints on the instance.
            DriverSettings.Add(new DriverProperty { ParameterCode = "PrintToFile", ParameterName = "PrintToFile", Description = "Print report to file", Value = "True", ValueType = typeof(bool) });

            //Create our Running Sim
            var param = new RunParameters();
            param.StringPar1 = "StringPar1";
            param.StringPar2 = "StringPar2";
            param.IntPar1 = 22;
            param.IntPar2 = 11;
            param.DatePar1 = DateTime.Today;
            param.PrinterCode = printercode;

            //Create our Fake Report
            var rep = new Report("CrystalTest", Encoding.ASCII.GetBytes(reportpath));

            //Call Operation Print with 3 parameters
            return Print(rep, param, DriverSettings);
        }

        // Print with connection with settings
        public PrintResult Print(Report report, RunParameters parameters, List<KeyValuePair<string, string>> repParameters, string connection, IList<IDriverProperty> dpList) {
            // Copies the settings first so the connection-based print and PrintDocument read them.
            DriverSettings = new List<IDriverProperty>(dpList);
            return Print(report, parameters, repParameters, connection);
        }

        //test method
        public string GetTestString() {
            return "OK";
        }

        /// <summary>
        /// Delegates to BlobManager, not BlobManager2, and returns its result unchanged.
        /// </summary>
        public bool GetFile(string ReportCode, string FileName, CompanyService companyService) {
            return BlobManager.GetFile(ReportCode, FileName, companyService);
        }
    }
}

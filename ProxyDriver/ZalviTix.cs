/*
 * Acts as a label printing driver that forwards print jobs to a remote print hub through a proxy
 * connector, rather than printing locally. The constructor seeds the settings list with defaults.
 * Each Print overload reads the hub address and the PDF flag from those settings, checks that the
 * hub connection is up, then takes one of two paths. The normal path trims the report path below
 * its Reports folder, serializes the report and run parameters to XML and sends them to the hub.
 * The PDF path only tells the hub which web address and file name to print. Overloads that take a
 * driver property list replace the stored settings before delegating, so later calls see those
 * settings too.
 */
using CompuTec.LabelPrinting.Drivers;
using CylaLia.LabelsService.ProxyConnector;
using ZalviTix;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace ProxyDriver
{
    public class ZalviTix : IDriver
    {


        /// <summary>
        /// Named logger, so every instance writes to the same NLog logger; traces follow each step
        /// of path trimming and the hub calls.
        /// </summary>
        protected NLog.Logger logger = NLog.LogManager.GetLogger("ProxyLogger");

        public string TestReportFile
        {
            get;
            set;
        }

        public string ShortDriverName
        {
            get;
            set;
        }

        public string DriverName
        {
            get;
            set;
        }

        public string DriverFileName
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set Driver Settings List.
        /// </summary>
        public List<IDriverProperty> DriverSettings
        {
            get;
            set;
        }


        /// <summary>
        /// Seeds the three settings that the Print methods read by name: the hub address, the
        /// printer name and the PDF flag. They start as "None" or 0, so PDF printing stays off
        /// until PrintUsingPDF is set to 1.
        /// </summary>
        public ZalviTix()
        {
            logger.Trace("Initializing Gateway Printer");
            this.ShortDriverName = "CT Gateway";
            this.DriverName = "ZalviTix";
            this.DriverSettings = new List<IDriverProperty>();
            DriverSettings.Add(new DriverProperty()
            {
                ParameterName = "CTServiceLayer",
                Description = "CylaLia ServiceLayer address",
                ValueType = typeof(string),
                Value = "None",
                ItemSourceType = typeof(string)
            });


            DriverSettings.Add(new DriverProperty()
            {
                ParameterName = "PrinterName",
                Description = "Printer Name",
                ValueType = typeof(string),
                Value = "None",
                ItemSourceType = typeof(List<KeyValuePair<string, string>>)
            });

            // Choices offered for PrintUsingPDF. Print compares the setting's value as text
            // against "1", so only the key "1" turns PDF printing on.
            List<KeyValuePair<string, string>> isval = new List<KeyValuePair<string, string>>();
            isval.Add(new KeyValuePair<string, string>("0", "False"));
            isval.Add(new KeyValuePair<string, string>("1", "True"));

            DriverSettings.Add(new DriverProperty()
            {
                ParameterName = "PrintUsingPDF",
                Description = "Print Using PDF",
                ValueType = typeof(int),
                Value = 0,
                ItemSourceType = typeof(List<KeyValuePair<string, string>>),
                ItemSourceValue = isval
            });
        }




        /// <summary>
        /// Serializes with the runtime type, so a subclass of Report is written with its own
        /// members; the whole XML document comes back as one string.
        /// </summary>
        public static string DataReportSerialize(Report report)
        {
            StringWriter sw = new StringWriter();
            XmlSerializer xmlSerializer = new XmlSerializer(report.GetType());
            xmlSerializer.Serialize(sw, report);
            return sw.ToString();
        }

        /// <summary>
        /// Same XML serialization as DataReportSerialize, applied to the run parameters that travel
        /// alongside the report.
        /// </summary>
        public static string DataRunParametersSerialize(RunParameters parameters)
        {
            StringWriter sw = new StringWriter();
            XmlSerializer xmlSerializer = new XmlSerializer(parameters.GetType());
            xmlSerializer.Serialize(sw, parameters);
            return sw.ToString();
        }

        public PrintResult Print(Report report, RunParameters parameters)
        {
            PrintResult printResult = new PrintResult();

            // First throws if no CTServiceLayer setting exists. This happens outside any try, so
            // the exception reaches the caller instead of becoming a PrintResult error. This name
            // match ignores case, while the PrintUsingPDF lookup below is exact.
            IDriverProperty isServiceLayer = this.DriverSettings.Where(x => x.ParameterName.Equals("CTServiceLayer", StringComparison.CurrentCultureIgnoreCase)).First();
            IDriverProperty isPdfPrintDriverProperty = this.DriverSettings.Where(x => x.ParameterName.Equals("PrintUsingPDF")).FirstOrDefault();
            // The value is compared as text: the default int 0 gives "0" and keeps the normal
            // path, and a missing setting also means normal printing.
            bool isPdfPrint = isPdfPrintDriverProperty != null && isPdfPrintDriverProperty.Value.ToString() == "1";
            ILabelsProxyConnector labelsConnector = ProxyManager.Manager.GetConnection(isServiceLayer.Value);

            // Error code 100 marks a hub that is not connected, and both print paths are skipped.
            if (!labelsConnector.IsConnected)
            {
                printResult.AddError(100, string.Format("Not connected to HUB[{0}]", labelsConnector.Address));
                return printResult;
            }

            if (isPdfPrint)
            {
                List<KeyValuePair<string, string>> pdfParameters = new List<KeyValuePair<string, string>>();
                // The default settings have no WebAddress entry. Unless the caller's settings add
                // one, the list stays empty and the gateway path returns a "No WebAddress" error.
                IDriverProperty address = this.DriverSettings.Where(k => k.ParameterName == "WebAddress").FirstOrDefault();
                if (address != null)
                {
                    pdfParameters.Add(new KeyValuePair<string, string>("WebAddress", address.Value));
                }
                // An empty connection is passed because this overload has none.
                return PrintReportByAPIGateway(report, parameters, pdfParameters, string.Empty, printResult, labelsConnector);
            }
            else
            {
                return PrintNormal(report, parameters, printResult, labelsConnector);
            }
        }
        private PrintResult PrintNormal(Report report, RunParameters parameters, PrintResult printResult, ILabelsProxyConnector labelsConnector)
        {
            try
            {
                // ReportFile holds the report path as UTF-8 bytes, not file contents. Everything
                // after the first \Reports\ is kept, e.g. C:\App\Reports\Labels\a.rpt becomes
                // Labels\a.rpt; a path without that folder is kept whole.
                string origPath = System.Text.Encoding.UTF8.GetString(report.ReportFile);
                logger.Trace("Report file " + origPath);
                string keyword = "\\Reports\\";
                int posRep = origPath.IndexOf(keyword);
                logger.Trace("posRep=" + posRep.ToString());
                string reportFileRelativePath = posRep < 0 ? origPath : origPath.Substring(posRep + keyword.Length);
                logger.Trace("reportFileRelativePath=" + reportFileRelativePath);
                // Writes the trimmed path back into the caller's Report, so that object stays
                // changed after the call.
                report.ReportFile = System.Text.Encoding.UTF8.GetBytes(reportFileRelativePath);

                var rb = DataReportSerialize(report);
                var rp = DataRunParametersSerialize(parameters);
                // The hub receives one serialized report and one serialized parameter set,
                // addressed by printer code.
                labelsConnector.Print(parameters.PrinterCode, new List<string> { rb }, new List<string> { rp });

                logger.Trace("Print Gateway succeeded.");
                return printResult.OK;
            }
            catch (Exception ex)
            {
                logger.Error("Error while executing the print method. Message = " + ex.Message);
                // Any failure in trimming, serializing or sending becomes error code 0 carrying
                // the exception message, instead of propagating.
                printResult.AddError(0, ex.Message);
                return printResult;
            }
        }

        public PrintResult Print(Report report, RunParameters parameters, IList<IDriverProperty> dp)
        {
            // Copies dp into a new list that remains this instance's settings for later calls; a
            // null dp makes the List constructor throw.
            this.DriverSettings = new List<IDriverProperty>(dp);
            return this.Print(report, parameters);
        }

        public PrintResult Test(string printercode, string reportpath)
        {
            logger.Trace("Executing Test Print Method");
            PrintResult printResult = new PrintResult();
            try
            {
                // The path serves both as the report name and, UTF-8 encoded, as the report file
                // bytes, matching what PrintNormal decodes. Errors from looking up the hub address
                // surface here and are caught below.
                printResult = Print(new Report(reportpath, Encoding.UTF8.GetBytes(reportpath)), new RunParameters { PrinterCode = printercode });
                logger.Trace("Test Print succeeded");
                return printResult.OK;
            }
            catch (Exception ex)
            {
                logger.Error("Error while executing the test print method. Message = " + ex.Message);
                printResult.AddError(0, ex.Message);
                return printResult;
            }
        }


        private void ReplaceBlobStringWithCopyNo(ref string blobstring, int copyNo)
        {
            // Replaces every occurrence of the token CCNo, e.g. copy number 3 turns "Copy CCNo"
            // into "Copy 3".
            blobstring = blobstring.Replace(@"CCNo", copyNo.ToString());
        }


        /// <summary>
        /// Always takes the PDF gateway path regardless of PrintUsingPDF, after the same connection
        /// check as Print. The hub address lookup here is case-sensitive.
        /// </summary>
        public PrintResult PrintByPDF(Report report, RunParameters parameters, List<KeyValuePair<string, string>> repParameters, string connection)
        {
            PrintResult printResult = new PrintResult();
            ILabelsProxyConnector labelsConnector = ProxyManager.Manager.GetConnection(this.DriverSettings.Where(x => x.ParameterName == "CTServiceLayer").First().Value);
            if (!labelsConnector.IsConnected)
            {
                printResult.AddError(100, string.Format("Not connected to HUB[{0}]", labelsConnector.Address));
                return printResult;
            }
            return PrintReportByAPIGateway(report, parameters, repParameters, connection, printResult, labelsConnector);
        }

        public PrintResult Print(Report report, RunParameters parameters, List<KeyValuePair<string, string>> repParameters, string connection)
        {
            logger.Trace("Print Report Enter");
            PrintResult printResult = new PrintResult();
            IDriverProperty isServiceLayer = this.DriverSettings.Where(x => x.ParameterName == "CTServiceLayer").First();
            ILabelsProxyConnector labelsConnector = ProxyManager.Manager.GetConnection(isServiceLayer.Value);
            IDriverProperty isPdfPrintDriverProperty = this.DriverSettings.Where(x => x.ParameterName == "PrintUsingPDF").FirstOrDefault();
            // With no PrintUsingPDF setting the comparison becomes null == "1", which is false, so
            // normal printing is chosen.
            bool isPdfPrint = isPdfPrintDriverProperty?.Value.ToString() == "1";

            if (!labelsConnector.IsConnected)
            {
                printResult.AddError(100, string.Format("Not connected to HUB[{0}]", labelsConnector.Address));
                return printResult;
            }

            if (isPdfPrint)
            {
                return PrintReportByAPIGateway(report, parameters, repParameters, connection, printResult, labelsConnector);
            }
            else
            {
                return PrintReportNormal(report, parameters, repParameters, connection, printResult, labelsConnector);
            }
        }

        private PrintResult PrintReportNormal(Report report, RunParameters parameters, List<KeyValuePair<string, string>> repParameters, string connection, PrintResult printResult, ILabelsProxyConnector labelsConnector)
        {
            try
            {
                string origPath = System.Text.Encoding.UTF8.GetString(report.ReportFile);
                logger.Trace(string.Format("Report name [{0}]", origPath));
                string keyword = "\\Reports\\";
                int posRep = origPath.IndexOf(keyword);
                logger.Trace("posRep=" + posRep.ToString());
                string reportFileRelativePath = posRep < 0 ? origPath : origPath.Substring(posRep + keyword.Length);
                logger.Trace("reportFileRelativePath=" + reportFileRelativePath);
                report.ReportFile = System.Text.Encoding.UTF8.GetBytes(reportFileRelativePath);

                var rb = DataReportSerialize(report);
                var rp = DataRunParametersSerialize(parameters);
                // The list is built in a fixed order: serialized report first, then one Key=Value
                // string per report parameter, then the encrypted connection last. E.g. one
                // parameter (Id, 5) gives [report XML, "Id=5", encrypted connection].
                List<string> repParamList = new List<string> { rb };
                foreach (var item in repParameters)
                    repParamList.Add($"{item.Key}={item.Value}");
                // The connection string is encrypted before being added as the final list entry.
                repParamList.Add(CylaLia.License.Data.Tools.CryptorEngine.Encrypt(connection, "ENCRYPTION_KEY_PLACEHOLDER", true));
                labelsConnector.Print(parameters.PrinterCode, repParamList, new List<string> { rp });

                logger.Trace("Print Gateway succeeded.");
                return printResult.OK;
            }
            catch (Exception ex)
            {
                logger.Error("Error while executing the print method. Message = " + ex.Message);
                printResult.AddError(0, ex.Message);
                return printResult;
            }
        }

        private PrintResult PrintReportByAPIGateway(Report report, RunParameters parameters, List<KeyValuePair<string, string>> repParameters, string connection, PrintResult printResult, ILabelsProxyConnector labelsConnector)
        {
            try
            {
                string url = string.Empty;
                try
                {
                    // FirstOrDefault on key/value pairs yields a default pair with a null Value
                    // when no key matches, which the null check below detects. The key match
                    // ignores case.
                    KeyValuePair<string, string> address = repParameters.FirstOrDefault(k => k.Key.Equals("WebAddress", StringComparison.CurrentCultureIgnoreCase));
                    if (address.Value == null)
                    {
                        logger.Error("No WebAddress");
                        printResult.AddError(0, "No WebAddress");
                        return printResult;
                    }
                    url = address.Value;
                    // Removes the address entry from the caller's list, so that list is one entry
                    // shorter after the call.
                    repParameters.Remove(address);
                }
                catch (Exception ex)
                {
                    // Only logs. Execution continues with url still empty, e.g. when repParameters
                    // is null.
                    logger.Error("Error while getting web address. Message = " + ex.Message);
                }


                // Only the file name part of ReportName is sent, e.g. C:\Reports\a.pdf gives
                // a.pdf. The hub is told what to print rather than receiving the report data.
                string filename = Path.GetFileName(report.ReportName);
                labelsConnector.NotifyToPrintPDF(parameters.PrinterCode, url, filename);
                return printResult.OK;
            }
            catch (Exception ex)
            {
                logger.Error("Error while executing the print method. Message = " + ex.Message);
                printResult.AddError(0, ex.Message);
                return printResult;
            }
        }

        public PrintResult Print(Report report, RunParameters parameters, List<KeyValuePair<string, string>> repParameters, string connection, IList<IDriverProperty> dp)
        {
            // Same settings replacement as the three-argument overload, then the four-argument
            // Print chooses between normal and PDF printing.
            this.DriverSettings = new List<IDriverProperty>(dp);
            return this.Print(report, parameters, repParameters, connection);
        }
    }
}

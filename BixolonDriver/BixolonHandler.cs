using System;
using System.Collections.Generic;
using System.Text;
using CompuTec.LabelPrinting.Drivers;
using System.IO;
using NLog;

namespace BixolonDriver
{
    /// <summary>
    /// A driver must implement the IDriver interface
    /// </summary>
    public class BixolonHandler : IDriver
    {
        /// <summary>
        /// This is a label file to be used for test print function
        /// </summary>
        public string TestReportFile { get; set; }
        /// <summary>
        /// An abbreviation to be shown in the drivers listview
        /// </summary>
        public string ShortDriverName { get; set; }
        /// <summary>
        /// The drivers actual name
        /// </summary>
        public string DriverName { get; set; }
        /// <summary>
        /// The path to be used for executing the print function
        /// </summary>
        public string DriverFileName { get; set; }

        /// <summary>
        /// This list gives the driver the ability to add additional comboboxes to the driver settings form
        /// </summary>
        public List<IDriverProperty> DriverSettings { get; set; }

        /// <summary>
        /// logger instance
        /// </summary>
        protected Logger logger = LogManager.GetLogger("BixolonLogger");

        /// <summary>
        /// Default constructor should not take any parameters.
        /// </summary>
        public BixolonHandler()
        {
            // The constructor takes no parameters and fills in the driver's fixed names, the test
            // label file and a single setting. Settings saved elsewhere replace this list only
            // through the Print overload that takes dpList.
            logger.Trace("Initializing Bixolon Printer");
            TestReportFile = "BixolonReport.prn";
            ShortDriverName = "Bixolon";
            DriverName = "BixolonDriver";
            DriverSettings = new List<IDriverProperty>();
            // "PhysicalName" starts as the text "None". Its item source is typed as a list of
            // string key/value pairs, so the selectable values are supplied as pairs.
            DriverSettings.Add(new DriverProperty { ParameterName = "PhysicalName", Description = "Printer Physical Name", ValueType = typeof(string), Value = "None",ItemSourceType=typeof(List<KeyValuePair<string,string>>) });
        }

        /// <summary>
        /// Method for convinience used to replace ParameterSet values before sending blob to printer (System Variables)
        /// </summary>
        /// <param name="blobstring"></param>
        /// <param name="parameters"></param>
        private void ReplaceBlobString(ref string blobstring, RunParameters parameters)
        {
            // Order matters because this is plain text replacement. Each longer placeholder must
            // run before the shorter one it starts with. If IntPar1 ran first with IntPar1 = 5,
            // "IntPar10" would become "50" and the real IntPar10 would never be used. The same
            // applies to StringPar10-30, NumericPar10-15 and DatePar10. Every occurrence is
            // replaced, even inside longer words. A substituted value that itself contains a later
            // placeholder (for example "NoOfCopies") is replaced again by the later call. A null
            // string parameter removes its placeholder. Numbers and dates use the current
            // culture's format.
            blobstring = new StringBuilder(blobstring).Replace("IntPar10", parameters.IntPar10.ToString())
                .Replace("IntPar1", parameters.IntPar1.ToString())
                .Replace("IntPar2", parameters.IntPar2.ToString())
                .Replace("IntPar3", parameters.IntPar3.ToString())
                .Replace("IntPar4", parameters.IntPar4.ToString())
                .Replace("IntPar5", parameters.IntPar5.ToString())
                .Replace("IntPar6", parameters.IntPar6.ToString())
                .Replace("IntPar7", parameters.IntPar7.ToString())
                .Replace("IntPar8", parameters.IntPar8.ToString())
                .Replace("IntPar9", parameters.IntPar9.ToString())
                .Replace("StringPar10", parameters.StringPar10)
                .Replace("StringPar11", parameters.StringPar11)
                .Replace("StringPar12", parameters.StringPar12)
                .Replace("StringPar13", parameters.StringPar13)
                .Replace("StringPar14", parameters.StringPar14)
                .Replace("StringPar15", parameters.StringPar15)
                .Replace("StringPar16", parameters.StringPar16)
                .Replace("StringPar17", parameters.StringPar17)
                .Replace("StringPar18", parameters.StringPar18)
                .Replace("StringPar19", parameters.StringPar19)
                .Replace("StringPar20", parameters.StringPar20)
                .Replace("StringPar21", parameters.StringPar21)
                .Replace("StringPar22", parameters.StringPar22)
                .Replace("StringPar23", parameters.StringPar23)
                .Replace("StringPar24", parameters.StringPar24)
                .Replace("StringPar25", parameters.StringPar25)
                .Replace("StringPar26", parameters.StringPar26)
                .Replace("StringPar27", parameters.StringPar27)
                .Replace("StringPar28", parameters.StringPar28)
                .Replace("StringPar29", parameters.StringPar29)
                .Replace("StringPar30", parameters.StringPar30)
                .Replace("StringPar1", parameters.StringPar1)
                .Replace("StringPar2", parameters.StringPar2)
                .Replace("StringPar3", parameters.StringPar3)
                .Replace("StringPar4", parameters.StringPar4)
                .Replace("StringPar5", parameters.StringPar5)
                .Replace("StringPar6", parameters.StringPar6)
                .Replace("StringPar7", parameters.StringPar7)
                .Replace("StringPar8", parameters.StringPar8)
                .Replace("StringPar9", parameters.StringPar9)
                .Replace("NumericPar10", parameters.NumericPar10.ToString())
                .Replace("NumericPar11", parameters.NumericPar11.ToString())
                .Replace("NumericPar12", parameters.NumericPar12.ToString())
                .Replace("NumericPar13", parameters.NumericPar13.ToString())
                .Replace("NumericPar14", parameters.NumericPar14.ToString())
                .Replace("NumericPar15", parameters.NumericPar15.ToString())
                .Replace("NumericPar1", parameters.NumericPar1.ToString())
                .Replace("NumericPar2", parameters.NumericPar2.ToString())
                .Replace("NumericPar3", parameters.NumericPar3.ToString())
                .Replace("NumericPar4", parameters.NumericPar4.ToString())
                .Replace("NumericPar5", parameters.NumericPar5.ToString())
                .Replace("NumericPar6", parameters.NumericPar6.ToString())
                .Replace("NumericPar7", parameters.NumericPar7.ToString())
                .Replace("NumericPar8", parameters.NumericPar8.ToString())
                .Replace("NumericPar9", parameters.NumericPar9.ToString())
                .Replace("DatePar10", parameters.DatePar10.ToShortDateString())
                .Replace("DatePar1", parameters.DatePar1.ToShortDateString())
                .Replace("DatePar2", parameters.DatePar2.ToShortDateString())
                .Replace("DatePar3", parameters.DatePar3.ToShortDateString())
                .Replace("DatePar4", parameters.DatePar4.ToShortDateString())
                .Replace("DatePar5", parameters.DatePar5.ToShortDateString())
                .Replace("DatePar6", parameters.DatePar6.ToShortDateString())
                .Replace("DatePar7", parameters.DatePar7.ToShortDateString())
                .Replace("DatePar8", parameters.DatePar8.ToShortDateString())
                .Replace("DatePar9", parameters.DatePar9.ToShortDateString())
                .Replace("NumberOfCopies",parameters.NoOfCopies.ToString())
                .Replace("NoOfCopies", parameters.NoOfCopies.ToString()).ToString();

        }

        /// <summary>
        /// Special method for convinience. When driver will be instructed to make several copies (= several pdf generations) via piXDocs UserForm the CCNo will be replaced with the appropriate copy number in ascending order ( 1 for first copy, 2 for the second etc.) 
        /// </summary>
        /// <param name="blobstring"></param>
        /// <param name="copyNo"></param>
        private void ReplaceBlobStringWithCopyNo(ref string blobstring, int copyNo)
        {
            // This runs on each copy's own string, so "CCNo" survives in the shared template until
            // the next copy needs it.
            blobstring = blobstring.Replace("CCNo", copyNo.ToString());
        }

        /// <summary>
        /// Main Print method.
        /// </summary>
        /// <param name="report"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public PrintResult Print(Report report, RunParameters parameters)
        {
            // Decodes the label blob, substitutes the run parameters once, then sends one label
            // per copy with its own copy number. Reading and substitution sit outside the try, so
            // their exceptions reach the caller instead of becoming a PrintResult error.
            logger.Trace("Executing Print Method");
            #region Codepage
            // The blob bytes are decoded as code page 1250. This StreamReader constructor still
            // honours a byte order mark, which then overrides 1250.
            var encoding = Encoding.GetEncoding(1250);
            var reportstring = string.Empty;
            using (var reader = new StreamReader(new MemoryStream(report.ReportFile), encoding))
            {
                reportstring = reader.ReadToEnd();// as BLOB is always sent in bytes
            }

            #endregion
            // Substitution runs once for all copies. "CCNo" is not one of the placeholders here,
            // so it is left for the per-copy pass.
            ReplaceBlobString(ref reportstring, parameters);
            var printResult = new PrintResult();
            try
            {
                if (!BXLLIB.ConnectPrinter(parameters.PrinterCode))   //failed to connect
                {
                    logger.Trace(string.Format("Counlnt connect to printer {0}",parameters.PrinterCode));
                    // Error code 2 marks a connection failure. Nothing was connected, so there is
                    // nothing to disconnect.
                    printResult.AddError(2, "Couldn't connect to printer");
                    return printResult;
                }
                // A count of 0 prints one copy. A negative count skips the loop and still returns
                // OK.
                var noOfCopies = (parameters.NoOfCopies == 0) ? 1 : parameters.NoOfCopies;
                logger.Trace(string.Format("Printing {0} copies", noOfCopies));
                for (var i = 0; i < noOfCopies; i++)
                {
                    logger.Trace("Replacing CopyNo (ifexists)");
                    // Strings are immutable, so this per-copy variable keeps reportstring
                    // unchanged for the next iteration.
                    var copystring = reportstring;
                    // Numbering starts after StartFrom: StartFrom = 4 with 3 copies gives 5, 6 and
                    // 7.
                    ReplaceBlobStringWithCopyNo(ref copystring, (parameters.StartFrom + i + 1));   //in case driver want to print X copies in one call of this driver via pixdocs, CopyNo variable could be replace with actual number.
                    logger.Trace(string.Format("Sending data to printer. (Copy No = {0})",(parameters.StartFrom + i + 1)));
                    // Each copy is a complete label sequence of start, raw data, print and end.
                    BXLLIB.StartLabel();
                    BXLLIB.PrintDirect(copystring);
                    BXLLIB.Prints(1, 1);
                    BXLLIB.EndLabel();

                    logger.Trace(string.Format("Print succeeded. (Copy No = {0})", (parameters.StartFrom + i + 1)));
                }
                // Reached only after every copy has been sent.
                BXLLIB.DisconnectPrinter();
                return printResult.OK;
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("Error while executing the print method. Message = {0}",ex.Message));
                printResult.AddError(0, ex.Message); //0 - means default value. (its not a known error which is represented in PrintResult.ErrorCodes
                return printResult;
            }
        }

        /// <summary>
        /// Extensions of Print method above.
        /// </summary>
        /// <param name="report"></param>
        /// <param name="parameters"></param>
        /// <param name="dpList"></param>
        /// <returns></returns>
        public PrintResult Print(Report report, RunParameters parameters, IList<IDriverProperty> dpList)
        {
          
            // Copies the saved settings into a new list, so later changes to dpList do not reach
            // this driver. A null dpList throws here.
            DriverSettings = new List<IDriverProperty>(dpList);//replacing driver settings with saved.
            return Print(report, parameters);
        }

        /// <summary>
        /// Method which print Test Page.
        /// </summary>
        /// <param name="printercode">Physical Name of a printer</param>
        /// <param name="reportpath">Path to the test label.</param>
        /// <returns></returns>
        public PrintResult Test(string printercode, string reportpath)
        {
            // Sends the file at reportpath unchanged. No parameter or "CCNo" substitution is done,
            // so placeholders are printed literally. A missing or unreadable file throws before
            // the try.
            logger.Trace("Executing Test Print Method");
            var printResult = new PrintResult();
            #region Codepage
            var encoding = Encoding.GetEncoding(1250);
            var reportstring = string.Empty;
            using (var reader = new StreamReader(reportpath, encoding))
            {
                reportstring = reader.ReadToEnd();
            }
            #endregion
            try
            {
                logger.Trace("Sending test page");
                // Uses the same connect, send and disconnect sequence as Print, with exactly one
                // label.
                if(!BXLLIB.ConnectPrinter(printercode))
                {
                    printResult.AddError(2, "Couldn't connect to printer");
                    return printResult;
                }
                BXLLIB.StartLabel();
                BXLLIB.PrintDirect(reportstring);
                BXLLIB.Prints(1, 1);
                BXLLIB.EndLabel();
                BXLLIB.DisconnectPrinter();
                logger.Trace("Test Print succeeded");
                return printResult.OK;
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("Error while executing the test print method. Message = {0}", ex.Message));
                printResult.AddError(0, ex.Message); //0 - means default value. (its not a known error which is represented in PrintResult.ErrorCodes
                return printResult;
            }
        }


        /// <summary>
        /// The overloads that take report parameters and a connection are not supported by this
        /// driver and always throw.
        /// </summary>
        public PrintResult Print(Report report, RunParameters parameters, List<KeyValuePair<string, string>> repParameters, string connection)
        {
            throw new NotSupportedException();
        }

        public PrintResult Print(Report report, RunParameters parameters, List<KeyValuePair<string, string>> repParameters, string connection, IList<IDriverProperty> dpList)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Loads Crystal Reports files, fills their parameter fields from a RunParameters object, and sends
 * them to a printer. GetReportDocument loads a file, fills its parameters, builds page settings
 * from a list of driver properties and prints at once, returning the loaded document.
 * PrintReportDocument takes a document that is already loaded, fills its parameters again and
 * prints with plain page settings unless the printer code is "None". Both paths run through
 * SetParameters, which reads records and then sets only those parameters the report itself
 * declares. Page settings come from SetPrinterSettings, which hands the printer's default page
 * settings to SetPageSettings for editing.
 */
using CompuTec.LabelPrinting.Drivers;
using CrystalDecisions.Shared;

using CrystalDecisions.CrystalReports.Engine;
using System.Drawing.Printing;
using System.Collections.Generic;
using System.Linq;
using System;

namespace CrystalDriver
{
    /// <summary>
    /// Holds no state of its own; each call works only on the document it creates or is given.
    /// </summary>
    public static class ReportManager
    {

        /// <summary>
        /// Load must come before SetParameters, because the parameter fields to be filled are read
        /// from the loaded file. Unlike PrintReportDocument, this path prints without checking for
        /// the "None" printer code and returns the document even after printing.
        /// </summary>
        public static ReportDocument GetReportDocument(string Type, List<IDriverProperty> dp, RunParameters rp, string filename, int copyNo)
        {
            var doc = new ReportDocument();
            doc.Load(filename);
            
            // copyNo is passed through only so SetParameters can put it into a CCNo parameter if
            // the report has one.
            SetParameters(ref doc, rp,copyNo);        
            //Set printer settings
            var ps = new PrinterSettings();
            // The page settings are taken from a freshly built PrinterSettings before PrinterName
            // is assigned on the next line. They therefore start from the defaults of the settings
            // as constructed, and the driver properties are then applied on top.
            var pageSettings = SetPrinterSettings(ref ps, dp);
            ps.PrinterName = rp.PrinterCode;
            doc.PrintToPrinter(ps, pageSettings, false);

            return doc;

        }

        /// <summary>
        /// Returns true once the document has been sent to the printer, and false when the printer
        /// code is "None". Parameters are filled in both cases, so the document holds the new
        /// values even when nothing is printed.
        /// </summary>
        public static bool PrintReportDocument( ReportDocument doc, RunParameters rp, string filename, int copyNo)
        {
            CrystalDriver.logger.Trace("Set Parameters");
            SetParameters(ref doc, rp,copyNo);        
            var ps = new PrinterSettings();
           
            ps.PrinterName = rp.PrinterCode;
            // This is an exact, case-sensitive string comparison: "none" or "NONE" would be
            // treated as a printer name and printed to.
            if (ps.PrinterName!="None")
            {
                CrystalDriver.logger.Trace($"Print on: {rp.PrinterCode}");
                // A new PageSettings is passed here, so margins, paper size, orientation and
                // colour from driver properties are not applied on this path.
                doc.PrintToPrinter(ps, new PageSettings(), false);
                return true;

            }
            else
            {
                CrystalDriver.logger.Trace($"No physical printer selected");
                return false;
            }
        }

        /// <summary>
        /// Applies up to four driver properties to the given page settings. Margins and paper size
        /// are found by their value type, and Landscape and Color by parameter name. In each case
        /// only the first match is used and later duplicates are ignored. A property that is
        /// missing leaves that setting unchanged.
        /// </summary>
        private static void SetPageSettings(ref PageSettings ps, List<IDriverProperty> dpList)
        {
            IDriverProperty dp_margins = dpList.Where(c => c.ValueType == typeof(Margins)).FirstOrDefault();
            IDriverProperty dp_papersize = dpList.Where(c => c.ValueType == typeof(PaperSize)).FirstOrDefault();
            IDriverProperty dp_Landscape = dpList.Where(c => c.ParameterName == "Landscape").FirstOrDefault();
            IDriverProperty dp_Color = dpList.Where(c => c.ParameterName == "Color").FirstOrDefault();
            if (dp_margins != null)
            {
                // The value is read as comma-separated text. Empty entries are dropped, so
                // "10,,10,20,20" still gives four numbers.
                var _value = dp_margins.Value.ToString().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                // The four numbers map in order to left, right, top and bottom, in hundredths of
                // an inch. For example, "10,10,20,20" gives 0.1-inch side margins and 0.2-inch top
                // and bottom margins. Fewer than four entries throw an index exception, and text
                // that is not a number throws a FormatException.
                ps.Margins = new Margins(Convert.ToInt32(_value[0]), Convert.ToInt32(_value[1]), Convert.ToInt32(_value[2]), Convert.ToInt32(_value[3]));
            }
            if (dp_papersize != null)
            {               
                var _value = dp_papersize.Value.ToString().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                // Expects "name,width,height", with width and height in hundredths of an inch. For
                // example, "Label,400,600" gives a 4 by 6 inch paper size named Label. The name is
                // taken as text and is not checked against the printer's list of sizes.
                ps.PaperSize = new PaperSize(_value[0], Convert.ToInt32(_value[1]), Convert.ToInt32(_value[2]));
            }
            if (dp_Landscape != null)
            {
                // Only a value equal to 1 sets landscape; any other value, including 0, sets
                // portrait.
                ps.Landscape = dp_Landscape.Value == 1;                
            }
            if (dp_Color != null)
            {
                // As with Landscape, only 1 turns colour on and every other value turns it off.
                ps.Color = dp_Color.Value == 1;                
            }

        }
        
        /// <summary>
        /// Returns the edited page settings object so the caller can pass it to PrintToPrinter
        /// together with the printer settings.
        /// </summary>
        private static PageSettings SetPrinterSettings(ref PrinterSettings ps, List<IDriverProperty> dpList)
        {
            var pageSettings = ps.DefaultPageSettings;
            SetPageSettings(ref pageSettings, dpList);
            return pageSettings;
        }

        /// <summary>
        /// Reads records first, then collects the names of the report's parameter fields. It sets
        /// each known name only when the report declares it, so a report may use any subset of the
        /// parameters. Null strings are sent as empty strings, and unset dates as today's date. If
        /// setting a value throws, the name being set is logged and the exception is passed on.
        /// </summary>
        private static void SetParameters(ref ReportDocument doc, RunParameters rp,int copyNo)
        {
            CrystalDriver.logger.Trace("Read Records and list report parameters");
            var props = doc.GetProperties();
            try
            {
                // A failure here is logged at error level and swallowed, so parameter filling
                // still goes ahead and the report may have no records loaded.
                doc.ReadRecords();
            }
            catch (Exception e)
            {
                CrystalDriver.logger.Error("Error durring ReadRecords: "+e);
                
            }
            
            // Names are matched exactly and with case below, so a report field called "intpar1"
            // would not receive IntPar1.
            var params_ = new List<string>();
            for (int i = 0; i < doc.ParameterFields.Count; i++)
            {
                params_.Add(doc.ParameterFields[i].Name);
            }
           

            // Tracks the parameter currently being set so the catch block can report which one
            // failed. It stays empty if the failure comes before any name matches.
            string currentPar = string.Empty;
            try
            {
            // Integer parameters IntPar1 to IntPar10 are passed as they are, with no defaulting.
            if (params_.Contains("IntPar1"))
            {
                currentPar = "IntPar1";
                doc.SetParameterValue("IntPar1", rp.IntPar1);
            }
            if (params_.Contains("IntPar2"))
            {
                    currentPar = "IntPar2";
                    doc.SetParameterValue("IntPar2", rp.IntPar2);
            }
            if (params_.Contains("IntPar3"))
            {
                    currentPar = "IntPar3";
                    doc.SetParameterValue("IntPar3", rp.IntPar3);
            }
            if (params_.Contains("IntPar4"))
            {
                    currentPar = "IntPar4";
                    doc.SetParameterValue("IntPar4", rp.IntPar4);
            }
            if (params_.Contains("IntPar5"))
            {
                    currentPar = "IntPar5";
                    doc.SetParameterValue("IntPar5", rp.IntPar5);
            }
            if (params_.Contains("IntPar6"))
            {
                    currentPar = "IntPar6";
                    doc.SetParameterValue("IntPar6", rp.IntPar6);
            }
            if (params_.Contains("IntPar7"))
            {
                    currentPar = "IntPar7";
                    doc.SetParameterValue("IntPar7", rp.IntPar7);
            }
            if (params_.Contains("IntPar8"))
            {
                    currentPar = "IntPar8";
                    doc.SetParameterValue("IntPar8", rp.IntPar8);
            }
            if (params_.Contains("IntPar9"))
            {
                    currentPar = "IntPar9";
                    doc.SetParameterValue("IntPar9", rp.IntPar9);
            }
            if (params_.Contains("IntPar10"))
            {
                    currentPar = "IntPar10";
                    doc.SetParameterValue("IntPar10", rp.IntPar10);
            }


            // String parameters StringPar1 to StringPar30 turn null into an empty string before
            // being set.
            if (params_.Contains("StringPar1"))
            {
                    currentPar = "StringPar1";
                    doc.SetParameterValue("StringPar1", rp.StringPar1 ?? string.Empty);
            }
            if (params_.Contains("StringPar2"))
            {
                    currentPar = "StringPar2";
                doc.SetParameterValue("StringPar2", rp.StringPar2 ?? string.Empty);
            }
            if (params_.Contains("StringPar3"))
            {
                    currentPar = "StringPar3";
                doc.SetParameterValue("StringPar3", rp.StringPar3 ?? string.Empty);
            }
            if (params_.Contains("StringPar4"))
            {
                    currentPar = "StringPar4";
                doc.SetParameterValue("StringPar4", rp.StringPar4 ?? string.Empty);
            }
            if (params_.Contains("StringPar5"))
            {
                    currentPar = "StringPar5";
                doc.SetParameterValue("StringPar5", rp.StringPar5 ?? string.Empty);
            }
            if (params_.Contains("StringPar6"))
            {
                    currentPar = "StringPar6";
                doc.SetParameterValue("StringPar6", rp.StringPar6 ?? string.Empty);
            }
            if (params_.Contains("StringPar7"))
            {
                    currentPar = "StringPar7";
                doc.SetParameterValue("StringPar7", rp.StringPar7 ?? string.Empty);
            }
            if (params_.Contains("StringPar8"))
            {
                    currentPar = "StringPar8";
                doc.SetParameterValue("StringPar8", rp.StringPar8 ?? string.Empty);
            }
            if (params_.Contains("StringPar9"))
            {
                    currentPar ="StringPar9";
                doc.SetParameterValue("StringPar9", rp.StringPar9 ?? string.Empty);
            }
            if (params_.Contains("StringPar10"))
            {
                    currentPar = "StringPar10";
                doc.SetParameterValue("StringPar10", rp.StringPar10 ?? string.Empty);
            }
            if (params_.Contains("StringPar11"))
            {
                    currentPar = "StringPar11";
                doc.SetParameterValue("StringPar11", rp.StringPar11 ?? string.Empty);
            }
            if (params_.Contains("StringPar12"))
            {
                    currentPar = "StringPar12"; 
                doc.SetParameterValue("StringPar12", rp.StringPar12 ?? string.Empty);
            }
            if (params_.Contains("StringPar13"))
            {
                    currentPar = "StringPar13";
                doc.SetParameterValue("StringPar13", rp.StringPar13 ?? string.Empty);
            }
            if (params_.Contains("StringPar14"))
            {
                    currentPar = "StringPar14";
                doc.SetParameterValue("StringPar14", rp.StringPar14 ?? string.Empty);
            }
            if (params_.Contains("StringPar15"))
            {
                    currentPar = "StringPar15";
                doc.SetParameterValue("StringPar15", rp.StringPar15 ?? string.Empty);
            }
            if (params_.Contains("StringPar16"))
            {
                    currentPar = "StringPar16";
                doc.SetParameterValue("StringPar16", rp.StringPar16 ?? string.Empty);
            }
            if (params_.Contains("StringPar17"))
            {
                    currentPar = "StringPar17";
                doc.SetParameterValue("StringPar17", rp.StringPar17 ?? string.Empty);
            }
            if (params_.Contains("StringPar18"))
            {
                currentPar = "StringPar18"; 
                doc.SetParameterValue("StringPar18", rp.StringPar18 ?? string.Empty);
            }
            if (params_.Contains("StringPar19"))
            {
                    currentPar = "StringPar19";
                doc.SetParameterValue("StringPar19", rp.StringPar19 ?? string.Empty);
            }
            if (params_.Contains("StringPar20"))
            {
                    currentPar = "StringPar20";
                doc.SetParameterValue("StringPar20", rp.StringPar20 ?? string.Empty);
            }
            if (params_.Contains("StringPar21"))
            {
                    currentPar = "StringPar21";
                doc.SetParameterValue("StringPar21", rp.StringPar21 ?? string.Empty);
            }
            if (params_.Contains("StringPar22"))
            {
                    currentPar = "StringPar22";
                doc.SetParameterValue("StringPar22", rp.StringPar22 ?? string.Empty);
            }
            if (params_.Contains("StringPar23"))
            {
                    currentPar = "StringPar23";
                doc.SetParameterValue("StringPar23", rp.StringPar23 ?? string.Empty);
            }
            if (params_.Contains("StringPar24"))
            {
                    currentPar = "StringPar24";
                doc.SetParameterValue("StringPar24", rp.StringPar24 ?? string.Empty);
            }
            if (params_.Contains("StringPar25"))
            {
                    currentPar = "StringPar25";
                doc.SetParameterValue("StringPar25", rp.StringPar25 ?? string.Empty);
            }
            if (params_.Contains("StringPar26"))
            {
                    currentPar = "StringPar26";
                doc.SetParameterValue("StringPar26", rp.StringPar26 ?? string.Empty);
            }
            if (params_.Contains("StringPar27"))
            {
                    currentPar = "StringPar27";
                doc.SetParameterValue("StringPar27", rp.StringPar27 ?? string.Empty);
            }
            if (params_.Contains("StringPar28"))
            {
                    currentPar = "StringPar28";
                doc.SetParameterValue("StringPar28", rp.StringPar28 ?? string.Empty);
            }
            if (params_.Contains("StringPar29"))
            {
                    currentPar = "StringPar29";
                doc.SetParameterValue("StringPar29", rp.StringPar29 ?? string.Empty);
            }
            if (params_.Contains("StringPar30"))
            {
                    currentPar = "StringPar30";
                doc.SetParameterValue("StringPar30", rp.StringPar30 ?? string.Empty);
            }

            // Numeric parameters NumericPar1 to NumericPar15 are passed unchanged, like the
            // integer ones.
            if (params_.Contains("NumericPar1"))
            {
                    currentPar = "NumericPar1";
                doc.SetParameterValue("NumericPar1", rp.NumericPar1);
            }
            if (params_.Contains("NumericPar2"))
            {
                    currentPar = "NumericPar2";
                doc.SetParameterValue("NumericPar2", rp.NumericPar2);
            }
            if (params_.Contains("NumericPar3"))
            {
                    currentPar = "NumericPar3";
                doc.SetParameterValue("NumericPar3", rp.NumericPar3);
            }
            if (params_.Contains("NumericPar4"))
            {
                    currentPar = "NumericPar4";
                doc.SetParameterValue("NumericPar4", rp.NumericPar4);
            }
            if (params_.Contains("NumericPar5"))
            {
                    currentPar = "NumericPar5";
                doc.SetParameterValue("NumericPar5", rp.NumericPar5);
            }
            if (params_.Contains("NumericPar6"))
            {
                    currentPar = "NumericPar6";
                doc.SetParameterValue("NumericPar6", rp.NumericPar6);
            }
            if (params_.Contains("NumericPar7"))
            {
                    currentPar = "NumericPar7";
                doc.SetParameterValue("NumericPar7", rp.NumericPar7);
            }
            if (params_.Contains("NumericPar8"))
            {
                    currentPar = "NumericPar8";
                doc.SetParameterValue("NumericPar8", rp.NumericPar8);
            }
            if (params_.Contains("NumericPar9"))
            {
                    currentPar = "NumericPar9";
                doc.SetParameterValue("NumericPar9", rp.NumericPar9);
            }
            if (params_.Contains("NumericPar10"))
            {
                    currentPar = "NumericPar10";
                doc.SetParameterValue("NumericPar10", rp.NumericPar10);
            }
            if (params_.Contains("NumericPar11"))
            {
                    currentPar = "NumericPar11";
                doc.SetParameterValue("NumericPar11", rp.NumericPar11);
            }
            if (params_.Contains("NumericPar12"))
            {
                    currentPar = "NumericPar12";
                doc.SetParameterValue("NumericPar12", rp.NumericPar12);
            }
            if (params_.Contains("NumericPar13"))
            {
                    currentPar = "NumericPar13";
                doc.SetParameterValue("NumericPar13", rp.NumericPar13);
            }
            if (params_.Contains("NumericPar14"))
            {
                    currentPar = "NumericPar14";
                doc.SetParameterValue("NumericPar14", rp.NumericPar14);
            }
            if (params_.Contains("NumericPar15"))
            {
                    currentPar = "NumericPar15";
                doc.SetParameterValue("NumericPar15", rp.NumericPar15);
            }

            // A date left at DateTime.MinValue, the default for an unassigned DateTime, is
            // replaced with DateTime.Today. For example, an unset DatePar1 prints as today's date
            // at midnight, while any other value, even a very early one, is kept.
            if (params_.Contains("DatePar1"))
            {
                    currentPar = "DatePar1";
                doc.SetParameterValue("DatePar1", rp.DatePar1 == DateTime.MinValue ?  DateTime.Today : rp.DatePar1);
            }
            if (params_.Contains("DatePar2"))
            {
                    currentPar = "DatePar2";
                doc.SetParameterValue("DatePar2", rp.DatePar2 == DateTime.MinValue ?  DateTime.Today : rp.DatePar2);
            }
            if (params_.Contains("DatePar3"))
            {
                    currentPar = "DatePar3";
                doc.SetParameterValue("DatePar3", rp.DatePar3 == DateTime.MinValue ?  DateTime.Today : rp.DatePar3);
            }
            if (params_.Contains("DatePar4"))
            {
                    currentPar = "DatePar4";
                doc.SetParameterValue("DatePar4", rp.DatePar4 == DateTime.MinValue ?  DateTime.Today : rp.DatePar4);
            }
            if (params_.Contains("DatePar5"))
            {
                    currentPar = "DatePar5";
                doc.SetParameterValue("DatePar5", rp.DatePar5 == DateTime.MinValue ?  DateTime.Today : rp.DatePar5);
            }
            if (params_.Contains("DatePar6"))
            {
                    currentPar = "DatePar6";
                doc.SetParameterValue("DatePar6", rp.DatePar6 == DateTime.MinValue ?  DateTime.Today : rp.DatePar6);
            }
            if (params_.Contains("DatePar7"))
            {
                    currentPar = "DatePar7";
                doc.SetParameterValue("DatePar7", rp.DatePar7 == DateTime.MinValue ?  DateTime.Today : rp.DatePar7);
            }
            if (params_.Contains("DatePar8"))
            {
                    currentPar = "DatePar8";
                doc.SetParameterValue("DatePar8", rp.DatePar8 == DateTime.MinValue ?  DateTime.Today : rp.DatePar8);
            }
            if (params_.Contains("DatePar9"))
            {
                    currentPar = "DatePar9";
                doc.SetParameterValue("DatePar9", rp.DatePar9 == DateTime.MinValue ?  DateTime.Today : rp.DatePar9);
            }
            if (params_.Contains("DatePar10"))
            {
                    currentPar = "DatePar10";
                doc.SetParameterValue("DatePar10", rp.DatePar10 == DateTime.MinValue ?  DateTime.Today : rp.DatePar10);
            }

            //Ready parameters
            if (params_.Contains("NumberOfCopies"))
            {
                    // NumberOfCopies and NoOfCopies both receive the same rp.NoOfCopies value, so
                    // a report may use either name. This only fills a report parameter; the
                    // printer settings built in this class do not set a copy count.
                    currentPar = "NumberOfCopies";
                doc.SetParameterValue("NumberOfCopies", rp.NoOfCopies);
            }
            if (params_.Contains("NoOfCopies"))
            {
                    currentPar = "NoOfCopies";
                doc.SetParameterValue("NoOfCopies", rp.NoOfCopies);
            }
            if (params_.Contains("RequestId"))
            {
                    currentPar = "RequestId";
                // The request identifier is set as it is, so a report can print or filter by it.
                doc.SetParameterValue("RequestId", rp.RequestId);
            }
            if (params_.Contains("CCNo"))
            {
                    currentPar = "CCNo";
                    // Unlike the other parameters, CCNo is filled from the copyNo argument and not
                    // from rp, so each call can mark which copy is being printed.
                    doc.SetParameterValue("CCNo", copyNo);
            }
            }
            catch
            {
                // Logs only the parameter name at trace level. The bare throw then rethrows the
                // original exception with its stack trace intact, leaving the caller to handle the
                // error.
                CrystalDriver.logger.Trace("Current Par: "+currentPar);
                throw;
            }
        }
    }
}

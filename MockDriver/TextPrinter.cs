/*
 * Implements the IDriver contract as a driver that appends text records of print requests to a log
 * file instead of sending anything to a device. The constructor sets the driver names and two
 * default settings. Print and Test both first check that the driver folder exists. They then
 * append lines, under a per-instance lock, to the text file resolved from DriverName. Any failure,
 * including a missing folder, is caught, logged and returned as error code -1 inside the
 * PrintResult rather than thrown. The Print overload that takes driver properties replaces
 * DriverSettings and then delegates to the two-argument Print.
 */
using CompuTec.LabelPrinting.Core.Exceptions;
using CompuTec.LabelPrinting.Drivers;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MockDriver
{
    public class TextPrinter : IDriver
    {
        private string driverName;
        private string driverFileName;
        /// <summary>
        /// Backing list for DriverSettings. The constructor fills it, and the three-argument Print
        /// replaces it with a copy of the caller's list.
        /// </summary>
        private List<IDriverProperty> driverSettings;

        public string TestReportFile { get; set; }
        public string ShortDriverName { get; set; }
        public string DriverName { get => driverName; set => driverName = value; }
        public string DriverFileName { get => driverFileName; set => driverFileName = value; }
        public List<IDriverProperty> DriverSettings { get => driverSettings; set => driverSettings = value; }


        /// <summary>
        /// Instance-level lock that serializes the file appends made by Print and Test on this
        /// object. Two TextPrinter instances writing to the same path do not share it.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Named NLog logger: Trace marks entry and success of each operation, and Error carries
        /// the caught exception's message.
        /// </summary>
        protected Logger logger = LogManager.GetLogger("MockLogger");

        /// <summary>
        /// DriverName must be set here before any Print or Test call, because both the folder check
        /// and the output file path are derived from it.
        /// </summary>
        public TextPrinter()
        {
            logger.Trace("Initializing Mock Printer");
            TestReportFile = "MockReport.txt";
            ShortDriverName = "Mock";
            DriverName = "MockDriver";
            DriverSettings = new List<IDriverProperty>();
            var prop = new DriverProperty { ParameterName = "MockParameter", ValueType = typeof(string), Value = "MockParameter", ItemSourceType = typeof(string), Description = "Test Parameter" };
            // PhysicalName is added before the MockParameter property, so it sits at index 0 and
            // MockParameter at index 1 of DriverSettings.
            DriverSettings.Add(new DriverProperty { ParameterName = "PhysicalName", Description = "Printer Physical Name", ValueType=typeof(string), Value = "None", ItemSourceType=typeof(List<KeyValuePair<string,string>>) });
            DriverSettings.Add(prop);
        }

        /// <summary>
        /// Returns true only when the folder that FolderPaths.DriverDir yields for the current
        /// DriverName exists. It never creates the folder, so callers turn false into a
        /// PrintLogFolderNotFound exception.
        /// </summary>
        private bool ValidatePath()
        {
            if (Directory.Exists(FolderPaths.DriverDir(this.DriverName)))
                return true;
            else
                return false;
        }

        public PrintResult Print(Report report, RunParameters parameters)
        {
            
            logger.Trace("Executing Print Method");
            PrintResult printResult = new PrintResult();
            try
            {
                // Checked before the lock is taken, so a missing folder fails without blocking
                // other callers. The exception is handled by the catch below like any other error.
                if (!ValidatePath())
                    throw new PrintLogFolderNotFound();

                // A copy count of zero is treated as one. For example, 0 writes one block, and 3
                // writes three blocks labelled Copy No 1, 2 and 3. A negative count makes the loop
                // run zero times, so nothing is written, yet no error is recorded.
                int NoOfCopies = (parameters.NoOfCopies == 0) ? 1 : parameters.NoOfCopies;


                lock (_lock)
                {
                    // The second argument true opens the file in append mode, creating it if
                    // absent. One writer is used for all copies, so the blocks of a single call
                    // are written consecutively while the lock is held.
                    using (StreamWriter sw = new StreamWriter(FolderPaths.TextPath(this.DriverName), true))
                    {
                        for (int i = 0; i < NoOfCopies; i++)
                        {
                            // paramCollection holds the raw values of one parameter group and
                            // paramList holds their text. Both are cleared between groups so that
                            // values do not carry over into the next group's line.
                            List<string> paramList = new List<string>();
                            List<object> paramCollection = new List<object>();
                            // DateTime.Today has no time-of-day part, so the header records only
                            // the current date in the current culture's short format.
                            sw.WriteLine(String.Format("{0} : {1}", DateTime.Today.ToShortDateString(), "Print Command - Driver: MockDriver, Method:Print"));
                            sw.WriteLine(String.Format("Report name: {0}, Report file: {1}, Copy No: {2}", report.ReportName, report.ReportFile, i+1)) ;
                            paramCollection.Add(parameters.StringPar1);
                            paramCollection.Add(parameters.StringPar2);
                            paramCollection.Add(parameters.StringPar3);
                            paramCollection.Add(parameters.StringPar4);
                            paramCollection.Add(parameters.StringPar5);
                            paramCollection.Add(parameters.StringPar6);
                            paramCollection.Add(parameters.StringPar7);
                            paramCollection.Add(parameters.StringPar8);
                            paramCollection.Add(parameters.StringPar9);
                            paramCollection.Add(parameters.StringPar10);
                            paramCollection.Add(parameters.StringPar11);
                            paramCollection.Add(parameters.StringPar12);
                            paramCollection.Add(parameters.StringPar13);
                            paramCollection.Add(parameters.StringPar14);
                            paramCollection.Add(parameters.StringPar15);
                            paramCollection.Add(parameters.StringPar16);
                            paramCollection.Add(parameters.StringPar17);
                            paramCollection.Add(parameters.StringPar18);
                            paramCollection.Add(parameters.StringPar19);
                            paramCollection.Add(parameters.StringPar20);
                            paramCollection.Add(parameters.StringPar21);
                            paramCollection.Add(parameters.StringPar22);
                            paramCollection.Add(parameters.StringPar23);
                            paramCollection.Add(parameters.StringPar24);
                            paramCollection.Add(parameters.StringPar25);
                            paramCollection.Add(parameters.StringPar26);
                            paramCollection.Add(parameters.StringPar27);
                            paramCollection.Add(parameters.StringPar28);
                            paramCollection.Add(parameters.StringPar29);
                            paramCollection.Add(parameters.StringPar30);
                           
                            // Null entries are dropped rather than written as empty fields, so
                            // positions collapse. For example, StringPar1 "A", StringPar2 null and
                            // StringPar3 "C" produce "A,C", not "A,,C".
                            paramCollection.ForEach(d => {
                                if (d != null)
                                    paramList.Add(d.ToString());
                            });
                                

                            // Joined with commas and no escaping, so a string value that itself
                            // contains a comma cannot be told apart from two values in the output.
                            var stringValues = String.Join(",", paramList.ToArray());

                            paramCollection.Clear();
                            paramList.Clear();

                            // The ten integer parameters go through the same collect, skip-null
                            // and join steps as the string group.
                            paramCollection.Add(parameters.IntPar1);
                            paramCollection.Add(parameters.IntPar2);
                            paramCollection.Add(parameters.IntPar3);
                            paramCollection.Add(parameters.IntPar4);
                            paramCollection.Add(parameters.IntPar5);
                            paramCollection.Add(parameters.IntPar6);
                            paramCollection.Add(parameters.IntPar7);
                            paramCollection.Add(parameters.IntPar8);
                            paramCollection.Add(parameters.IntPar9);
                            paramCollection.Add(parameters.IntPar10);

                            // ToString here and in the numeric and date groups uses the current
                            // culture, so decimal separators and date formats follow the machine's
                            // settings.
                            paramCollection.ForEach(d => {
                                if (d != null)
                                    paramList.Add(d.ToString());
                            });
                            var intValues = String.Join(",", paramList.ToArray());

                            paramCollection.Clear();
                            paramList.Clear();

                            // Fifteen numeric parameters form the third group, handled the same
                            // way as the previous two.
                            paramCollection.Add(parameters.NumericPar1);
                            paramCollection.Add(parameters.NumericPar2);
                            paramCollection.Add(parameters.NumericPar3);
                            paramCollection.Add(parameters.NumericPar4);
                            paramCollection.Add(parameters.NumericPar5);
                            paramCollection.Add(parameters.NumericPar6);
                            paramCollection.Add(parameters.NumericPar7);
                            paramCollection.Add(parameters.NumericPar8);
                            paramCollection.Add(parameters.NumericPar9);
                            paramCollection.Add(parameters.NumericPar10);
                            paramCollection.Add(parameters.NumericPar11);
                            paramCollection.Add(parameters.NumericPar12);
                            paramCollection.Add(parameters.NumericPar13);
                            paramCollection.Add(parameters.NumericPar14);
                            paramCollection.Add(parameters.NumericPar15);

                            paramCollection.ForEach(d => {
                                if (d != null)
                                    paramList.Add(d.ToString());
                            });
                            var numericValues = String.Join(",", paramList.ToArray());

                            paramCollection.Clear();
                            paramList.Clear();


                            // Ten date parameters form the last group. The lists are not cleared
                            // afterwards, because new lists are created at the start of the next
                            // copy's iteration.
                            paramCollection.Add(parameters.DatePar1);
                            paramCollection.Add(parameters.DatePar2);
                            paramCollection.Add(parameters.DatePar3);
                            paramCollection.Add(parameters.DatePar4);
                            paramCollection.Add(parameters.DatePar5);
                            paramCollection.Add(parameters.DatePar6);
                            paramCollection.Add(parameters.DatePar7);
                            paramCollection.Add(parameters.DatePar8);
                            paramCollection.Add(parameters.DatePar9);
                            paramCollection.Add(parameters.DatePar10);

                            paramCollection.ForEach(d => {
                                if (d != null)
                                    paramList.Add(d.ToString());
                            });
                            var dateValues = String.Join(",", paramList.ToArray());

                            // Each copy block ends with the four group lines and a "Print - End"
                            // marker. An empty group still produces its label followed by nothing.
                            sw.WriteLine("String Parameters: " + stringValues);
                            sw.WriteLine("Int Parameters: " + intValues);
                            sw.WriteLine("Numeric Parameters: " + numericValues);
                            sw.WriteLine("Date Parameters: " + dateValues);
                            sw.WriteLine("Print - End");
                        }
                    }
                }
                // Reached only if every copy was written and the writer was disposed without an
                // exception.
                logger.Trace("Print succeeded");
            }
            catch (Exception ex)
            {
                // All exceptions are caught, including null report or parameters and I/O errors,
                // so callers must inspect the returned PrintResult rather than rely on an
                // exception.
                logger.Error("Error while executing the print method. Message = " + ex.Message);
                printResult.AddError(-1, ex.Message);
            }

            return printResult;
        }

        public PrintResult Print(Report report, RunParameters parameters, IList<IDriverProperty> dp)
        {
            // A new list is built from dp, so later changes to the caller's list do not alter
            // DriverSettings. A null dp makes this constructor throw before Print runs. The
            // two-argument Print does not read DriverSettings.
            this.DriverSettings = new List<IDriverProperty>(dp);
           return Print(report, parameters);
        }

        /// <summary>
        /// Writes a single dated test line followed by a blank line to the same file Print uses,
        /// after the same folder check and under the same lock.
        /// </summary>
        public PrintResult Test(string printercode, string reportpath)
        {
            logger.Trace("Executing Test Print Method");
            PrintResult printResult = new PrintResult();
            try
            {
                if (!ValidatePath())
                    throw new PrintLogFolderNotFound();

                lock(_lock)
                {
                // Opened in append mode, just as in Print, so test entries are interleaved with
                // print records in order of arrival.
                using (StreamWriter sw = new StreamWriter(FolderPaths.TextPath(this.DriverName), true))
                {
                    sw.WriteLine(String.Format("{0} : {1}", DateTime.Today.ToShortDateString(), "Testing print command - Driver: MockDriver, Method: Test"));
                    sw.WriteLine();
                }

                }
                logger.Trace("Test Print succeeded");
            }
            catch (Exception ex)
            {
                // Errors are reported through the result with code -1, matching Print, so callers
                // can treat both methods the same way.
                printResult.AddError(-1, ex.Message);
                logger.Error("Error while executing the test print method. Message = " + ex.Message);
            }
            return printResult;
        }

        public PrintResult Print(Report report, RunParameters parameters, List<KeyValuePair<string, string>> repParameters, string connection)
        {
            throw new NotImplementedException();
        }

        public PrintResult Print(Report report, RunParameters parameters, List<KeyValuePair<string, string>> repParameters, string connection, IList<IDriverProperty> dpList)
        {
            throw new NotImplementedException();
        }
    }
}

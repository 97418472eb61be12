/*
 * Loads Crystal Reports templates that are stored as base64 blobs in the RDOC table's Template
 * field. It fetches them through the SAPbobsCOM CompanyService, writes each one to a local .rpt
 * file and opens it as a ReportDocument. GetReportDocument downloads with GetFile and then loads
 * the same path. SetConnection walks the report's tables and every subreport, and hands each table
 * to SetTableConnectionInfo, which builds the server string through GetTableConnectionInfo and
 * CrystalConfReader. SetParameters logs the report's parameter fields and then assigns each
 * supplied value. Failures inside SetParameters, SetConnection, SetTableConnectionInfo and GetFile
 * are logged and not rethrown, but GetReportDocument catches nothing, so a failed Load reaches the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NLog;
using ConnectionInfo = CrystalDecisions.Shared.ConnectionInfo;

namespace CrystalDriver
{
    public class BlobManager
    {
        #region Members

        /// <summary>
        /// Shared by all of BlobManager's static methods; BlobManager2 also calls SetParameters, so
        /// its parameter errors land in this named logger too.
        /// </summary>
        public static Logger logger = LogManager.GetLogger("CrystalLogger");

        #endregion

        /// <summary>
        /// Traces the parameter field count and each field's name and type, then sets every
        /// key/value pair in list order. A failure while listing is logged once and does not stop
        /// the assignments. Each SetParameterValue failure is logged with its key and value and the
        /// loop goes on, so one bad name leaves the other parameters set.
        /// </summary>
        public static void SetParameters(CrystalDecisions.CrystalReports.Engine.ReportDocument report, List<KeyValuePair<string, string>> parameters)
        {
            logger.Info(string.Format("report.ParameterFields.Count: [{0}]", report.ParameterFields.Count));
            try
            {
                for (int i = 0; i < report.ParameterFields.Count; i++)
                {
                    logger.Trace(string.Format("Parameter [{0}] name=[{1}], type=[{2}]", i, report.ParameterFields[i].Name, report.ParameterFields[i].ReportParameterType.ToString()));
                }
            }
            catch (Exception e)
            {
                logger.Error(string.Format("Error while print report parameters: [{0}]", e.Message));
            }
            
            parameters.ForEach(e =>
            {
                try
                {
                    report.SetParameterValue(e.Key, e.Value);
                }
                catch (Exception)
                {
                    logger.Error(string.Format("Error while set parameter: [{0}] with value [{1}]", e.Key, e.Value));
                }
            });
        }

        /// <summary>
        /// Builds one SQL ConnectionInfo from the arguments, applies it to every table of the
        /// report, then opens each subreport and calls itself on it, so nested subreports at any
        /// depth get the same credentials. Table failures are caught inside SetTableConnectionInfo.
        /// An exception from OpenSubreport stops the rest of the walk at that level and is only
        /// logged.
        /// </summary>
        public static void SetConnection(CrystalDecisions.CrystalReports.Engine.ReportDocument report, string databaseName,
         string serverName, string userName, string password, bool isODBC)
        {
            try
            {
                var ci = new ConnectionInfo
                {
                    Type = CrystalDecisions.Shared.ConnectionInfoType.SQL,
                    ServerName = serverName,
                    UserID = userName,
                    Password = password,
                    DatabaseName = databaseName,
                    IntegratedSecurity = false
                };
                logger.Error("SetConnection Enter");
                // ci only carries the values here; SetTableConnectionInfo copies them into a fresh
                // CRQE log-on object instead of applying ci itself.
                foreach (CrystalDecisions.CrystalReports.Engine.Table table in report.Database.Tables)
                    SetTableConnectionInfo(table, ci, isODBC);

                foreach (CrystalDecisions.CrystalReports.Engine.ReportObject reportObject in report.ReportDefinition.ReportObjects)
                {
                    // Only subreport objects have their own Database to connect; text, field and
                    // other report objects are skipped.
                    if (reportObject.Kind != CrystalDecisions.Shared.ReportObjectKind.SubreportObject) continue;

                    var subReport = (CrystalDecisions.CrystalReports.Engine.SubreportObject)reportObject;
                    logger.Error("OpenSubreport " + subReport.SubreportName);
                    var subReportDocument = report.OpenSubreport(subReport.SubreportName);
                    logger.Error("SetConnection Enter subReportDocument " + subReportDocument.Database);
                    SetConnection(subReportDocument, databaseName, serverName, userName, password, isODBC);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error while SetConnection:" + ex.Message);

            }
        }


       
        /// <summary>
        /// Downloads the template whose DocCode equals Type to filename and loads that path
        /// whatever GetFile returns. If the file already existed, CreateNew makes the download fail
        /// and the existing file is loaded. If nothing is at the path, Load throws to the caller.
        /// </summary>
        public static CrystalDecisions.CrystalReports.Engine.ReportDocument GetReportDocument(string Type,ref string filename, SAPbobsCOM.CompanyService companyService)
        {

            GetFile(Type, filename,companyService);
            CrystalDecisions.CrystalReports.Engine.ReportDocument reportDocument = new CrystalDecisions.CrystalReports.Engine.ReportDocument();

            reportDocument.Load(filename);
            return reportDocument;
        }

        /// <summary>
        /// Asks CompanyService for the RDOC row whose DocCode key equals ReportCode, decodes its
        /// Template field from base64 and writes the bytes to FileName. FileMode.CreateNew makes
        /// the call fail when FileName already exists. That case, a missing row, bad base64 or a
        /// service error is logged and returned as false; true comes only after the whole write.
        /// </summary>
        public static bool GetFile(string ReportCode, string FileName, SAPbobsCOM.CompanyService companyService)
        {
            try
            {
                SAPbobsCOM.BlobParams oBlobParams = ((SAPbobsCOM.BlobParams)(companyService.GetDataInterface(SAPbobsCOM.CompanyServiceDataInterfaces.csdiBlobParams)));
                oBlobParams.Table = "RDOC";
                oBlobParams.Field = "Template";
                SAPbobsCOM.BlobTableKeySegment oKeySegment = oBlobParams.BlobTableKeySegments.Add();
                oKeySegment.Name = "DocCode";
                oKeySegment.Value = ReportCode;
                SAPbobsCOM.Blob oBlob = ((SAPbobsCOM.Blob)(companyService.GetDataInterface(SAPbobsCOM.CompanyServiceDataInterfaces.csdiBlob)));
                oBlob = companyService.GetBlob(oBlobParams);
                var content = Convert.FromBase64String(oBlob.Content);

                FileStream fileStream = new FileStream(FileName, FileMode.CreateNew, FileAccess.Write);
                fileStream.Write(content, 0, content.Length);
                fileStream.Close();
                fileStream.Dispose();
                return true;
            }
            catch (Exception e)
            {
                logger.Log(LogLevel.Error, e.Message, e);

                return false;
            }
        }



        private static bool IsNDB(string serverName)
        {
            int c = serverName.IndexOf("@");
            return (c > 0);
        }
        /// <summary>
        /// Returns the text after the first @, e.g. "node@N1" gives "N1". With no @, or with @ as
        /// the first character, it returns an empty string.
        /// </summary>
        private static string GetNameNDB(string serverName)
        {
            int c = serverName.IndexOf("@");
            if (c > 0) return serverName.Substring(c + 1);
            return string.Empty;
        }
        /// <summary>
        /// Builds the server string for a table log-on. For ODBC it is a driver string naming the
        /// 64-bit or 32-bit proxy to match the running process, with SERVERNODE and DATABASE taken
        /// from the arguments. For anything else it is serverName unchanged. Either result goes
        /// through CrystalConfReader, so a non-empty first line in its config file replaces it
        /// entirely.
        /// </summary>
        public static string  GetTableConnectionInfo(string serverName, string databaseName, bool isODBC)
        {
           
            var connectionInfo = string.Empty;
            if (isODBC)
            {
                // The doubled braces are format escapes and produce single braces around the
                // driver name.
                if (Environment.Is64BitProcess) connectionInfo = string.Format("DRIVER={{B1CRHPROXY}};SERVERNODE={0};DATABASE={1}", serverName, databaseName);//default driver
                else connectionInfo = string.Format("DRIVER={{B1CRHPROXY32}};SERVERNODE={0};DATABASE={1}", serverName, databaseName);//default driver

                // The whole serverName, @ part included, stays in SERVERNODE; e.g. "x@N1" with
                // database "C1" gives SERVERNODE=x@N1;DATABASE=C1;DATABASENAME=N1.
                string NDBName = GetNameNDB(serverName);
                if (!string.IsNullOrEmpty(NDBName)) connectionInfo += string.Format(";DATABASENAME={0}", NDBName);
            }
            else
            {
                connectionInfo = serverName;
            }
            var reader = new CrystalConfig.CrystalConfReader(connectionInfo);
            connectionInfo = reader.GetConnection();
            return connectionInfo;
        }

        /// <summary>
        /// Computes the server string, then builds a CRQE log-on carrying it along with ci's user,
        /// password and database. The table's connectivity is tested first, and the new log-on is
        /// applied only when that test fails, so a table that already connects keeps its current
        /// log-on. Exceptions from building the string, testing or applying are logged and
        /// swallowed.
        /// </summary>
        private static void SetTableConnectionInfo(CrystalDecisions.CrystalReports.Engine.Table table, ConnectionInfo ci, bool isODBC)
        {
            try
            {
                string connectionInfo = GetTableConnectionInfo(ci.ServerName,ci.DatabaseName,isODBC);

                var twinfo = new CrystalDecisions.Shared.TableLogOnInfo();
                twinfo.ConnectionInfo = new ConnectionInfo();
                twinfo.ConnectionInfo.Type = CrystalDecisions.Shared.ConnectionInfoType.CRQE;
                twinfo.ConnectionInfo.Password = ci.Password;
                twinfo.ConnectionInfo.ServerName = connectionInfo;
                twinfo.ConnectionInfo.DatabaseName = ci.DatabaseName;
                twinfo.ConnectionInfo.UserID = ci.UserID;
                twinfo.ConnectionInfo.IntegratedSecurity = false;
                var logon = table.LogOnInfo;
                var connect=table.TestConnectivity();
                try
                {
                    logger.Info(string.Format("BEFORE ApplyLogOnInfo Name=[{0}],Location=[{1}],TestConnectivity() = [{2}]", table.Name, table.Location, connect));
                }
                catch (Exception ex)
                {
                    logger.Error(string.Format("ERROR ApplyLogOnInfo Name=[{0}],Location=[{1}],TestConnectivity() = [{2}]", table.Name, table.Location, table.TestConnectivity())+ex.Message);
                }
                if (!connect)
                {
                    table.ApplyLogOnInfo(twinfo);
                    try
                    {
                        // Connectivity is tested again after applying only so the outcome is
                        // logged; a false result here changes nothing.
                        logger.Info(string.Format("AFTER ApplyLogOnInfo Name=[{0}],Location=[{1}],TestConnectivity() = [{2}]",table.Name, table.Location, table.TestConnectivity()));
                    }
                    catch (Exception ex)
                    {
                        logger.Error(string.Format("ERROR ApplyLogOnInfo Name=[{0}],Location=[{1}],TestConnectivity() = [{2}]", table.Name, table.Location, table.TestConnectivity())+ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error while SetTableConnectionInfo:" + ex.Message);
            }

        }


    }
}

/*
 * Report helpers that take a template from the RDOC table, load it into a ReportDocument and point
 * its data source at the company database, then set parameters. Each loader looks for the
 * QE_DatabaseType attribute equal to "ODBC (RDO)" on the first data source connection. ODBC
 * reports get a connection string from GetTableConnectionInfo, set both on that connection and on
 * every table; other reports go through the recursive SetConnection, which also covers subreports.
 * The ODBC string passes through CrystalConfReader, while the non-ODBC path uses the server name
 * as given. Conf carries the connection values, and TestResult returns a loaded document together
 * with the file it came from.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing.Printing;
using System.IO;
using CrystalDecisions.Shared;
using NLog;

namespace CrystalDriver
{
    public class BlobManager2
    {

        #region Members
        private static Logger logger = LogManager.GetCurrentClassLogger();

        #endregion


        /// <summary>
        /// Holder for the values a connection is built from. Company is used as the database name
        /// and SQLServer as the server or ODBC server node. NDBName, when non-empty, is appended as
        /// DATABASENAME to the ODBC string.
        /// </summary>
        public class Conf
        {
            public string Company;
            public string SQLServer;
            public string SQLUserName;
            public string SQLPassword;
            public string NDBName;
        }
        #region delegates
        public delegate void OpenReportDelegate(string ReportCode, string FileName);


        #endregion


        /// <summary>
        /// Writes the base64-decoded Template blob of the RDOC row keyed by DocCode = ReportCode to
        /// a new file. It returns false and logs when the file already exists or any step fails.
        /// </summary>
        public static bool GetFile(string ReportCode, string FileName, SAPbobsCOM.CompanyService companyService)
        {
            try
            {
                SAPbobsCOM.BlobParams oBlobParams = ((SAPbobsCOM.BlobParams)(companyService.GetDataInterface(SAPbobsCOM.CompanyServiceDataInterfaces.csdiBlobParams)));
                oBlobParams.Table = "RDOC";
                oBlobParams.Field = "Template";//Blob Filed name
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
        /// <summary>
        /// Loads a report from a fixed template path with DocKey@ set to code, exports it as PDF to
        /// a fixed path, and prints it to a named printer with default page settings. Then it
        /// deletes the template. Nothing is downloaded here, so the template must already be on
        /// disk. Any failure is logged, and an exception before the delete leaves the template in
        /// place.
        /// </summary>
        public static void OpenDocumentReport(string Type, string code)
        {
            try
            {
                string filename = @"C:\ProgramData\CylaLia\CT Label Printing\Reports\02276965-70a5-4444-b9ba-94cb27291a04.rpt";
                var rep = GetReportDocument(Type, code, ref filename);
                string pdfname = @"C:\ProgramData\CylaLia\CT Label Printing\Reports\INV20002.pdf";
                rep.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, pdfname);

                var printerName = new PrinterSettings();
                printerName.PrinterName = "OneNote";
                rep.PrintToPrinter(printerName, new PageSettings(), false);
                File.Delete(filename);
            }
            catch (Exception e)
            {
                logger.Log(LogLevel.Error, e.Message, e);
            }
        }
        
        /// <summary>
        /// Loads the .rpt at filename, which must already exist, connects it using conf, then sets
        /// repParameters through BlobManager.SetParameters and returns the document. Load and the
        /// connection steps have no try block, so their exceptions reach the caller.
        /// </summary>
        public static CrystalDecisions.CrystalReports.Engine.ReportDocument
             GetReportDocument(ref string filename, Conf conf, List<KeyValuePair<string, string>> repParameters)
        {
            var rep = new CrystalDecisions.CrystalReports.Engine.ReportDocument();
            rep.Load(filename);
            bool isODBC = false;
            // The count guard protects the [0] index. Only the first connection is inspected, and
            // a report with no connections is treated as non-ODBC.
            if (rep != null && rep.DataSourceConnections.Count > 0)
            {
                foreach (NameValuePair2 dsAttributes in rep.DataSourceConnections[0].Attributes.Collection)
                {
                    // Name and value are compared exactly and case-sensitively; a match anywhere
                    // in the collection sets the flag.
                    if (dsAttributes.Name.Equals("QE_DatabaseType") && dsAttributes.Value.Equals("ODBC (RDO)"))
                    {
                        isODBC = true;
                    }
                }
            }

            if (!isODBC)
            {
                SetConnection(rep,conf.Company, conf.SQLServer, conf.SQLUserName, conf.SQLPassword);
            }
            else
            {
                

                // The ODBC string is applied twice. It becomes the ConnectionString log-on
                // property of the first data source connection. It is also the ServerName in each
                // table's log-on info, whose ConnectionInfo is replaced so that user, password and
                // database come from conf too.
                var con = GetTableConnectionInfo(conf.SQLServer, conf.Company, isODBC,conf.NDBName);
                logger.Trace(string.Format("ConnectionString: {0}", con));
                ConnectionInfo myConnectionInfo = new ConnectionInfo();
                myConnectionInfo.ServerName = con;
                myConnectionInfo.DatabaseName = conf.Company;
                myConnectionInfo.UserID = conf.SQLUserName;
                myConnectionInfo.Password = conf.SQLPassword;
                CrystalDecisions.Shared.NameValuePairs2 nameValuePairs = new CrystalDecisions.Shared.NameValuePairs2();
                nameValuePairs.Set("ConnectionString", con);
                rep.DataSourceConnections[0].SetLogonProperties(nameValuePairs);


                foreach (CrystalDecisions.CrystalReports.Engine.Table tbl in rep.Database.Tables)
                {
                    CrystalDecisions.Shared.TableLogOnInfo logonInfo = tbl.LogOnInfo;

                    logonInfo.ConnectionInfo = myConnectionInfo;

                    tbl.ApplyLogOnInfo(logonInfo);
                }
            }
            logger.Trace(string.Format("Parameters count: {0}",repParameters.Count));
            // Traces each pair before it is set; the try guards only the logging call.
            repParameters.ForEach(e =>
            {
                try
                {
                    logger.Trace(string.Format("Set parameters: {0}={1}", e.Key, e.Value));
                }
                catch (Exception exception)
                {
                    logger.Trace("Niespodziewany błąd:"+exception.Message);
                   
                }
            });
            // Each pair is set by name; BlobManager logs and skips any that the report rejects, so
            // a bad parameter does not stop the load.
            BlobManager.SetParameters(rep, repParameters);

            return rep;
           
        }

        /// <summary>
        /// Downloads the template reportType into a new GUID-named .rpt under the user's
        /// application data folder and loads it. It connects the report as the other loaders do,
        /// and sets DocKey@ to 1 when the report has any parameter field. GetFile's return value is
        /// ignored, so a failed download shows up as an exception from Load. The file is left on
        /// disk for the caller.
        /// </summary>
        public static TestResult GetReportToTest( SAPbobsCOM.CompanyService companyService,string company, string sqlServer, string sqlUserName, string sqlPassword, string ndbname, string reportType= "INV20002")
        {
            TestResult result=new TestResult();
            
            result.doc =new CrystalDecisions.CrystalReports.Engine.ReportDocument();
          
            // A fresh GUID name means FileMode.CreateNew in GetFile does not hit an existing file.
            result.fileName= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Guid.NewGuid().ToString()+".rpt");
          
            bool isODBC = false;
            GetFile(reportType, result.fileName, companyService);
            result.doc.Load(result.fileName);

            if (result.doc != null && result.doc.DataSourceConnections.Count > 0)
            {
                foreach (NameValuePair2 dsAttributes in result.doc.DataSourceConnections[0].Attributes.Collection)
                {
                    if (dsAttributes.Name.Equals("QE_DatabaseType") && dsAttributes.Value.Equals("ODBC (RDO)"))
                    {
                        isODBC = true;
                    }
                }
            }
            Conf conf= new Conf  { Company=company,
                SQLPassword= sqlPassword,
            SQLServer=sqlServer,
            SQLUserName=sqlUserName,
            NDBName=ndbname
            };
            if (!isODBC)
            {
                SetConnection(result.doc, conf.Company, conf.SQLServer, conf.SQLUserName, conf.SQLPassword);
            }
            else
            {
               
                var con = GetTableConnectionInfo(conf.SQLServer, conf.Company, isODBC, conf.NDBName);
                ConnectionInfo myConnectionInfo = new ConnectionInfo();
                myConnectionInfo.ServerName = con;
                myConnectionInfo.DatabaseName = conf.Company;
                myConnectionInfo.UserID = conf.SQLUserName;
                myConnectionInfo.Password = conf.SQLPassword;
                CrystalDecisions.Shared.NameValuePairs2 nameValuePairs = new CrystalDecisions.Shared.NameValuePairs2();
                nameValuePairs.Set("ConnectionString", con);
                result.doc.DataSourceConnections[0].SetLogonProperties(nameValuePairs);


                foreach (CrystalDecisions.CrystalReports.Engine.Table tbl in result.doc.Database.Tables)
                {
                    CrystalDecisions.Shared.TableLogOnInfo logonInfo = tbl.LogOnInfo;

                    logonInfo.ConnectionInfo = myConnectionInfo;

                    tbl.ApplyLogOnInfo(logonInfo);
                }
            }
            // DocKey@ gets the integer 1 whenever at least one parameter field exists.
            int code = 1;
            if (result.doc.ParameterFields.Count > 0)
                result.doc.SetParameterValue("DocKey@", code);

            return result;
        }

        /// <summary>
        /// Loads the .rpt at filename and connects it using a Conf built from a fixed company and
        /// server. User name and password come from the SQLUserName and SQLPassword app settings,
        /// which are null when those keys are missing. NDBName stays null, so the ODBC string never
        /// gets DATABASENAME. DocKey@ is set to code as a string when any parameter field exists.
        /// </summary>
        public static CrystalDecisions.CrystalReports.Engine.ReportDocument GetReportDocument(string Type, string code,ref string filename)
        {

            var rep = new CrystalDecisions.CrystalReports.Engine.ReportDocument();
            rep.Load(filename);
            Conf conf = new Conf { Company = "PFDEMOGB", SQLServer = "hana.example:30015", SQLUserName=ConfigurationManager.AppSettings["SQLUserName"], SQLPassword=ConfigurationManager.AppSettings["SQLPassword"] };
             bool isODBC = false;
             if (rep != null && rep.DataSourceConnections.Count > 0)
            {
                foreach (NameValuePair2 dsAttributes in rep.DataSourceConnections[0].Attributes.Collection)
                {
                    if (dsAttributes.Name.Equals("QE_DatabaseType") && dsAttributes.Value.Equals("ODBC (RDO)")) isODBC = true;
                }
            }
             if (!isODBC)
             {
                 SetConnection(rep, conf.Company, conf.SQLServer, conf.SQLUserName, conf.SQLPassword);
             }
             else
             {
                 var con = GetTableConnectionInfo(conf.SQLServer, conf.Company, isODBC, conf.NDBName);

                 ConnectionInfo myConnectionInfo = new ConnectionInfo();

                 myConnectionInfo.ServerName = con;
                 myConnectionInfo.DatabaseName = conf.Company;
                 myConnectionInfo.UserID = conf.SQLUserName;
                 myConnectionInfo.Password = conf.SQLPassword;

                 CrystalDecisions.Shared.NameValuePairs2 nameValuePairs = new CrystalDecisions.Shared.NameValuePairs2();
                 nameValuePairs.Set("ConnectionString", con);

                 rep.DataSourceConnections[0].SetLogonProperties(nameValuePairs);


                 foreach (CrystalDecisions.CrystalReports.Engine.Table tbl in rep.Database.Tables)
                 {
                     CrystalDecisions.Shared.TableLogOnInfo logonInfo = tbl.LogOnInfo;

                     logonInfo.ConnectionInfo = myConnectionInfo;

                     tbl.ApplyLogOnInfo(logonInfo);
                 }
             }

            if (rep.ParameterFields.Count > 0)
                rep.SetParameterValue("DocKey@", code);

            return rep;

            
        }


        /// <summary>
        /// Applies one SQL ConnectionInfo to every table, catching and logging each table's failure
        /// on its own so the remaining tables are still set. Then it recurses into every subreport.
        /// OpenSubreport and the recursive call have no try block, so their exceptions reach the
        /// caller.
        /// </summary>
        private static void SetConnection(CrystalDecisions.CrystalReports.Engine.ReportDocument report, string databaseName,
            string serverName, string userName, string password)
        {
            var ci = new ConnectionInfo
            {
                Type = ConnectionInfoType.SQL,
                ServerName = serverName,
                UserID = userName,
                Password = password,
                DatabaseName = databaseName,
                IntegratedSecurity = false
            };

            foreach (CrystalDecisions.CrystalReports.Engine.Table table in report.Database.Tables)
            {
                try
                {
                    SetTableConnectionInfo(table, ci);
                }
                catch (Exception e)
                {
                    logger.Log(LogLevel.Error, e.Message, e);
                }
            }

            foreach (CrystalDecisions.CrystalReports.Engine.ReportObject item in report.ReportDefinition.ReportObjects)
            {
                if (item.Kind != CrystalDecisions.Shared.ReportObjectKind.SubreportObject) continue;

                var subReport = (CrystalDecisions.CrystalReports.Engine.SubreportObject)item;
                var subReportDocument = report.OpenSubreport(subReport.SubreportName);
                SetConnection(subReportDocument, databaseName, serverName, userName, password);
            }
        }
        /// <summary>
        /// Pairs the loaded report with the temporary .rpt path it was read from; GetReportToTest
        /// does not delete that file.
        /// </summary>
        public class TestResult
        {
            public CrystalDecisions.CrystalReports.Engine.ReportDocument doc;
            public string fileName;
        }
        /// <summary>
        /// Applies a CRQE log-on on every call, with no connectivity test, using ci.ServerName as
        /// given. On this path the CrystalConfReader file has no effect.
        /// </summary>
        private static void SetTableConnectionInfo(CrystalDecisions.CrystalReports.Engine.Table table, ConnectionInfo ci)
        {
            var connection_info = new CrystalDecisions.Shared.TableLogOnInfo();
            connection_info.ConnectionInfo = new ConnectionInfo();
            connection_info.ConnectionInfo.Type = CrystalDecisions.Shared.ConnectionInfoType.CRQE;
            connection_info.ConnectionInfo.Password = ci.Password;
            connection_info.ConnectionInfo.ServerName = ci.ServerName;
            connection_info.ConnectionInfo.DatabaseName = ci.DatabaseName;
            connection_info.ConnectionInfo.UserID = ci.UserID;
            table.ApplyLogOnInfo(connection_info);
        }

        /// <summary>
        /// Builds the same ODBC driver string as BlobManager.GetTableConnectionInfo, but
        /// DATABASENAME comes from the NDBName argument rather than from an @ in serverName. A null
        /// or empty NDBName adds nothing. Example: in a 64-bit process, server "srv", company "C1"
        /// and NDBName "N1" give DRIVER={B1CRHPROXY};SERVERNODE=srv;DATABASE=C1;DATABASENAME=N1,
        /// unless the config file supplies a line.
        /// </summary>
        public static string GetTableConnectionInfo(string serverName, string SAPdatabaseName, bool isODBC, string NDBName)
        {
            var connectionInfo = string.Empty;
            if (isODBC)
            {
                if (Environment.Is64BitProcess) connectionInfo = string.Format("DRIVER={{B1CRHPROXY}};SERVERNODE={0};DATABASE={1}", serverName, SAPdatabaseName);//default driver
                else connectionInfo = string.Format("DRIVER={{B1CRHPROXY32}};SERVERNODE={0};DATABASE={1}", serverName, SAPdatabaseName);//default driver

                if (!string.IsNullOrEmpty(NDBName)) connectionInfo += ";DATABASENAME=" + NDBName;
            }
            else connectionInfo = serverName;
            var reader = new CrystalConfig.CrystalConfReader(connectionInfo);
            connectionInfo = reader.GetConnection();
            return connectionInfo;
        }
    }

}

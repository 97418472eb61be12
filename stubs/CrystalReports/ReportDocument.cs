// Stand-in for the Crystal Reports engine: a report is a text template, each {?Name} in it a parameter field and
// each {Table.Field} a field of a database table. Printing writes the text, parameters replaced by their values and
// fields by their source, to standard output under the printer's name; exporting writes it to a file.
// A line QE_DatabaseType=<type> gives the report one data source connection of that type. No subreports.
using CrystalDecisions.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument : IDisposable
    {
        private static readonly Regex ParameterPattern = new Regex(@"\{\?([^}]+)\}");
        private static readonly Regex FieldPattern = new Regex(@"\{(\w+)\.(\w+)\}");
        private static readonly Regex DataSourcePattern = new Regex(@"^QE_DatabaseType=(.*?)\r?$\n?", RegexOptions.Multiline);
        private string template;

        public List<ParameterField> ParameterFields { get; } = new List<ParameterField>();
        public Database Database { get; } = new Database();
        public ReportDefinition ReportDefinition { get; } = new ReportDefinition();
        public List<ConnectionInfo> DataSourceConnections { get; } = new List<ConnectionInfo>();

        public void Load(string filename)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException("Load report failed.", filename);
            template = File.ReadAllText(filename);
            Match dataSource = DataSourcePattern.Match(template);
            if (dataSource.Success)
            {
                var connection = new ConnectionInfo();
                connection.Attributes.Set("QE_DatabaseType", dataSource.Groups[1].Value);
                DataSourceConnections.Add(connection);
                template = DataSourcePattern.Replace(template, "");
            }
            foreach (string name in ParameterPattern.Matches(template).Cast<Match>().Select(m => m.Groups[1].Value).Distinct())
                ParameterFields.Add(new ParameterField { Name = name });
            foreach (string table in FieldPattern.Matches(template).Cast<Match>().Select(m => m.Groups[1].Value).Distinct())
                Database.Tables.Add(new Table { Name = table, Location = table });
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return TypeDescriptor.GetProperties(this);
        }

        public void ReadRecords()
        {
            CheckLogon();
        }

        public void SetParameterValue(string name, object value)
        {
            ParameterField field = ParameterFields.FirstOrDefault(p => p.Name == name);
            if (field == null)
                throw new ArgumentException("Invalid parameter field name: " + name);
            field.CurrentValue = value;
        }

        public ReportDocument OpenSubreport(string subreportName)
        {
            throw new ArgumentException("Invalid subreport name: " + subreportName);
        }

        /// <summary>
        /// The page settings and the collated flag are ignored in this stub.
        /// </summary>
        public void PrintToPrinter(PrinterSettings printerSettings, PageSettings pageSettings, bool collated)
        {
            string text = Render();
            Console.WriteLine("[{0}]{1}{2}", printerSettings.PrinterName, Environment.NewLine, text);
        }

        /// <summary>
        /// Every format type is ignored and the rendered text is written in each case, whereas
        /// Crystal Reports writes the file in the requested format, such as PDF.
        /// </summary>
        public void ExportToDisk(ExportFormatType formatType, string fileName)
        {
            File.WriteAllText(fileName, Render());
        }

        /// <summary>
        /// This stub does nothing here, whereas Crystal Reports closes the report and frees its
        /// resources.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
        }

        private void CheckLogon()
        {
            if (Database.Tables.Any(t => !t.TestConnectivity()))
                throw new InvalidOperationException("Database logon failed");
        }

        private string Render()
        {
            CheckLogon();
            if (ParameterFields.Any(p => p.CurrentValue == null))
                throw new InvalidOperationException("Missing parameter values");
            string text = ParameterPattern.Replace(template, m => Convert.ToString(ParameterFields.First(p => p.Name == m.Groups[1].Value).CurrentValue));
            return FieldPattern.Replace(text, m =>
            {
                ConnectionInfo logon = Database.Tables.First(t => t.Name == m.Groups[1].Value).LogOnInfo.ConnectionInfo;
                return string.Format("[{0}.{1}: {2} on {3}]", m.Groups[1].Value, m.Groups[2].Value, logon.DatabaseName, logon.ServerName);
            });
        }
    }

    public class Database
    {
        public List<Table> Tables { get; } = new List<Table>();
    }

    public class Table
    {
        public string Name { get; set; }
        public string Location { get; set; }
        public TableLogOnInfo LogOnInfo { get; private set; } = new TableLogOnInfo();

        public void ApplyLogOnInfo(TableLogOnInfo logOnInfo)
        {
            LogOnInfo = logOnInfo;
        }

        /// <summary>
        /// This stub only checks that a server name and a database name are set, whereas Crystal
        /// Reports tries to connect to the database.
        /// </summary>
        public bool TestConnectivity()
        {
            return !string.IsNullOrEmpty(LogOnInfo.ConnectionInfo?.ServerName) && !string.IsNullOrEmpty(LogOnInfo.ConnectionInfo.DatabaseName);
        }
    }

    public class ReportDefinition
    {
        public List<ReportObject> ReportObjects { get; } = new List<ReportObject>();
    }

    public class ReportObject
    {
        public ReportObjectKind Kind { get; set; }
    }

    public class SubreportObject : ReportObject
    {
        public string SubreportName { get; set; }
    }
}

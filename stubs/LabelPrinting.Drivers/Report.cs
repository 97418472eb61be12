// Stand-in for the CT Label Printing host's driver SDK: a report template handed to a driver.
namespace CompuTec.LabelPrinting.Drivers
{
    public class Report
    {
        public Report()
        {
        }

        public Report(string reportName, byte[] reportFile)
        {
            ReportName = reportName;
            ReportFile = reportFile;
        }

        public string ReportName { get; set; }
        public byte[] ReportFile { get; set; }
    }
}

// Stand-in for the CT Label Printing host's driver SDK: the interface the host calls a driver through.
using System.Collections.Generic;

namespace CompuTec.LabelPrinting.Drivers
{
    public interface IDriver
    {
        string TestReportFile { get; set; }
        string ShortDriverName { get; set; }
        string DriverName { get; set; }
        string DriverFileName { get; set; }
        List<IDriverProperty> DriverSettings { get; set; }

        PrintResult Print(Report report, RunParameters parameters);
        PrintResult Print(Report report, RunParameters parameters, IList<IDriverProperty> dpList);
        PrintResult Test(string printercode, string reportpath);
        PrintResult Print(Report report, RunParameters parameters, List<KeyValuePair<string, string>> repParameters, string connection);
        PrintResult Print(Report report, RunParameters parameters, List<KeyValuePair<string, string>> repParameters, string connection, IList<IDriverProperty> dpList);
    }
}

// Stand-in for the CT Label Printing host's driver SDK: what a driver answers, errors for the host to show.
using System.Collections.Generic;

namespace CompuTec.LabelPrinting.Drivers
{
    public class PrintResult
    {
        public List<KeyValuePair<int, string>> Errors { get; } = new List<KeyValuePair<int, string>>();
        public string OutputFilePdf { get; set; }
        public PrintResult OK => this;

        public void AddError(int code, string message)
        {
            Errors.Add(new KeyValuePair<int, string>(code, message));
        }
    }
}

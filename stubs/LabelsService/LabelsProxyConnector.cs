// Stand-in for the CT Labels Service connector: a plain stand-in for the hub, which is not rebuilt here.
// It is connected when its address is an absolute URI (nothing is contacted), and writes what it receives to standard output.
using System;
using System.Collections.Generic;

namespace CylaLia.LabelsService.ProxyConnector
{
    public interface ILabelsProxyConnector
    {
        bool IsConnected { get; }
        string Address { get; }
        void Print(string printer, List<string> reportItems, List<string> parameterItems);
        void NotifyToPrintPDF(string printer, string url, string fileName);
    }

    public class LabelsProxyConnector : ILabelsProxyConnector
    {
        public LabelsProxyConnector(string address)
        {
            Address = address;
            IsConnected = Uri.TryCreate(address, UriKind.Absolute, out Uri _);
        }

        public bool IsConnected { get; }
        public string Address { get; }

        public void Print(string printer, List<string> reportItems, List<string> parameterItems)
        {
            Console.WriteLine("[HUB {0}] Print on {1}", Address, printer);
            reportItems.ForEach(item => Console.WriteLine("Report item: " + item));
            parameterItems.ForEach(item => Console.WriteLine("Parameter item: " + item));
        }

        public void NotifyToPrintPDF(string printer, string url, string fileName)
        {
            Console.WriteLine("[HUB {0}] Print PDF on {1}: {2} from {3}", Address, printer, fileName, url);
        }
    }
}

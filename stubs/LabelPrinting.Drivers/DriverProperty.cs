// Stand-in for the CT Label Printing host's driver SDK: a driver setting, shown and saved by the host.
using System;
using System.Collections.Generic;

namespace CompuTec.LabelPrinting.Drivers
{
    public interface IDriverProperty
    {
        string ParameterName { get; set; }
        string ParameterCode { get; set; }
        string Description { get; set; }
        Type ValueType { get; set; }
        Type ItemSourceType { get; set; }
        List<KeyValuePair<string, string>> ItemSourceValue { get; set; }
        dynamic Value { get; set; }
    }

    public class DriverProperty : IDriverProperty
    {
        public string ParameterName { get; set; }
        public string ParameterCode { get; set; }
        public string Description { get; set; }
        public Type ValueType { get; set; }
        public Type ItemSourceType { get; set; }
        public List<KeyValuePair<string, string>> ItemSourceValue { get; set; }
        public dynamic Value { get; set; }
    }
}

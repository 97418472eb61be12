// Stand-in for the Crystal Reports engine (CrystalDecisions.Shared): the types the Crystal driver uses.
using System.Collections.Generic;

namespace CrystalDecisions.Shared
{
    public enum ConnectionInfoType { SQL, CRQE }

    public enum ExportFormatType { PortableDocFormat }

    public enum ReportObjectKind { FieldObject, TextObject, SubreportObject }

    public enum ParameterType { ReportParameter }

    public class ConnectionInfo
    {
        public ConnectionInfoType Type { get; set; }
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public bool IntegratedSecurity { get; set; }
        public NameValuePairs2 Attributes { get; } = new NameValuePairs2();

        public void SetLogonProperties(NameValuePairs2 properties)
        {
            properties.ForEach(p => Attributes.Set(p.Name, p.Value));
        }
    }

    public class TableLogOnInfo
    {
        public ConnectionInfo ConnectionInfo { get; set; } = new ConnectionInfo();
    }

    public class NameValuePair2
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class NameValuePairs2 : List<NameValuePair2>
    {
        public NameValuePairs2 Collection => this;

        public void Set(string name, object value)
        {
            RemoveAll(p => p.Name == name);
            Add(new NameValuePair2 { Name = name, Value = value });
        }
    }

    public class ParameterField
    {
        public string Name { get; set; }
        public ParameterType ReportParameterType { get; set; }
        public object CurrentValue { get; set; }
    }
}

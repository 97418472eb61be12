// Stand-in for the CT Label Printing host's driver SDK: the values of one print request.
using System;

namespace CompuTec.LabelPrinting.Drivers
{
    public class RunParameters
    {
        public int IntPar1 { get; set; }
        public int IntPar2 { get; set; }
        public int IntPar3 { get; set; }
        public int IntPar4 { get; set; }
        public int IntPar5 { get; set; }
        public int IntPar6 { get; set; }
        public int IntPar7 { get; set; }
        public int IntPar8 { get; set; }
        public int IntPar9 { get; set; }
        public int IntPar10 { get; set; }
        public string StringPar1 { get; set; }
        public string StringPar2 { get; set; }
        public string StringPar3 { get; set; }
        public string StringPar4 { get; set; }
        public string StringPar5 { get; set; }
        public string StringPar6 { get; set; }
        public string StringPar7 { get; set; }
        public string StringPar8 { get; set; }
        public string StringPar9 { get; set; }
        public string StringPar10 { get; set; }
        public string StringPar11 { get; set; }
        public string StringPar12 { get; set; }
        public string StringPar13 { get; set; }
        public string StringPar14 { get; set; }
        public string StringPar15 { get; set; }
        public string StringPar16 { get; set; }
        public string StringPar17 { get; set; }
        public string StringPar18 { get; set; }
        public string StringPar19 { get; set; }
        public string StringPar20 { get; set; }
        public string StringPar21 { get; set; }
        public string StringPar22 { get; set; }
        public string StringPar23 { get; set; }
        public string StringPar24 { get; set; }
        public string StringPar25 { get; set; }
        public string StringPar26 { get; set; }
        public string StringPar27 { get; set; }
        public string StringPar28 { get; set; }
        public string StringPar29 { get; set; }
        public string StringPar30 { get; set; }
        public decimal NumericPar1 { get; set; }
        public decimal NumericPar2 { get; set; }
        public decimal NumericPar3 { get; set; }
        public decimal NumericPar4 { get; set; }
        public decimal NumericPar5 { get; set; }
        public decimal NumericPar6 { get; set; }
        public decimal NumericPar7 { get; set; }
        public decimal NumericPar8 { get; set; }
        public decimal NumericPar9 { get; set; }
        public decimal NumericPar10 { get; set; }
        public decimal NumericPar11 { get; set; }
        public decimal NumericPar12 { get; set; }
        public decimal NumericPar13 { get; set; }
        public decimal NumericPar14 { get; set; }
        public decimal NumericPar15 { get; set; }
        public DateTime DatePar1 { get; set; }
        public DateTime DatePar2 { get; set; }
        public DateTime DatePar3 { get; set; }
        public DateTime DatePar4 { get; set; }
        public DateTime DatePar5 { get; set; }
        public DateTime DatePar6 { get; set; }
        public DateTime DatePar7 { get; set; }
        public DateTime DatePar8 { get; set; }
        public DateTime DatePar9 { get; set; }
        public DateTime DatePar10 { get; set; }
        public int NoOfCopies { get; set; }
        public int StartFrom { get; set; }
        public int RequestId { get; set; }
        public string PrinterCode { get; set; }
        public string TemplateCode { get; set; }
    }
}

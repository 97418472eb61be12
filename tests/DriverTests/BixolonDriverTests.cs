using BixolonDriver;
using CompuTec.LabelPrinting.Drivers;
using System;
using System.IO;
using System.Text;
using Xunit;

namespace DriverTests
{
    public class BixolonDriverTests
    {
        private readonly BixolonHandler handler = new BixolonHandler();

        /// <summary>
        /// The template text is encoded in code page 1250, so the bytes handed to the driver are
        /// not UTF-8.
        /// </summary>
        private static Report Template(string text)
        {
            return new Report("label.prn", Encoding.GetEncoding(1250).GetBytes(text));
        }

        [Fact]
        public void PrintSendsEachCopyWithItsOwnCopyNumber()
        {
            var date = new DateTime(2026, 12, 10);
            var parameters = new RunParameters { PrinterCode = "LabelPrinter", StringPar1 = "Żółw", IntPar1 = 3, NumericPar1 = 2.5m, DatePar1 = date, NoOfCopies = 2, StartFrom = 4 };

            string output = ConsoleOutput.Of(() => handler.Print(Template("StringPar1 IntPar1 NumericPar1 DatePar1 NoOfCopies CCNo;"), parameters, handler.DriverSettings), out PrintResult result);

            Assert.Empty(result.Errors);
            // Each placeholder is replaced by its parameter's value and CCNo by the copy number:
            // with StartFrom 4 and two copies, the labels carry 5 and 6.
            string label = "Żółw 3 2.5 " + date.ToShortDateString() + " 2 ";
            Assert.Equal("[LabelPrinter]\n" + label + "5;\n[LabelPrinter]\n" + label + "6;\n", output);
        }

        [Fact]
        public void TestSendsTheShippedTestLabel()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, handler.TestReportFile);

            string output = ConsoleOutput.Of(() => handler.Test("LabelPrinter", path), out PrintResult result);

            Assert.Empty(result.Errors);
            Assert.Equal("[LabelPrinter]\n" + File.ReadAllText(path).Replace(Environment.NewLine, "\n") + "\n", output);
        }

        [Fact]
        public void AnUnknownPrinterCannotBeConnected()
        {
            string output = ConsoleOutput.Of(() => handler.Print(Template("IntPar1"), new RunParameters { PrinterCode = "Nowhere" }), out PrintResult print);
            output += ConsoleOutput.Of(() => handler.Test("Nowhere", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, handler.TestReportFile)), out PrintResult test);

            Assert.Equal("", output);
            Assert.Equal(2, Assert.Single(print.Errors).Key);
            Assert.Equal("Couldn't connect to printer", print.Errors[0].Value);
            Assert.Equal(2, Assert.Single(test.Errors).Key);
        }

        [Fact]
        public void LongerPlaceholdersAreReplacedFirst()
        {
            var parameters = new RunParameters { PrinterCode = "LabelPrinter", IntPar1 = 1, IntPar10 = 10, StringPar1 = "one", StringPar10 = "ten", NumericPar1 = 1, NumericPar15 = 15, DatePar1 = DateTime.MinValue };

            // Replacing IntPar1 first would still give 10 here, but StringPar10 would become one0
            // and NumericPar15 would become 115, so those two catch the wrong order.
            string output = ConsoleOutput.Of(() => handler.Print(Template("IntPar10,IntPar1,StringPar10,StringPar1,NumericPar15,NumericPar1"), parameters), out PrintResult result);

            Assert.Equal("[LabelPrinter]\n10,1,ten,one,15,1\n", output);
        }
    }
}

/*
 * Fills run-parameter values into a text by swapping each placeholder, made of a prefix followed
 * by a parameter name, for that parameter's value converted to a string. A single method copies
 * the input into one StringBuilder, applies a fixed chain of replacements in a set order and
 * writes the result back through its ref argument. The class stores nothing between calls, so
 * calls need no particular order and share no state.
 */
using CompuTec.LabelPrinting.Drivers;
using System;
using System.Text;

namespace CrystalDriver
{
    /// <summary>
    /// Replaces parameter placeholders in an output file name with the values of the run parameters.
    /// </summary>
    public class OutputTools
    {
        public void PrepareOutputFileName(ref string blobstring, RunParameters parameters, string prefix = "@")
        {
            // Within each family the two-digit names are replaced before the one-digit ones, and
            // that order must be kept when adding parameters. For example, with IntPar1 = 7 and
            // IntPar10 = 42, "@IntPar10" becomes "42". If IntPar1 ran first, it would match the
            // start of "@IntPar10" and give "70". The same rule covers StringPar10–30,
            // NumericPar10–15 and DatePar10, which all come before their single-digit partners.
            // The replacements run one after another on the same buffer, so a substituted value
            // that itself contains a later placeholder is replaced again. For example, StringPar1
            // = "@NumericPar2" ends up as NumericPar2's value. Any null string parameter simply
            // removes its placeholder, since StringBuilder.Replace with a null new value deletes
            // the matches. Both "@NumberOfCopies" and "@NoOfCopies" map to NoOfCopies, and neither
            // name is a prefix of the other, so their relative order does not matter.
            blobstring = new StringBuilder(blobstring)
                    .Replace(prefix + "IntPar10", parameters.IntPar10.ToString())
                    .Replace(prefix + "IntPar1", parameters.IntPar1.ToString())
                    .Replace(prefix + "IntPar2", parameters.IntPar2.ToString())
                    .Replace(prefix + "IntPar3", parameters.IntPar3.ToString())
                    .Replace(prefix + "IntPar4", parameters.IntPar4.ToString())
                    .Replace(prefix + "IntPar5", parameters.IntPar5.ToString())
                    .Replace(prefix + "IntPar6", parameters.IntPar6.ToString())
                    .Replace(prefix + "IntPar7", parameters.IntPar7.ToString())
                    .Replace(prefix + "IntPar8", parameters.IntPar8.ToString())
                    .Replace(prefix + "IntPar9", parameters.IntPar9.ToString())
                    .Replace(prefix + "StringPar10", parameters.StringPar10)
                    .Replace(prefix + "StringPar11", parameters.StringPar11)
                    .Replace(prefix + "StringPar12", parameters.StringPar12)
                    .Replace(prefix + "StringPar13", parameters.StringPar13)
                    .Replace(prefix + "StringPar14", parameters.StringPar14)
                    .Replace(prefix + "StringPar15", parameters.StringPar15)
                    .Replace(prefix + "StringPar16", parameters.StringPar16)
                    .Replace(prefix + "StringPar17", parameters.StringPar17)
                    .Replace(prefix + "StringPar18", parameters.StringPar18)
                    .Replace(prefix + "StringPar19", parameters.StringPar19)
                    .Replace(prefix + "StringPar20", parameters.StringPar20)
                    .Replace(prefix + "StringPar21", parameters.StringPar21)
                    .Replace(prefix + "StringPar22", parameters.StringPar22)
                    .Replace(prefix + "StringPar23", parameters.StringPar23)
                    .Replace(prefix + "StringPar24", parameters.StringPar24)
                    .Replace(prefix + "StringPar25", parameters.StringPar25)
                    .Replace(prefix + "StringPar26", parameters.StringPar26)
                    .Replace(prefix + "StringPar27", parameters.StringPar27)
                    .Replace(prefix + "StringPar28", parameters.StringPar28)
                    .Replace(prefix + "StringPar29", parameters.StringPar29)
                    .Replace(prefix + "StringPar30", parameters.StringPar30)
                    .Replace(prefix + "StringPar1", parameters.StringPar1)
                    .Replace(prefix + "StringPar2", parameters.StringPar2)
                    .Replace(prefix + "StringPar3", parameters.StringPar3)
                    .Replace(prefix + "StringPar4", parameters.StringPar4)
                    .Replace(prefix + "StringPar5", parameters.StringPar5)
                    .Replace(prefix + "StringPar6", parameters.StringPar6)
                    .Replace(prefix + "StringPar7", parameters.StringPar7)
                    .Replace(prefix + "StringPar8", parameters.StringPar8)
                    .Replace(prefix + "StringPar9", parameters.StringPar9)

                    .Replace(prefix + "NumericPar10", parameters.NumericPar10.ToString())
                    .Replace(prefix + "NumericPar11", parameters.NumericPar11.ToString())
                    .Replace(prefix + "NumericPar12", parameters.NumericPar12.ToString())
                    .Replace(prefix + "NumericPar13", parameters.NumericPar13.ToString())
                    .Replace(prefix + "NumericPar14", parameters.NumericPar14.ToString())
                    .Replace(prefix + "NumericPar15", parameters.NumericPar15.ToString())

                    .Replace(prefix + "NumericPar1", parameters.NumericPar1.ToString())
                    .Replace(prefix + "NumericPar2", parameters.NumericPar2.ToString())
                    .Replace(prefix + "NumericPar3", parameters.NumericPar3.ToString())
                    .Replace(prefix + "NumericPar4", parameters.NumericPar4.ToString())
                    .Replace(prefix + "NumericPar5", parameters.NumericPar5.ToString())
                    .Replace(prefix + "NumericPar6", parameters.NumericPar6.ToString())
                    .Replace(prefix + "NumericPar7", parameters.NumericPar7.ToString())
                    .Replace(prefix + "NumericPar8", parameters.NumericPar8.ToString())
                    .Replace(prefix + "NumericPar9", parameters.NumericPar9.ToString())

                    .Replace(prefix + "DatePar10", parameters.DatePar10.ToShortDateString())
                    .Replace(prefix + "DatePar1", parameters.DatePar1.ToShortDateString())
                    .Replace(prefix + "DatePar2", parameters.DatePar2.ToShortDateString())
                    .Replace(prefix + "DatePar3", parameters.DatePar3.ToShortDateString())
                    .Replace(prefix + "DatePar4", parameters.DatePar4.ToShortDateString())
                    .Replace(prefix + "DatePar5", parameters.DatePar5.ToShortDateString())
                    .Replace(prefix + "DatePar6", parameters.DatePar6.ToShortDateString())
                    .Replace(prefix + "DatePar7", parameters.DatePar7.ToShortDateString())
                    .Replace(prefix + "DatePar8", parameters.DatePar8.ToShortDateString())
                    .Replace(prefix + "DatePar9", parameters.DatePar9.ToShortDateString())
                    .Replace(prefix + "NumberOfCopies", parameters.NoOfCopies.ToString())
                    .Replace(prefix + "NoOfCopies", parameters.NoOfCopies.ToString())
                    .Replace(prefix + "RequestId", parameters.RequestId.ToString())
                    .Replace(prefix + "TemplateCode", parameters.TemplateCode.ToString())
                    .Replace(prefix + "PrinterCode", parameters.PrinterCode.ToString())
                    .ToString();

        }

    }
}

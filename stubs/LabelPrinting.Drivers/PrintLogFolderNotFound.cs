// Stand-in for the CT Label Printing host's driver SDK: the driver's print log folder is missing.
using System;

namespace CompuTec.LabelPrinting.Core.Exceptions
{
    public class PrintLogFolderNotFound : Exception
    {
        public PrintLogFolderNotFound() : base("Print log folder not found")
        {
        }
    }
}

// Stand-in for SAP Business One's DI API: a company's blobs are the files <folder>/<Table>/<key value>.
using System;
using System.Collections.Generic;
using System.IO;

namespace SAPbobsCOM
{
    public enum CompanyServiceDataInterfaces { csdiBlobParams, csdiBlob }

    public class CompanyService
    {
        private readonly string folder;

        public CompanyService(string folder)
        {
            this.folder = folder;
        }

        public object GetDataInterface(CompanyServiceDataInterfaces dataInterface)
        {
            return dataInterface == CompanyServiceDataInterfaces.csdiBlob ? (object)new Blob() : new BlobParams();
        }

        /// <summary>
        /// This stub reads the file named by the first key segment and ignores Field, whereas the
        /// DI API reads the Field column of the record all key segments match.
        /// </summary>
        public Blob GetBlob(BlobParams blobParams)
        {
            string path = Path.Combine(folder, blobParams.Table, blobParams.BlobTableKeySegments[0].Value);
            if (!File.Exists(path))
                throw new InvalidOperationException("No matching records found: " + blobParams.Table + " " + blobParams.BlobTableKeySegments[0].Value);
            return new Blob { Content = Convert.ToBase64String(File.ReadAllBytes(path)) };
        }
    }

    public class BlobParams
    {
        public string Table { get; set; }
        public string Field { get; set; }
        public BlobTableKeySegments BlobTableKeySegments { get; } = new BlobTableKeySegments();
    }

    public class BlobTableKeySegments : List<BlobTableKeySegment>
    {
        public BlobTableKeySegment Add()
        {
            var segment = new BlobTableKeySegment();
            base.Add(segment);
            return segment;
        }
    }

    public class BlobTableKeySegment
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class Blob
    {
        public string Content { get; set; }
    }
}

using System.Collections.Generic;

namespace BarcodeOCR.Contracts.Models
{
    /// <summary>
    /// One output document of a split: the barcode text that names it, its page numbers, whether
    /// it goes to the error folder, and the output path once assigned.
    /// </summary>
    public class SplitCommandTableModel
    {
        public SplitCommandTableModel()
        {
            BarcodeText = "";
            PageNumbers = new List<int>();
        }

        public SplitCommandTableModel(string barcodeText, List<int> pageNumbers, bool isErrorDocument)
            : this()
        {
            BarcodeText = barcodeText;
            PageNumbers = pageNumbers ?? new List<int>();
            IsErrorDocument = isErrorDocument;
        }

        public string BarcodeText { get; set; }
        public List<int> PageNumbers { get; set; }
        public bool IsErrorDocument { get; set; }
        public ErrorReason ErrorReason { get; set; }
        public string FullOutputPath { get; set; }
        public string OutputSubFolder { get; set; }
        /// <summary>A file name given by the subfolder script; it replaces the barcode text in the name.</summary>
        public string FileNameWithExtension { get; set; }
        public int CountOfRemovedPages { get; set; }

        public override string ToString()
        {
            return string.Format("Barcode '{0}', pages [{1}], error {2} ({3}), output '{4}'",
                BarcodeText, string.Join(",", PageNumbers), IsErrorDocument, ErrorReason, FullOutputPath);
        }
    }
}

/*
 * Holds one page's number, its barcodes and its recognized text; Barcodes starts as an empty list.
 */
using System.Collections.Generic;

namespace BarcodeOCR.PowerShellModels
{
    public class Page
    {
        public Page()
        {
            Barcodes = new List<Barcode>();
        }

        public int Number { get; set; }
        public List<Barcode> Barcodes { get; set; }
        public string RecognizedText { get; set; }
    }
}

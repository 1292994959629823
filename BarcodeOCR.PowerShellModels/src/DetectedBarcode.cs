/*
 * Plain data holder pairing a page number with a barcode's text and type.
 */
using System;

namespace BarcodeOCR.PowerShellModels
{
    public class DetectedBarcode
    {

        public int Page { get; set; }
        public string BarcodeText { get; set; }
        public string Type { get; set; }
    }
}

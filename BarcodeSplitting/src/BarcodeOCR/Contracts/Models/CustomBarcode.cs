namespace BarcodeOCR.Contracts.Models
{
    /// <summary>
    /// A valid barcode of a file: its text, its page (1-based) and type, and the reader's barcode
    /// it came from.
    /// </summary>
    public class CustomBarcode
    {
        public string BarcodeString { get; set; }
        public int Page { get; set; }
        public string Type { get; set; }
        public GenericBarcode SourceInformation { get; set; }
    }
}

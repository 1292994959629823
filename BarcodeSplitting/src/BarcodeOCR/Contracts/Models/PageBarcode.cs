namespace BarcodeOCR.Contracts.Models
{
    /// <summary>
    /// A barcode read from one page (1-based), before filtering.
    /// </summary>
    public class PageBarcode
    {
        public GenericBarcode Barcode { get; set; }
        public int Page { get; set; }
        public string Type { get; set; }
    }
}

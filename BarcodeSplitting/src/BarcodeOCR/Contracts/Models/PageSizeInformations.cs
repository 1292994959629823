namespace BarcodeOCR.Contracts.Models
{
    /// <summary>
    /// The size of one scanned page.
    /// </summary>
    public class PageSizeInformations
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int PageNumber { get; set; }
    }
}

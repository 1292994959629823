namespace BarcodeOCR.PowerShellModels
{
    /// <summary>
    /// One barcode read on a page, with its position on that page.
    /// </summary>
    public class Barcode
    {
        public string Text { get; set; }
        public string Type { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }
}

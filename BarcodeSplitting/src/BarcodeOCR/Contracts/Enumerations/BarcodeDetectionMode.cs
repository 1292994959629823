namespace BarcodeOCR.Contracts.Enumerations
{
    /// <summary>
    /// Grid layout used to place barcode areas on a page.
    /// </summary>
    public enum BarcodeDetectionMode
    {
        SIMPLE = 0,
        COMPLEX = 1
    }
}

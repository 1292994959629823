namespace BarcodeSplitting
{
    /// <summary>
    /// Orders barcodes by page: the same order as CustomBarcodeComparer.
    /// </summary>
    internal class BarcodePageSorter : CustomBarcodeComparer
    {
    }
}

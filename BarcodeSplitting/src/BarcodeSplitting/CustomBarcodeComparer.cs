using System.Collections.Generic;
using BarcodeOCR.Contracts.Models;

namespace BarcodeSplitting
{
    /// <summary>
    /// Orders barcodes by page, lowest first; null sorts first.
    /// </summary>
    internal class CustomBarcodeComparer : IComparer<CustomBarcode>
    {
        public int Compare(CustomBarcode x, CustomBarcode y)
        {
            if (x == null)
                return y == null ? 0 : -1;
            if (y == null)
                return 1;
            return x.Page.CompareTo(y.Page);
        }
    }
}

using System.Drawing;

namespace BarcodeSplitting
{
    /// <summary>
    /// One numbered area of a page's barcode grid (PageLayout).
    /// </summary>
    internal class BarcodeArea
    {
        public int Position { get; set; }
        public Rectangle Rectangle { get; set; }
    }
}

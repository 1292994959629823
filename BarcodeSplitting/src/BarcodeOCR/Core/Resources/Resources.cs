namespace BarcodeOCR.Core.Resources
{
    /// <summary>
    /// Named log and report texts (plain text, not hidden).
    /// </summary>
    internal static class Resources
    {
        internal static string doImageSplitting { get { return "Splitting image file into single pages: "; } }
        internal static string processingPage { get { return "Processing page "; } }
        internal static string slashSeperator { get { return " / "; } }
        internal static string validBarcodeString { get { return "Valid barcode found: "; } }
        internal static string splitOn { get { return "|"; } }
        internal static string fileSplittingCompleted { get { return "File splitting completed."; } }
    }
}

/*
 * Picks a page's output subfolder by scanning the barcodes for the folder-separator type and
 * keeping the text of the one on the latest page at or before that page. Resolve,
 * GetValidSubFolder and GetFolderNameFromBarcodes hand their arguments straight to
 * ResolveSubFolder, so all four give the same result.
 */
using BarcodeOCR.Contracts.Models;

namespace BarcodeSplitting
{
    /// <summary>
    /// The output subfolder of a page: the text of the last folder-separator barcode on or before
    /// that page. Empty when no separator type is configured or none precedes the page.
    /// </summary>
    internal static class SubFolderResolver
    {
        internal static string ResolveSubFolder(CustomBarcode[] barcodes, int page, string folderSeparatorBarcodeType)
        {
            if (barcodes == null || string.IsNullOrEmpty(folderSeparatorBarcodeType))
                return "";
            string folder = "";
            int folderPage = int.MinValue;
            foreach (CustomBarcode barcode in barcodes)
            {
                // Skips barcodes after the page and those before the best separator so far; the
                // test is strict, so of two separators on one page the later array entry wins.
                // Example: separators on pages 1 and 3 give page 2 the text of page 1 and page 4
                // that of page 3.
                if (barcode == null || barcode.Page > page || barcode.Page < folderPage)
                    continue;
                // The type string is matched ordinally and case-sensitively.
                string type = barcode.SourceInformation != null ? barcode.SourceInformation.TypeString : barcode.Type;
                if (type != folderSeparatorBarcodeType)
                    continue;
                folder = barcode.BarcodeString ?? "";
                folderPage = barcode.Page;
            }
            return folder;
        }

        internal static string Resolve(CustomBarcode[] barcodes, int page, string folderSeparatorBarcodeType)
        {
            return ResolveSubFolder(barcodes, page, folderSeparatorBarcodeType);
        }

        internal static string GetValidSubFolder(CustomBarcode[] barcodes, int page, string folderSeparatorBarcodeType)
        {
            return ResolveSubFolder(barcodes, page, folderSeparatorBarcodeType);
        }

        internal static string GetFolderNameFromBarcodes(CustomBarcode[] barcodes, int page, string folderSeparatorBarcodeType)
        {
            return ResolveSubFolder(barcodes, page, folderSeparatorBarcodeType);
        }
    }
}

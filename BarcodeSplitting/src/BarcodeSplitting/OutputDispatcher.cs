/*
 * Chooses how a split result is written: as a PDF through PdfProcessor.SaveAsPdf or as a
 * multi-page TIFF through TiffWriter. The choice depends on whether the source is a multi-page
 * TIFF and on the ConvertImagesToPdf setting. The two methods test these inputs in a different
 * order, and each returns the writer's result unchanged.
 */
using BarcodeOCR.Contracts.Models;
using System;

namespace BarcodeSplitting
{
    internal static class OutputDispatcher
    {
        internal static bool SaveBarcodedImage(BarcodeOCR.Contracts.Models.QueueData queueData, BarcodeOCR.Contracts.Models.SplitCommandTableModel splitCommand, BarcodeOCR.Contracts.Models.CustomBarcode[] barcodes)
        {
            // The multi-page test comes first, so a single-page image goes to SaveAsPdf with false
            // even when ConvertImagesToPdf is on.
            if (queueData.ImageIsMultiPageTiffFile)
            {
                // MultiPageTIFF needs special handling
                if (queueData.ConfigData.ConvertImagesToPdf)
                {
                    // Convert pages to PDFs
                    return new PdfProcessor().SaveAsPdf(queueData, splitCommand, barcodes, true);
                }
                else
                {
                    // Write complete MultiPageTiff
                    return TiffWriter.WriteMultiPageTiff(queueData, splitCommand, barcodes);
                }
            }
            else
            {
                // Not a MultiPageTIFF, use simple handling
                return new PdfProcessor().SaveAsPdf(queueData, splitCommand, barcodes, false);
            }
        }
        /// <summary>
        /// The conversion setting is tested first, so with ConvertImagesToPdf on, every image goes
        /// to SaveAsPdf with true, single-page images included; SaveBarcodedImage would pass false
        /// for those. Without conversion, multi-page TIFFs use TiffWriter.SaveMultiPageTiff here
        /// rather than WriteMultiPageTiff.
        /// </summary>
        internal static bool SaveImageWithPdfFirst(BarcodeOCR.Contracts.Models.QueueData queueData, BarcodeOCR.Contracts.Models.SplitCommandTableModel splitCommand, BarcodeOCR.Contracts.Models.CustomBarcode[] barcodes)
        {
            if (queueData.ConfigData.ConvertImagesToPdf)
            {
                // Convert pages to PDFs
                return new PdfProcessor().SaveAsPdf(queueData, splitCommand, barcodes, true);
            }
            else
            {
                if (queueData.ImageIsMultiPageTiffFile)
                {
                    // MultiPageTIFF needs special handling
                    return TiffWriter.SaveMultiPageTiff(queueData, splitCommand, barcodes);
                }
                else
                {
                    // Not a MultiPageTIFF, use simple handling
                    return new PdfProcessor().SaveAsPdf(queueData, splitCommand, barcodes, false);
                }
            }

        }
    }
}

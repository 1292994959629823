using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using BarcodeOCR.Contracts.Configuration;
using BarcodeOCR.Contracts.Models;
using BarcodeOCR.Core.Collection;
using NLog;
using ZXing;

namespace BarcodeSplitting
{
    /// <summary>
    /// Reads the barcodes of every page of a queued file with ZXing.Net: PDF pages are rendered
    /// first, TIFF frames and single images are read as they are.
    /// </summary>
    internal class BarcodeReaderService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// PDF pages are rendered at this resolution before they are read.
        /// </summary>
        private const int PdfRenderResolution = 200;

        /// <summary>
        /// Reads all barcodes of all pages, records each page's size in the queue data, keeps the
        /// whole result in <see cref="QueueData.RecognitionResultsTotal"/> and returns the valid
        /// barcodes. Only the formats that the configuration's BarCodeType names are read.
        /// </summary>
        internal CustomBarcode[] RecognizeBarcodes(QueueData qd, bool createLogOutput, PriorityQueue<QueueData> documentQueue, ref bool stopBarcodeReading, int pagesPerImage)
        {
            List<PageBarcode> barcodeList = new List<PageBarcode>();
            BarcodeReader reader = CreateReader(qd.ConfigData.BarCodeType);

            if (FileNameBuilder.IsMultiPageExtension(qd.FilePath))
            {
                using (Vintasoft.Imaging.Pdf.PdfDocument pdfDocument = new Vintasoft.Imaging.Pdf.PdfDocument(qd.FilePath))
                {
                    for (int i = 0; i < pdfDocument.Pages.Count; i++)
                    {
                        using (Bitmap page = RenderPdfPage(pdfDocument.Pages[i]))
                        {
                            ReadPage(reader, page, i + 1, qd, barcodeList);
                        }
                    }
                }
            }
            else
            {
                using (Image image = Image.FromFile(qd.FilePath))
                {
                    int frameCount = TiffPageCounter.CountFrames(image);
                    for (int frame = 0; frame < frameCount; frame++)
                    {
                        if (frameCount > 1)
                            image.SelectActiveFrame(FrameDimension.Page, frame);
                        using (Bitmap page = new Bitmap(image))
                        {
                            ReadPage(reader, page, frame + 1, qd, barcodeList);
                        }
                    }
                }
            }

            if (createLogOutput)
            {
                foreach (PageBarcode barcode in barcodeList)
                    Logger.Debug(string.Format(" Page {0}: {1} '{2}'", barcode.Page, barcode.Type, barcode.Barcode.BarcodeString));
            }
            Logger.Trace(string.Format(" {0} barcode(s) read on {1} page(s)", barcodeList.Count, qd.PageSizeInformations.Count));

            CustomBarcode[] barcodes = FilterValidBarcodes(barcodeList, qd.ConfigData, qd.FilePath, qd);
            qd.RecognitionResultsTotal = barcodes.ToList();
            return barcodes;
        }

        /// <summary>
        /// Turns the page barcodes into <see cref="CustomBarcode"/>s (same text, page and type; the
        /// read barcode as source information) and leaves out those without text.
        /// </summary>
        internal static CustomBarcode[] FilterValidBarcodes(List<PageBarcode> barcodeList, ConfigurationData configData, string filePath, QueueData queueData)
        {
            List<CustomBarcode> barcodes = new List<CustomBarcode>();
            foreach (PageBarcode pageBarcode in barcodeList)
            {
                if (pageBarcode.Barcode == null || string.IsNullOrEmpty(pageBarcode.Barcode.BarcodeString))
                {
                    Logger.Trace(string.Format(" Barcode without text on page {0} of '{1}' left out", pageBarcode.Page, filePath));
                    continue;
                }
                barcodes.Add(new CustomBarcode
                {
                    BarcodeString = pageBarcode.Barcode.BarcodeString,
                    Page = pageBarcode.Page,
                    Type = pageBarcode.Type,
                    SourceInformation = pageBarcode.Barcode
                });
            }
            return barcodes.ToArray();
        }

        /// <summary>
        /// A reader for the comma-separated ZXing format names of the configuration; an empty
        /// value reads every format.
        /// </summary>
        private static BarcodeReader CreateReader(string barCodeType)
        {
            BarcodeReader reader = new BarcodeReader();
            reader.Options.TryHarder = true;
            List<BarcodeFormat> formats = new List<BarcodeFormat>();
            foreach (string name in (barCodeType ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                BarcodeFormat format;
                if (Enum.TryParse(name.Trim(), true, out format))
                    formats.Add(format);
                else
                    Logger.Warn("Unknown barcode type '" + name.Trim() + "' is not read");
            }
            if (formats.Count > 0)
                reader.Options.PossibleFormats = formats;
            return reader;
        }

        private static Bitmap RenderPdfPage(Vintasoft.Imaging.Pdf.Tree.PdfPage pdfPage)
        {
            // The settings belong to the document, so the previous resolution is restored.
            Vintasoft.Imaging.Codecs.Decoders.PdfRenderingSettings settings = pdfPage.Document.RenderingSettings;
            Vintasoft.Imaging.Resolution previousResolution = settings.Resolution;
            settings.Resolution = new Vintasoft.Imaging.Resolution(PdfRenderResolution, PdfRenderResolution);
            try
            {
                using (Vintasoft.Imaging.VintasoftImage image = pdfPage.Render())
                {
                    return image.GetAsBitmap();
                }
            }
            finally
            {
                settings.Resolution = previousResolution;
            }
        }

        /// <summary>
        /// Records the page size and adds every barcode of the page with its position and its
        /// format name as type.
        /// </summary>
        private static void ReadPage(BarcodeReader reader, Bitmap page, int pageNumber, QueueData qd, List<PageBarcode> barcodeList)
        {
            qd.PageSizeInformations.Add(new PageSizeInformations
            {
                Width = page.Width,
                Height = page.Height,
                PageNumber = pageNumber
            });

            Result[] results = reader.DecodeMultiple(page);
            if (results == null)
                return;
            foreach (Result result in results)
            {
                ResultPoint[] points = (result.ResultPoints ?? new ResultPoint[0]).Where(p => p != null).ToArray();
                object orientation = null;
                if (result.ResultMetadata != null)
                    result.ResultMetadata.TryGetValue(ResultMetadataType.ORIENTATION, out orientation);
                string type = result.BarcodeFormat.ToString();
                barcodeList.Add(new PageBarcode
                {
                    Barcode = new GenericBarcode
                    {
                        BarcodeString = result.Text,
                        BarcodeData = result.RawBytes,
                        Left = points.Length > 0 ? (int)points.Min(p => p.X) : 0,
                        Top = points.Length > 0 ? (int)points.Min(p => p.Y) : 0,
                        Right = points.Length > 0 ? (int)points.Max(p => p.X) : 0,
                        Bottom = points.Length > 0 ? (int)points.Max(p => p.Y) : 0,
                        TypeString = type,
                        Angle = orientation != null ? Convert.ToInt32(orientation) : 0
                    },
                    Page = pageNumber,
                    Type = type
                });
            }
        }
    }
}

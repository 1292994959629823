/*
 * Finds barcodes with Aspose.BarCode in the file named by a QueueData and returns the ones that
 * BarcodeReaderService.FilterValidBarcodes keeps. Files whose extension FileNameBuilder accepts
 * are handled as images, and multi-page TIFFs are scanned frame by frame. Every other file is
 * opened as a PDF with Vintasoft and rendered page by page to JPEG before decoding. Each hit
 * becomes a PageBarcode with a 1-based page number, and the page sizes are appended to the queue
 * data's PageSizeInformations as a side effect. Only text, bytes, angle and checksum come from the
 * reader, and the four edge coordinates are set to 0 in every branch.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.IO;
using NLog;

using Vintasoft.Imaging;
using Vintasoft.Imaging.Pdf.Tree;

using Aspose.BarCode.BarCodeRecognition;

using BarcodeOCR.Contracts.Models;
using BarcodeOCR.Core.Collection;

namespace BarcodeSplitting
{
    /// <summary>
    /// Wraps Aspose.BarCode recognition for one queue item at a time, and the constructor applies
    /// the library license when an instance is created.
    /// </summary>
    internal class AztecBarcodeSearcher
    {
        /// <summary>
        /// Creates a new Object from the Class AztecBarcodeSearcher.
        /// </summary>
        public AztecBarcodeSearcher()
        {
            _logger.Debug("'Aspose.BarCode' library: Entered");

            // The license is loaded by bare file name, so the file has to be found under the name
            // "Aspose.BarCode.lic" by the library's own lookup when the searcher is created.
            Aspose.BarCode.License licenseAsposeBarcode = new Aspose.BarCode.License();
            licenseAsposeBarcode.SetLicense("Aspose.BarCode.lic");
        }
        #region Attributes
        /// <summary>
        /// Shared by all instances and by the static helpers, since it is a static field.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        #endregion




        /// <summary>
        /// Helper method to decode barcodes from supported file formats.
        /// </summary>
        /// <param name="queueData"></param>
        /// <param name="barcodeList"></param>
        private static void ReadBarcodesFromImageFile(ref QueueData queueData,
            ref List<PageBarcode> barcodeList)
        {
            // Reads straight from the file path, and each Read call moves to the next barcode
            // found until none are left.
            using (BarCodeReader reader = new BarCodeReader(queueData.FilePath, BarCodeReadType.BarCode))
            {
                while (reader.Read())
                {

                    _logger.Debug("Read Barcode");

                    // The reader gives no positions here, so Bottom, Top, Left and Right stay 0,
                    // and TypeString is the fixed text "barcode" rather than the detected
                    // symbology.
                    GenericBarcode fbc = new GenericBarcode
                    {
                        BarcodeString = reader.GetCodeText(),
                        BarcodeData = reader.GetCodeBytes(),
                        Bottom = 0,
                        Top = 0,
                        Left = 0,
                        Right = 0,
                        TypeString = "barcode",
                        Angle = reader.GetAngle(),
                        Checksum = reader.GetCheckSum()
                    };
                    // A plain image or single-page TIFF is treated as one page, so every barcode
                    // from it is assigned to page 1.
                    PageBarcode currentBarcode = new PageBarcode
                    {
                        Barcode = fbc,
                        Page = 1,
                        Type = "barcode"
                    };

                    barcodeList.Add(currentBarcode);
                }
            }
            // Runs once after the read loop, even when no barcode was found, and records the size
            // of image index 0 as the only page size entry.
            PageSizeInformations currentPageSizeInformations = PageLayout.LoadPageSize(queueData.FilePath, 0);
            queueData.PageSizeInformations.Add(currentPageSizeInformations);
        }
        #region Helper

        /// <summary>
        /// Renders the PDF page into image with specified resolution.
        /// </summary>
        /// <param name="page"> The PDF page. <see cref="PdfPage" /> . </param>
        /// <returns> The rendered page. <see cref="VintasoftImage" /> . </returns>
        public static VintasoftImage RenderPageHighResolution(PdfPage page)
        {
            // get PDF rendering settings
            Vintasoft.Imaging.Codecs.Decoders.PdfRenderingSettings settings = page.Document.RenderingSettings;

            // save settings
            Resolution resolutionValue = settings.Resolution;

            // specify page resolution
            settings.Resolution = new Resolution(100, 100);
            // render PDF page to image
            VintasoftImage pageImage = page.Render();

            // restore settings
            settings.Resolution = resolutionValue;

            // The document's shared rendering settings are set back to their earlier resolution
            // before returning, so that later renders of the same document are not forced to 100
            // by 100.
            return pageImage;
        }

        #endregion
        /// <summary>
        /// Detects barcode form an transferred QueueData File, by using Aspose.Barcode
        /// </summary>
        /// <param name="currentQueueData">
        /// The Queue of the Barcode Documents Converted to an Image and Saved in a Structured ImageStream
        /// </param>
        /// <param name="createLogOutput">Create Log File.</param>
        /// <returns>Detected barcodes.</returns>
        internal System.Collections.Generic.List<CustomBarcode> ReadBarcodes(QueueData currentQueueData, bool createLogOutput, PriorityQueue<QueueData> documentListConverted)
        {

            // The returned list is built in barcodeList by one of three paths (multi-page TIFF,
            // single image, PDF) and then filtered once at the end.
            _logger.Debug("Aspose.PDF: Detecting MultipageTiffs and Jump to Second Step Doc-Cleanup.");

            List<PageBarcode> barcodeList = new List<PageBarcode>() { };

            // The extension check decides the whole path, so any file FileNameBuilder rejects is
            // opened as a PDF.
            if (FileNameBuilder.IsSupportedExtension(currentQueueData.FilePath))
            {
                // Extensions containing ".tif" in any casing take the multi-page TIFF path. Other
                // image extensions are read as a single image, with every barcode assigned to
                // page 1.
                if (Path.GetExtension(currentQueueData.FilePath).ToLower().Contains(".tif"))
                {
                    Logger2.LogMessage("Check if it is a MultiPageTiff");
                    // The frame count decides the TIFF path, and a TIFF with exactly one page goes
                    // through the same single-image helper as other formats.
                    int numberOfPages = TiffPageCounter.CountNumberOfPagesInATiff(currentQueueData.FilePath);
                    Logger2.LogMessage("Images Tiff has " + numberOfPages + " pages");
                    if (numberOfPages > 1)
                    {
                        // Set only for TIFFs with more than one page, which lets later code tell
                        // this case apart from a single-page TIFF.
                        currentQueueData.ImageIsMultiPageTiffFile = true;
                        Logger2.LogMessage("Has Pages: Run every Page");
                        // The whole TIFF stays open for the loop, and only the active frame
                        // changes on each pass.
                        Image multiPageTiffImageFile = Image.FromFile(currentQueueData.FilePath);

                        for (int framenumber = 0; framenumber < numberOfPages; framenumber = framenumber + 1)
                        {
                            Logger2.LogMessage("Run Page Number: " + framenumber + " --- Page Numbers Total: " + numberOfPages);
                            // Frames are 0-based while stored page numbers are 1-based, so frame 2
                            // is reported as page 3 in both the barcodes and the size entry.
                            multiPageTiffImageFile.SelectActiveFrame(FrameDimension.Page, framenumber);

                            Logger2.LogMessage("Get Page as Image");
                            MemoryStream ms = new MemoryStream();
                            // The frame is selected before saving so that each memory stream is
                            // meant to hold just the current page for the reader.
                            multiPageTiffImageFile.Save(ms, ImageFormat.Tiff);
                            // This image is decoded from the stream only to take the page's width
                            // and height. The barcode reader below reads the same stream, so it is
                            // rewound before each read.
                            ms.Position = 0;
                            var imageOfPage = Image.FromStream(ms);
                            ms.Position = 0;

                            Logger2.LogMessage("Aspose Reader");
                            // The reader gets the rewound stream of this frame, not the file path,
                            // so barcodes are attributed to the page being looped over.
                            using (BarCodeReader reader = new BarCodeReader(ms,
                                BarCodeReadType.BarCode))
                            {
                                while (reader.Read())
                                {
                                    _logger.Debug("Read Barcode");

                                    // The structure is built the same way as in the single-image
                                    // helper, and only Page differs (framenumber + 1).
                                    PageBarcode barcodeDataWithPage = new PageBarcode
                                    {
                                        Barcode = new GenericBarcode
                                        {
                                            BarcodeString = reader.GetCodeText(),
                                            BarcodeData = reader.GetCodeBytes(),
                                            Bottom = 0,
                                            Top = 0,
                                            Left = 0,
                                            Right = 0,
                                            TypeString = "barcode",
                                            Angle = reader.GetAngle(),
                                            Checksum = reader.GetCheckSum()
                                        },
                                        Page = (framenumber + 1),
                                        Type = "barcode"
                                    };
                                    barcodeList.Add(barcodeDataWithPage);
                                }
                            }
                            // The preferred size comes from the image decoded from this frame's
                            // stream.
                            try
                            { 
                                PageSizeInformations currentPageSizeInformations = new PageSizeInformations
                                {
                                    Width = imageOfPage.Width,
                                    Height = imageOfPage.Height,
                                    PageNumber = framenumber + 1
                                };
                                currentQueueData.PageSizeInformations.Add(currentPageSizeInformations);
                            }
                            catch (Exception e)
                            {
                                Logger2.LogMessage("Page Not Parsed");

                                try
                                {
                                    // Fallback when the per-page image gives no size: it uses the
                                    // width and height of the open TIFF object with this frame
                                    // active.
                                    PageSizeInformations currentPageSizeInformations = new PageSizeInformations
                                    {
                                        Width = multiPageTiffImageFile.Width,
                                        Height = multiPageTiffImageFile.Height,
                                        PageNumber = framenumber + 1
                                    };

                                    currentQueueData.PageSizeInformations.Add(currentPageSizeInformations);

                                }
                                catch (Exception ex)
                                {
                                    // If both attempts fail, no size entry is added for this page,
                                    // so PageSizeInformations can have fewer entries than the TIFF
                                    // has pages.
                                    Logger2.LogMessage("Could not Parse Qeueu Data");
                                }
                            }
                                    
                            Logger2.LogMessage("Dispose all Images to Clear out Cache");
                            // The stream and the page image are freed on every pass, so only one
                            // extracted page stays in memory at a time.
                            ms.Dispose();
                            imageOfPage.Dispose();
                        }
                        // Released only after the last frame, because every iteration selects
                        // frames on this same object.
                        multiPageTiffImageFile.Dispose();
                    }
                    else
                    {
                        // Single-page TIFF: read like any other image, with page 1 and one size
                        // entry.
                        ReadBarcodesFromImageFile(ref currentQueueData, ref barcodeList);
                    }
                }
                else
                {
                    ReadBarcodesFromImageFile(ref currentQueueData, ref barcodeList);
                }

            }
            else
            {
                 // True when any of the three split modes is on or NoSplitScanCompleteDocument is
                 // false. Only with all three modes off and NoSplitScanCompleteDocument true is
                 // every PDF page scanned.
                 bool splittingActivated =
                     currentQueueData.ConfigData.SplitSinglePages ||
                     currentQueueData.ConfigData.AdvancedSplit ||
                     currentQueueData.ConfigData.SplitIntoNStacks ||
                     (currentQueueData.ConfigData.NoSplitScanCompleteDocument == false);

             

                // Open source PDF document
                using (Vintasoft.Imaging.Pdf.PdfDocument pdfDocument = new Vintasoft.Imaging.Pdf.PdfDocument(currentQueueData.FilePath))
                {
                  
                    // The loop counter is the 1-based page number that is stored, while the
                    // renderer is called with the 0-based index i - 1.
                    for (int i = 1; i <= pdfDocument.Pages.Count; i += 1)
                    {
                        Logger2.LogMessage("Aspose.PDF: Run Page: '" + i + "' of '" +
                                    pdfDocument.Pages.Count);

                        // Render PDF page to image
                        if (splittingActivated == false || i == 1)
                        {
                            Image pageImage = PageLayout.RenderPdfPageFromDocument(pdfDocument, i - 1);

                            // Add current Sie 
                            PageSizeInformations currentPageSizeInformations = new PageSizeInformations
                            {
                                Width = pageImage.Width,
                                Height = pageImage.Height,
                                PageNumber = i
                            };
                            // The size is recorded before decoding, so the page gets an entry even
                            // when no barcode is found on it.
                            currentQueueData.PageSizeInformations.Add(currentPageSizeInformations);

                            // Save page image to memory
                            using (MemoryStream ms = new MemoryStream())
                            {
                                // The rendered page is JPEG-encoded into memory, and the stream is
                                // rewound so the reader starts at its first byte.
                                pageImage.Save(ms, ImageFormat.Jpeg);
                                ms.Position = 0;

                                // Decode barcode
                                using (BarCodeReader reader = new BarCodeReader(ms,
                                    BarCodeReadType.BarCode))
                                {
                                    while (reader.Read())
                                    {
                                        GenericBarcode fbc = new GenericBarcode
                                        {
                                            BarcodeString = reader.GetCodeText(),
                                            BarcodeData = reader.GetCodeBytes(),
                                            Bottom = 0,
                                            Top = 0,
                                            Left = 0,
                                            Right = 0,
                                            TypeString = "barcode",
                                            Angle = reader.GetAngle(),
                                            Checksum = reader.GetCheckSum()
                                        };

                                        PageBarcode currentBarcode = new PageBarcode
                                        {
                                            Barcode = fbc,
                                            Page = i,
                                            Type = "barcode"
                                        };

                                        barcodeList.Add(currentBarcode);
                                    }
                                }
                            }

                            // Disposed after decoding because each page is rendered into a new
                            // image.
                            pageImage.Dispose();
                        }
                    }
                }
                
            }
            Logger2.LogMessage("Detected Barcode(s).");
            // All collected barcodes, from every path, go through one filter together with the
            // config, path and queue data, and ToList turns its result into the list that is
            // returned.
            return BarcodeReaderService.FilterValidBarcodes(barcodeList, currentQueueData.ConfigData,
                currentQueueData.FilePath, currentQueueData).ToList();
        }

    }
}

/*
 * Copies chosen pages of a source image into a TIFF with LibTiff.Net. WriteMultiPageTiff picks
 * append or overwrite, calls WriteFrames and turns any exception into a logged false. WriteFrames
 * checks the page numbers against the source's frame count and passes each page, as a Bitmap of
 * the active frame, to WriteFrame. WriteFrame sets the tags, writes the rows as RGB and closes the
 * page's directory. SaveMultiPageTiff only forwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BarcodeOCR.Contracts.Models;
using BitMiracle.LibTiff.Classic;
using NLog;

namespace BarcodeSplitting
{
    /// <summary>
    /// Writes the listed pages of a source image as a multi-page TIFF (LibTiff.Net: System.Drawing
    /// cannot add frames under Mono).
    /// </summary>
    internal static class TiffWriter
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        internal static bool SaveMultiPageTiff(QueueData queueData, SplitCommandTableModel splitCommand, CustomBarcode[] barcodes)
        {
            return WriteMultiPageTiff(queueData, splitCommand, barcodes);
        }

        /// <summary>
        /// Writes the pages of <see cref="SplitCommandTableModel.PageNumbers"/> (1-based; numbers
        /// outside the source are left out) to <see cref="SplitCommandTableModel.FullOutputPath"/>.
        /// With AppendPagesToExistingFile and an existing output the pages are added to it.
        /// </summary>
        internal static bool WriteMultiPageTiff(QueueData queueData, SplitCommandTableModel splitCommand, CustomBarcode[] barcodes)
        {
            try
            {
                // Without the option, or when the file is missing, mode "w" makes a new file in
                // place of any old one.
                bool append = queueData.ConfigData.AppendPagesToExistingFile && File.Exists(splitCommand.FullOutputPath);
                int written = WriteFrames(queueData.FilePath, splitCommand.PageNumbers, splitCommand.FullOutputPath, append);
                Logger.Debug(string.Format(" {0} page(s) written to '{1}'", written, splitCommand.FullOutputPath));
                // A page list with no valid page gives false.
                return written > 0;
            }
            catch (Exception ex)
            {
                Logger.Error(" Writing TIFF '" + splitCommand.FullOutputPath + "' failed: " + ex.Message);
                Logger.Trace(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the given 1-based pages of the source as TIFF frames; returns how many were written.
        /// </summary>
        internal static int WriteFrames(string sourcePath, IEnumerable<int> pageNumbers, string destinationPath, bool append)
        {
            using (Image source = Image.FromFile(sourcePath))
            {
                int frameCount = TiffPageCounter.CountFrames(source);
                // Order and duplicates are kept; out-of-range numbers go. Example: [0, 2, 5, 2] on
                // a 3-page source keeps [2, 2] and writes two frames.
                List<int> pages = pageNumbers.Where(p => p >= 1 && p <= frameCount).ToList();
                // Returning before Tiff.Open leaves any existing output file untouched.
                if (pages.Count == 0)
                    return 0;
                using (Tiff tiff = Tiff.Open(destinationPath, append ? "a" : "w"))
                {
                    if (tiff == null)
                        throw new IOException("Cannot open '" + destinationPath + "' for writing");
                    foreach (int page in pages)
                    {
                        // A single-frame image has no page to select, and page 1 is the only
                        // number kept for it.
                        if (frameCount > 1)
                            source.SelectActiveFrame(FrameDimension.Page, page - 1);
                        using (Bitmap frame = new Bitmap(source))
                        {
                            WriteFrame(tiff, frame, source.HorizontalResolution, source.VerticalResolution);
                        }
                    }
                }
                return pages.Count;
            }
        }

        private static void WriteFrame(Tiff tiff, Bitmap frame, float xResolution, float yResolution)
        {
            int width = frame.Width;
            int height = frame.Height;
            tiff.SetField(TiffTag.IMAGEWIDTH, width);
            tiff.SetField(TiffTag.IMAGELENGTH, height);
            tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
            tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
            tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
            tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            tiff.SetField(TiffTag.COMPRESSION, Compression.LZW);
            tiff.SetField(TiffTag.ROWSPERSTRIP, tiff.DefaultStripSize(0));
            tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
            // A resolution of zero or less falls back to 200 dots per inch.
            tiff.SetField(TiffTag.XRESOLUTION, xResolution > 0 ? xResolution : 200f);
            tiff.SetField(TiffTag.YRESOLUTION, yResolution > 0 ? yResolution : 200f);
            tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);

            // Locking as Format24bppRgb gives three 8-bit samples per pixel whatever the source
            // format, matching the tags set above.
            BitmapData data = frame.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                // Stride can exceed width × 3 because rows are padded to 4 bytes (width 5: 15
                // bytes of pixels, stride 16). The swap touches only the pixel bytes, and
                // WriteScanline takes one row of pixel data.
                byte[] row = new byte[data.Stride];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, data.Stride);
                    // GDI+ keeps BGR; TIFF wants RGB.
                    for (int x = 0; x < width; x++)
                    {
                        byte blue = row[x * 3];
                        row[x * 3] = row[x * 3 + 2];
                        row[x * 3 + 2] = blue;
                    }
                    tiff.WriteScanline(row, y);
                }
            }
            finally
            {
                frame.UnlockBits(data);
            }
            // WriteDirectory ends this page, so the next SetField calls start a new one.
            tiff.WriteDirectory();
        }
    }
}

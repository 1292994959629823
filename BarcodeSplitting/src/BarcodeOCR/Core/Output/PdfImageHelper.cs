using System;
using System.Drawing;
using System.IO;

using BarcodeOCR.Core.Constants;
using NLog;

namespace BarcodeOCR.Core.Output
{
    public class PdfImageHelper
    {
        /// <summary>
        /// Sets the Aspose license.
        /// </summary>
        public static void SetAsposeLicense()
        {
            Aspose.Pdf.License license = new Aspose.Pdf.License();
            license.SetLicense("Aspose.Pdf.lic");
#if DEBUG
            license.Embedded = true;
#else
            license.Embedded = false;
#endif
        }

        /// <summary>
        /// Converts the PDF page to Image (slow).
        /// </summary>
        /// <param name="path">Path to PDF file.</param>
        /// <param name="page">Page number.</param>
        /// <param name="pageCount">Container for total number of pages in the PDF.</param>
        /// <param name="isSquare">Container for derrived value, that represents if the page is square.</param>
        /// <returns></returns>
        public static Image ConvertPageToImage(string path, int page, out int pageCount, out bool isSquare)
        {
            SetAsposeLicense();

            using (var pdfDocument = new Aspose.Pdf.Document(path))
            using (var stream = new MemoryStream())
            {
                pageCount = pdfDocument.Pages.Count;
                Aspose.Pdf.Devices.Resolution resolution = new Aspose.Pdf.Devices.Resolution(300); //300 DPI
                new Aspose.Pdf.Devices.PngDevice(resolution).Process(pdfDocument.Pages[page], stream);
                // The image is copied from the stream, so it stays usable once the stream is closed.
                stream.Position = 0;
                Image img;
                using (Image decoded = Image.FromStream(stream))
                    img = new Bitmap(decoded);
                stream.Close();

                double isSquareTolerance = (img.Height + img.Width) * StringConstants.PX_TOLERANCE;
                isSquare = Math.Abs(img.Height - img.Width) < isSquareTolerance;
                return img;
            }
        }

        /// <summary>
        /// Converts the page to Image (slow).
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="number">The number.</param>
        /// <returns></returns>
        internal Image ConvertPageToImage(ref Aspose.Pdf.Document document, int number)
        {
            var watch = new System.Diagnostics.Stopwatch();

            watch.Start();
            using (var stream = new MemoryStream())
            {
                Aspose.Pdf.Devices.Resolution resolution = new Aspose.Pdf.Devices.Resolution(300); //300 DPI
                new Aspose.Pdf.Devices.PngDevice(resolution).Process(document.Pages[number], stream);
                // The image is copied from the stream, so it stays usable once the stream is closed.
                stream.Position = 0;
                Image img;
                using (Image decoded = Image.FromStream(stream))
                    img = new Bitmap(decoded);
                stream.Close();

                watch.Stop();
                LoggerFactory.GetFileLogger().Debug("Time to converting PDF to PNG: " + watch.ElapsedMilliseconds + "ms.");
                return img;
            }
        }

    }
}

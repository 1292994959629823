/*
 * Decides whether a page image is blank by measuring the share of its pixels that are not pure
 * white. IsBlankPage copies the page to a bitmap and passes it, with the configured
 * BlankPageThreshold, to DetectBlank. DetectBlank gets the percentage from GetNonBlankPercentage.
 * That method shrinks the image to fit 100 by 100 and redraws it through a grayscale matrix and a
 * 0.8 threshold, then counts the white pixels. MeasurePdfBlankRatio returns the same percentage
 * for the first page of a PDF file, without applying a threshold. DetermineBlankByText instead
 * judges a page by how many letters and digits its OCR text has.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using BarcodeOCR.Contracts.Models;

namespace BarcodeSplitting;

internal static class BlankPageChecker
{
    internal static bool IsBlankPage(QueueData queueData, Image pageImage,
      int pageIndex, int pageNumber,
      string ocrText, out double nonBlankPercentage)
    {
        // The check runs on a Bitmap copy, and the using block releases it; the caller's image is
        // left as it was.
        using (Bitmap bitmap = new Bitmap(pageImage))
        {
            Logger2.LogDebug("4 - in detectBlankPage");
            return DetectBlank(bitmap, queueData.ConfigData.BlankPageThreshold, out nonBlankPercentage);
        }
    }

    internal static double MeasurePdfBlankRatio(string pdfPath)
    {
        int pageCount = 0;
        bool isSquare = true;

        // pageCount is still 0 when it is passed as the page index, so page 0 is rendered; the out
        // arguments are only filled in afterwards.
        using (Image page = PdfPageRenderer.RenderPdfFilePage(pdfPath, pageCount, out pageCount, out isSquare))
        using (Bitmap bitmap = new Bitmap(page))
            return GetNonBlankPercentage(bitmap);
    }

    /// <summary>
    /// Removes everything except ASCII letters and digits and calls the page blank when fewer than
    /// 10 remain, e.g. "- . ab 12" becomes "ab12", length 4, so the page is blank.
    /// </summary>
    private static bool DetermineBlankByText(QueueData queueData,
        int pageNumber, string ocrText)
    {
        Logger2.LogDebug("0 - in determineBlank");
        System.Text.RegularExpressions.Regex nonAlphanumeric =
            new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9]");
        string cleanedText = nonAlphanumeric.Replace(ocrText, "");


        Logger2.LogDebug(StringTable.ReadString(61462) + pageNumber + StringTable.ReadString(61583) + cleanedText.Length);

        return cleanedText.Length < 10;
    }

    private static bool DetectBlank(System.Drawing.Bitmap bitmap,
      double threshold, out double nonBlankPercentage)
    {
        double percentage = GetNonBlankPercentage(bitmap);
        // The page is blank when the non-blank share is at or below the threshold, e.g. threshold
        // 1.0 and 0.6 percent gives true, while 1.2 percent gives false.
        bool isBlank = (percentage > threshold ? false : true);
        nonBlankPercentage = percentage;
        Logger2.LogDebug(StringTable.ReadString(61588) + threshold + StringTable.ReadString(61667));
        Logger2.LogDebug($"detectBlank - Result of detectBlank: {isBlank}");
        return isBlank;
    }




    private static double GetNonBlankPercentage(System.Drawing.Bitmap bitmap)
    {
        Logger2.LogDebug("3a - in blankPercentage");

        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        stopwatch.Start();
        // The reassignment swaps the caller's bitmap for a new small one, which this method owns
        // and disposes near its end.
        bitmap =
            ResizeImage(bitmap, 100, 100);
        Logger2.LogDebug("3b - returned from resiseImage");
        int blankPixels, nonBlankPixels, totalPixels;
        double percentage;

        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
            // Each output channel becomes 0.299R + 0.587G + 0.114B, so the image turns gray;
            // SetThreshold then pushes each channel above 0.8 to full and the rest to zero,
            // leaving only black or white.
            float[][] matrix = { new float[] { 0.299f, 0.299f, 0.299f, 0, 0 }, new float[] { 0.587f, 0.587f, 0.587f, 0, 0 }, new float[] { 0.114f, 0.114f, 0.114f, 0, 0 }, new float[] { 0, 0, 0, 1, 0 }, new float[] { 0, 0, 0, 0, 1 } };

            ImageAttributes attributes = new ImageAttributes();
            attributes.SetColorMatrix(new ColorMatrix(matrix));
            attributes.SetThreshold(0.8f);
            Rectangle bounds = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // The bitmap is drawn onto itself through these attributes, so the counting below sees
            // the thresholded pixels.
            graphics.DrawImage(bitmap, bounds, 0, 0, bitmap.Width,
                bitmap.Height, GraphicsUnit.Pixel, attributes);
        }


        Logger2.LogDebug("3c - returned from drawImage");
        blankPixels = 0;
        nonBlankPixels = 0;
        totalPixels = 0;
        using (Bitmap copy = new Bitmap(bitmap))
        {
            BitmapData data = copy.LockBits(new Rectangle(0, 0, copy.Width, copy.Height), ImageLockMode.ReadOnly,
                copy.PixelFormat);
            int stride = data.Stride;
            // A Bitmap made from an image is normally 32-bit ARGB, so this is usually 4 and the
            // row padding below comes out as 0.
            int bytesPerPixel = Image.GetPixelFormatSize(copy.PixelFormat) / 8;
            unsafe
            {
                byte* pixel = (byte*)(void*)data.Scan0;
                // The row loop steps one whole pixel at a time and then skips the stride padding,
                // so this offset is the padding left after Width pixels in each row.
                int offset = stride - copy.Width * bytesPerPixel; // nOffset
                for (int row = 0; row < copy.Height; ++row)
                {
                    for (int column = 0; column < copy.Width; ++column)
                    {
                        // The bytes of each pixel are stored blue, green, red, so only an exact
                        // 255 in all three counts as blank; alpha is ignored.
                        byte blue = pixel[0];
                        byte green = pixel[1];
                        if (pixel[2] == 255 && green == 255 && blue == 255)
                        {
                            blankPixels++;
                        }
                        else
                        {
                            nonBlankPixels++;
                        }

                        pixel += bytesPerPixel;
                    }

                    pixel += offset;
                }
            }

            copy.UnlockBits(data);
        }
        // The resized bitmap was made here, so it is released here.
        bitmap.Dispose();


        stopwatch.Stop();
        Logger2.LogDebug(StringTable.ReadString(62072) + stopwatch.ElapsedMilliseconds + StringTable.ReadString(62163));

        totalPixels = blankPixels + nonBlankPixels;
        // For example, a 100 by 50 result with 50 non-white pixels out of 5000 gives 1.0 percent.
        percentage = (double)nonBlankPixels / totalPixels * 100;
        Logger2.LogDebug(StringTable.ReadString(62168) + percentage + StringTable.ReadString(62255) + blankPixels + StringTable.ReadString(32048) + nonBlankPixels + StringTable.ReadString(13504));

        return percentage;
    }

    private static System.Drawing.Bitmap ResizeImage(System.Drawing.Bitmap bitmap,
      int maxWidth, int maxHeight)
    {
        // The smaller ratio keeps the aspect ratio, e.g. 1000 by 500 gives ratios 0.1 and 0.2, so
        // 0.1 is used and the result is 100 by 50; images smaller than 100 are enlarged.
        double widthRatio = (double)maxWidth / (double)bitmap.Width;
        double heightRatio = (double)maxHeight / (double)bitmap.Height;
        double ratio = Math.Min(widthRatio, heightRatio);
        int newWidth = (int)(bitmap.Width * ratio);
        int newHeight = (int)(bitmap.Height * ratio);
        System.Drawing.Bitmap resized = new System.Drawing.Bitmap(newWidth, newHeight);

        using (Graphics graphics = Graphics.FromImage(resized))
            graphics.DrawImage(bitmap, 0, 0, newWidth, newHeight);

        return resized;
    }
}

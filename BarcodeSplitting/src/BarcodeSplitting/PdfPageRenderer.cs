/*
 * Renders PDF pages to images with the Vintasoft imaging library at fixed resolutions: 150 for a
 * page read from a file path, 100 for a page of an open document, and 300 for a given page. Each
 * method sets the document's rendering resolution, renders, and then puts the earlier resolution
 * back. RenderPdfFilePage opens and disposes the document itself, reports the page count, and
 * marks the image square when its sides are within 2 percent of each other.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Pdf;
using Vintasoft.Imaging.Pdf.Tree;
using Vintasoft.Imaging.Codecs.Decoders;

namespace BarcodeSplitting;

internal class PdfPageRenderer
{
    public PdfPageRenderer() { }

    internal static System.Drawing.Image RenderPdfFilePage(string pdfPath, int pageIndex, out int pageCount, out bool isSquare)
    {
        // The document is owned here; the finally block disposes it even if reading the pages or
        // rendering throws.
        PdfDocument document = new PdfDocument(pdfPath);
        System.Drawing.Bitmap bitmap;
        try
        {
            pageCount = document.Pages.Count;
            PdfPage page = document.Pages[pageIndex];


            PdfRenderingSettings settings = page.Document.RenderingSettings;
            Resolution previousResolution = settings.Resolution;
            settings.Resolution = new Resolution(150, 150);
            VintasoftImage rendered = page.Render();
            settings.Resolution = previousResolution;
            // The bitmap is taken before the document is disposed; it is a copy, so the rendered
            // image is released.
            bitmap = rendered.GetAsBitmap();
            rendered.Dispose();
        }
        finally
        {
            document.Dispose();
        }
        // For example, 1000 by 1040 gives a tolerance of 40.8 and a difference of 40, so it is
        // square; 1275 by 1650 gives 58.5 against 375, so it is not.
        double tolerance = (bitmap.Height + bitmap.Width) * 0.02; //Consider the image square if within 2% of being square
        isSquare = Math.Abs(bitmap.Height - bitmap.Width) < tolerance;
        return bitmap;
    }
    /// <summary>
    /// The caller keeps ownership of the document, which is not disposed here.
    /// </summary>
    internal System.Drawing.Image RenderDocumentPage(ref PdfDocument document, int pageIndex)
    {
        Stopwatch perfTimer = new Stopwatch();
        perfTimer.Start();


        PdfPage page = document.Pages[pageIndex];


        PdfRenderingSettings settings = page.Document.RenderingSettings;
        Resolution previousResolution = settings.Resolution;
        settings.Resolution = new Resolution(100, 100);
        VintasoftImage rendered = page.Render();
        settings.Resolution = previousResolution;




        // The bitmap is taken before the using block disposes the rendered image.
        using (rendered)
            return rendered.GetAsBitmap();
    }
    /// <summary>
    /// The returned image belongs to the caller, who has to dispose it.
    /// </summary>
    internal static VintasoftImage RenderPage(ref PdfPage page)
    {
        PdfRenderingSettings settings = page.Document.RenderingSettings;
        Resolution previousResolution = settings.Resolution;
        settings.Resolution = new Resolution(300, 300);
        VintasoftImage rendered = page.Render();
        settings.Resolution = previousResolution;
        return rendered;
    }
}

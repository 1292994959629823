/*
 * Divides a page into numbered grid areas and works out which area a detected barcode falls in. It
 * also reads page sizes from image files, renders PDF pages as bitmaps at a low fixed resolution,
 * and draws the grid and barcode onto a PNG for inspection. The usual order is to set Width,
 * Height, Layout and AllowedAreas, then call BuildRectangleAreas to fill RectangleAreas, then
 * SetBarcodeRectangle. FindContainingArea then tests the stored barcode rectangle against each
 * area in the order the areas were built.
 */
using BarcodeOCR.Contracts.Enumerations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;

namespace BarcodeSplitting
{
    class PageLayout
    {
        public int Height { get; set; }
        public int Width { get; set; }

        /// <summary>
        /// Filled by BuildRectangleAreas in row-major position order, then read by
        /// FindContainingArea and SaveAnnotatedImage; the constructor starts it empty rather than
        /// null.
        /// </summary>
        public Collection<BarcodeArea> RectangleAreas { get; set; }

        /// <summary>
        /// FindContainingArea reads this value, not its own barcode argument, so
        /// SetBarcodeRectangle must be called before the search.
        /// </summary>
        public Rectangle BarcodeRectangle { get; set; }
        /// <summary>
        /// Position numbers that may receive an area; the value 0 makes FindContainingArea return 0
        /// before any geometry is checked.
        /// </summary>
        public List<int> AllowedAreas { get; set; }
        /// <summary>
        /// Compared against BarcodeDetectionMode values cast to int; any other value leaves the
        /// grid empty.
        /// </summary>
        public int Layout { get; set; }

        public PageLayout(int width, int height) 
        {
            RectangleAreas = new Collection<BarcodeArea>();
            Width = width;
            Height = height;
        }
        public static BarcodeOCR.Contracts.Models.PageSizeInformations LoadPageSize(string filePath, int pageNumber)
         {
             using (System.IO.FileStream fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
             {
                 using (System.Drawing.Image fullsizeImage = System.Drawing.Image.FromStream(fileStream, false, false))
                 {
                     // PhysicalDimension values are floats, so Convert.ToInt32 rounds them to the
                     // nearest integer, with halves going to the even value; the page number is
                     // passed through unchanged.
                     return new BarcodeOCR.Contracts.Models.PageSizeInformations
                     {
                         Width = Convert.ToInt32(fullsizeImage.PhysicalDimension.Width),
                         Height = Convert.ToInt32(fullsizeImage.PhysicalDimension.Height),
                         PageNumber = pageNumber
                     };
                 }
             }

         }

        public static System.Drawing.Image RenderPdfPageFromDocument(Vintasoft.Imaging.Pdf.PdfDocument pdfDocument, int pageNumber)
         {
             Vintasoft.Imaging.Pdf.Tree.PdfPage pdfPage = pdfDocument.Pages[pageNumber];
             Vintasoft.Imaging.Codecs.Decoders.PdfRenderingSettings pdfRenderingSettings = pdfPage.Document.RenderingSettings;
             Vintasoft.Imaging.Resolution temporaryResolution = pdfRenderingSettings.Resolution;
             // The resolution is changed on the document's shared rendering settings, so it is
             // saved first and put back after Render so that later renders of the same document
             // are not affected.
             pdfRenderingSettings.Resolution = new Vintasoft.Imaging.Resolution(62, 62);
             Vintasoft.Imaging.VintasoftImage bitmap = pdfPage.Render();
             pdfRenderingSettings.Resolution = temporaryResolution;
             // The bitmap is a copy, so the rendered image is released.
             using (bitmap)
                 return bitmap.GetAsBitmap();
         }

        public static System.Drawing.Image RenderPdfPageFromFile(string filepath, int pageNumber)
         {
             Stopwatch watch = new Stopwatch();
             watch.Start();
             using (Vintasoft.Imaging.Pdf.PdfDocument pdfDocument = new Vintasoft.Imaging.Pdf.PdfDocument(filepath))
             {
                 // Same steps as RenderPdfPageFromDocument, except that the document is opened
                 // from the path here and disposed before returning; the returned GDI+ bitmap
                 // stays valid after that.
                 Vintasoft.Imaging.Pdf.Tree.PdfPage pdfPage = pdfDocument.Pages[pageNumber];
                 Vintasoft.Imaging.Codecs.Decoders.PdfRenderingSettings pdfRenderingSettings = pdfPage.Document.RenderingSettings;
                 Vintasoft.Imaging.Resolution temporaryResolution = pdfRenderingSettings.Resolution;
                 pdfRenderingSettings.Resolution = new Vintasoft.Imaging.Resolution(62, 62);
                 Vintasoft.Imaging.VintasoftImage bitmap = pdfPage.Render();
                 pdfRenderingSettings.Resolution = temporaryResolution;
                 using (bitmap)
                     return bitmap.GetAsBitmap();
             }
         }
        private static Rectangle GetRectangleFromGenericBarcode(BarcodeOCR.Contracts.Models.GenericBarcode barcode)
         {
             // Converts edge coordinates to origin plus size; for example Left 10, Top 20, Right
             // 110, Bottom 70 gives a rectangle at (10,20) that is 100 wide and 50 high.
             return new System.Drawing.Rectangle(barcode.Left,
                                                 barcode.Top,
                                                 barcode.Right - barcode.Left,
                                                 barcode.Bottom - barcode.Top);
         }

        public void SaveAnnotatedImage(string boxPath, BarcodeOCR.Contracts.Models.GenericBarcode barcode, System.Drawing.Image sourceImage, int minimumDPI)
         {
             // An old file at the path is removed first, so the PNG written below replaces it.
             if (System.IO.File.Exists(boxPath))
                 System.IO.File.Delete(boxPath);

             Rectangle barcodeRectangle = GetRectangleFromGenericBarcode(barcode);

             using Bitmap bmp = new Bitmap(sourceImage);
             using Graphics g = Graphics.FromImage(bmp);

             g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
             using Pen blackPen = new Pen(Color.Black);


             using SolidBrush brush = new SolidBrush(Color.FromArgb(50, Color.Blue));
             using SolidBrush antiDPIBrush = new SolidBrush(Color.FromArgb(50, Color.Red));


             // Each allowed area gets a translucent blue fill (alpha 50), its position number
             // centred in two-inch bold Arial, and a black outline.
             foreach (BarcodeArea info in RectangleAreas)
             {
                 g.FillRectangle(brush, info.Rectangle);

                 using (Font arialFont = new Font("Arial", 2, FontStyle.Bold, GraphicsUnit.Inch))
                 {
                     StringFormat strFormat = new StringFormat();
                     strFormat.Alignment = StringAlignment.Center;
                     strFormat.LineAlignment = StringAlignment.Center;

                     g.DrawString(info.Position.ToString(System.Globalization.CultureInfo.InvariantCulture), arialFont, Brushes.Black, info.Rectangle, strFormat);
                 }
                 g.DrawRectangle(blackPen, info.Rectangle);
             }

             // The barcode is drawn after all the areas, so its translucent red box sits on top
             // wherever it overlaps them.
             g.FillRectangle(antiDPIBrush, barcodeRectangle);

             g.DrawRectangle(blackPen, barcodeRectangle);
             bmp.Save(boxPath, System.Drawing.Imaging.ImageFormat.Png);
         }

        public static BarcodeArea CreateArea(int rectangleRowCount, int rectangleColumnCount, int positionNumber, double rectangleWidthInInch, double rectangleHeightInInch)
         {
             // The row and column arguments are 1-based indices, not counts, so the top-left
             // corner is one cell size times the index minus one; for example column 3, row 2 with
             // cells 100 by 550 gives a rectangle at (200,550) that is 100 wide and 550 high.
             return new BarcodeArea
             {
                 Position = positionNumber,
                 Rectangle = new System.Drawing.Rectangle(Convert.ToInt32(rectangleWidthInInch * (rectangleColumnCount - 1)),
                                                          Convert.ToInt32(rectangleHeightInInch * (rectangleRowCount - 1)),
                                                          Convert.ToInt32(rectangleWidthInInch),
                                                          Convert.ToInt32(rectangleHeightInInch))
             };
         }

        public int FindContainingArea(BarcodeOCR.Contracts.Models.GenericBarcode barcode, int minDpi)
         {
             Stopwatch watch = new Stopwatch();
             watch.Start();
             // A 0 in AllowedAreas accepts a barcode anywhere on the page, so no areas are needed
             // in that case.
             if (AllowedAreas.Contains(0))
                 return 0;

             if (RectangleAreas == null)
                 BuildRectangleAreas();

             if (RectangleAreas != null)
                 foreach (BarcodeArea rectangleInfo in RectangleAreas)
                 {
                     Logger2.LogDebug("Barcode Area: " + rectangleInfo.Rectangle + " BarcodeRect: " + BarcodeRectangle);

                     // First try the simplest thing - is it contained in this page section??
                     if (rectangleInfo.Rectangle.Contains(BarcodeRectangle))
                         return rectangleInfo.Position;

                     Logger2.LogDebug("Barcode Area: " + rectangleInfo.Rectangle + " BarcodeRect: " + BarcodeRectangle);

                     Rectangle intersection = Rectangle.Intersect(BarcodeRectangle, rectangleInfo.Rectangle);
                     if (intersection != Rectangle.Empty)
                     {
                         // minDpi / 150 and minDpi / 200 are integer divisions. With minDpi 100
                         // both factors are 0, so any overlap is accepted. With minDpi 200 both
                         // factors are 1, so the overlap must match the barcode's full width and
                         // height. With minDpi 160 the overlap needs full width but any height.
                         if (intersection.Width >= (BarcodeRectangle.Width * (minDpi / 150)))
                             if (intersection.Height >= BarcodeRectangle.Height * (minDpi / 200))
                             {
                                 Logger2.LogDebug("Barcode Page Area: " + minDpi + " Intersection: " + intersection);

                                 watch.Stop();
                                 Logger2.LogDebug("Finding OCRBarcodeArea elapsed time in milliseconds:" + watch.ElapsedMilliseconds + "ms");
                                 return rectangleInfo.Position;
                             }

                         Logger2.LogDebug("Barcode Page Area: " + minDpi + " Intersection: " + intersection);
                     }
                 }

             // 9999 is the result when no area holds the barcode, including when RectangleAreas is
             // empty.
             return 9999;
         }

        public void SetBarcodeRectangle(BarcodeOCR.Contracts.Models.GenericBarcode barcode)
         {
             this.BarcodeRectangle = GetRectangleFromGenericBarcode(barcode);
         }

        public void BuildRectangleAreas()
         {
             Stopwatch watch = new Stopwatch();
             watch.Start();

             int rectangleRowCount;
             double rectangleWidth;
             double rectangleHeight;

             switch (Layout)
             {
                 case (int)BarcodeDetectionMode.SIMPLE:
                     {
                         // SIMPLE covers the whole page with 9 columns and 2 rows, giving
                         // positions 1 to 18.
                         rectangleWidth = (this.Width / 9.0);
                         rectangleHeight = (this.Height / 2.0);
                         rectangleRowCount = 2;

                         break;
                     }                   
                 case (int)BarcodeDetectionMode.COMPLEX:
                     {
                         double threshold = (this.Height + this.Width) * 0.01;
                         // A page counts as square when its sides differ by less than 1% of their
                         // sum; for example width 1000 and height 1005 give a limit of 20.05 and a
                         // difference of 5, so the square grid is used.
                         if (Math.Abs(this.Height - this.Width) < threshold)
                         {
                             // With 4 columns and 2 rows of fifth-size cells, the square grid
                             // spans 80% of the width and 40% of the height from the top-left
                             // corner, giving positions 1 to 8.
                             rectangleWidth = (this.Width / 5.0);
                             rectangleHeight = (this.Height / 5.0);
                             rectangleRowCount = 2;
                         }
                         else 
                         {
                             // Four columns of eighth-width cells and four rows of sixth-height
                             // cells cover the left half and the top two thirds of the page,
                             // giving positions 1 to 16.
                             rectangleWidth = (this.Width / 8.0);
                             rectangleHeight = (this.Height / 6.0);
                             rectangleRowCount = 4;
                         }
                         break;
                     }
                 default:
                     return;
             }

             Logger2.LogDebug("BarcodeDetectionMode: " + Layout + " Rectangle Row Count:" + rectangleRowCount);

             int columnsPerRow = Layout == (int) BarcodeDetectionMode.SIMPLE ? 9 : 4;

             for (int y = 0; y < rectangleRowCount; y++)
             {
                 for (int x = 1; x <= columnsPerRow; x++)
                 {
                     // Positions are numbered left to right and then row by row from 1; for
                     // example in SIMPLE the third cell of the second row is 3 + 1 * 9 = 12.
                     int positionNumber = x + (y * columnsPerRow);

                     if (AllowedAreas.Contains(positionNumber))
                     {
                         var rect = CreateArea(y + 1, x,  positionNumber, rectangleWidth, rectangleHeight);
                         // Areas are appended and the collection is not cleared here, so each call
                         // adds its areas to any that are already present.
                         RectangleAreas.Add(rect);
                     }
                 }
             }

             
             watch.Stop();
             Logger2.LogDebug("Find Rectangles elaspsed time in milliseconds:" + watch.ElapsedMilliseconds + "ms");
         }
    }
}

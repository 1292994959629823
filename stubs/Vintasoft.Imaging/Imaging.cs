// Stand-in for the imaging library Vintasoft.Imaging (not served): the image types of its
// root namespace that the service calls. ImageCollection loads the pages of a PDF (rendered
// through PdfDocument, see PdfDocument.cs) or the frames of an image file (System.Drawing,
// multi-page TIFF frames along FrameDimension.Page), and SaveSync writes them as a PDF
// (PDFsharp: PDF pages are imported as they are, image frames are drawn one per page, the
// page sized to the image), replacing any file at the path. Only uncalled methods write TIFFs
// through it (TiffEncoder): that is not done here. Only the members the code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using Vintasoft.Imaging.Codecs.Encoders;
using Vintasoft.Imaging.Pdf;
using Vintasoft.Imaging.Pdf.Tree;

namespace Vintasoft.Imaging
{
	/// <summary>Horizontal and vertical resolution in dots per inch.</summary>
	public struct Resolution
	{
		public Resolution(float horizontal, float vertical)
		{
			Horizontal = horizontal;
			Vertical = vertical;
		}

		public float Horizontal { get; set; }

		public float Vertical { get; set; }

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}x{1} dpi", Horizontal, Vertical);
		}
	}

	/// <summary>How vector pages are rasterised.</summary>
	public class RenderingSettings
	{
		/// <summary>The resolution used when nothing else is set.</summary>
		internal const float DefaultDpi = 96f;

		public RenderingSettings()
			: this(DefaultDpi, DefaultDpi, InterpolationMode.HighQualityBicubic, SmoothingMode.AntiAlias)
		{
		}

		public RenderingSettings(float horizontalResolution, float verticalResolution, InterpolationMode interpolationMode, SmoothingMode smoothingMode)
		{
			Resolution = new Resolution(horizontalResolution, verticalResolution);
			InterpolationMode = interpolationMode;
			SmoothingMode = smoothingMode;
		}

		public Resolution Resolution { get; set; }

		public InterpolationMode InterpolationMode { get; set; }

		public SmoothingMode SmoothingMode { get; set; }
	}

	/// <summary>Text found on a page. Text extraction is not part of this stand-in.</summary>
	public class TextRegion
	{
		public bool IsEmpty
		{
			get { throw NotServed.Work("Text extraction"); }
		}
	}

	/// <summary>One image: a rendered PDF page or a frame of an image file, loaded when first used.</summary>
	public class VintasoftImage : IDisposable
	{
		private Func<Bitmap> _load;
		private Bitmap _bitmap;

		internal VintasoftImage(Bitmap bitmap)
		{
			_bitmap = bitmap;
		}

		internal VintasoftImage(Func<Bitmap> load, PdfPage sourcePage)
		{
			_load = load;
			SourcePage = sourcePage;
		}

		/// <summary>The PDF page this image is, if it is one: SaveSync imports it as a page.</summary>
		internal PdfPage SourcePage { get; private set; }

		internal Bitmap Bitmap
		{
			get
			{
				if (_bitmap == null)
				{
					if (_load == null)
						throw new ObjectDisposedException(nameof(VintasoftImage));
					_bitmap = _load();
				}
				return _bitmap;
			}
		}

		/// <summary>A copy of the image as a bitmap, with its resolution; the caller owns it.</summary>
		public Bitmap GetAsBitmap()
		{
			Bitmap source = Bitmap;
			Bitmap copy = source.Clone(new Rectangle(0, 0, source.Width, source.Height), source.PixelFormat);
			if (source.HorizontalResolution > 0 && source.VerticalResolution > 0)
				copy.SetResolution(source.HorizontalResolution, source.VerticalResolution);
			return copy;
		}

		public void Dispose()
		{
			if (_bitmap != null)
				_bitmap.Dispose();
			_bitmap = null;
			_load = null;
		}
	}

	/// <summary>The pages or frames of one or more files.</summary>
	public class ImageCollection : IEnumerable<VintasoftImage>, IDisposable
	{
		private readonly List<VintasoftImage> _images = new List<VintasoftImage>();
		private readonly List<IDisposable> _sources = new List<IDisposable>();
		private RenderingSettings _renderingSettings;

		public int Count
		{
			get { return _images.Count; }
		}

		public VintasoftImage this[int index]
		{
			get { return _images[index]; }
		}

		/// <summary>Adds the pages of a PDF, or the frames of an image file (a multi-page TIFF adds each page).</summary>
		public void Add(string filename)
		{
			byte[] data = File.ReadAllBytes(filename);
			if (PdfDocument.IsPdf(data))
			{
				PdfDocument document = new PdfDocument(data);
				_sources.Add(document);
				for (int i = 0; i < document.Pages.Count; i++)
				{
					PdfPage page = document.Pages[i];
					_images.Add(new VintasoftImage(() => page.RenderBitmap(_renderingSettings != null ? _renderingSettings.Resolution : page.Document.RenderingSettings.Resolution), page));
				}
				return;
			}
			Image image = Image.FromStream(new MemoryStream(data));
			_sources.Add(image);
			FrameDimension dimension = image.FrameDimensionsList.Length > 0 ? new FrameDimension(image.FrameDimensionsList[0]) : null;
			int frames = dimension != null ? image.GetFrameCount(dimension) : 1;
			for (int i = 0; i < frames; i++)
			{
				int frame = i;
				_images.Add(new VintasoftImage(() => CopyFrame(image, dimension, frame), null));
			}
		}

		/// <summary>The resolution at which PDF pages of this collection are rendered.</summary>
		public void SetRenderingSettings(RenderingSettings renderingSettings)
		{
			_renderingSettings = renderingSettings;
		}

		/// <summary>Saves every image; the format follows from the file's extension (.pdf, .tif/.tiff, or an image format).</summary>
		public void SaveSync(string filename)
		{
			string extension = Path.GetExtension(filename).ToLowerInvariant();
			if (extension == ".pdf")
			{
				using (PdfEncoder encoder = new PdfEncoder(true))
					SaveSync(filename, encoder);
			}
			else if (extension == ".tif" || extension == ".tiff")
			{
				using (TiffEncoder encoder = new TiffEncoder(true))
					SaveSync(filename, encoder);
			}
			else
			{
				if (_images.Count != 1)
					throw new NotSupportedException("A " + extension + " file holds one image; the collection has " + _images.Count + ".");
				_images[0].Bitmap.Save(filename, FormatOf(extension));
			}
		}

		/// <summary>
		/// Saves every image with the encoder: a PdfEncoder writes one page per image (PDF pages are
		/// imported, image frames are drawn over the whole page). TIFF encoding is not part of this
		/// stand-in (System.Drawing cannot add TIFF frames under Mono).
		/// The file is always written anew (an existing file is replaced).
		/// </summary>
		public void SaveSync(string filename, EncoderBase encoder)
		{
			PdfEncoder pdfEncoder = encoder as PdfEncoder;
			if (pdfEncoder != null)
			{
				SaveAsPdf(filename, pdfEncoder);
				return;
			}
			throw new NotSupportedException("Encoder " + (encoder == null ? "null" : encoder.GetType().Name) + " is not part of this stand-in.");
		}

		/// <summary>Disposes every image and the files they came from, and empties the collection.</summary>
		public void ClearAndDisposeItems()
		{
			foreach (VintasoftImage image in _images)
				image.Dispose();
			_images.Clear();
			foreach (IDisposable source in _sources)
				source.Dispose();
			_sources.Clear();
		}

		public void Dispose()
		{
			ClearAndDisposeItems();
		}

		public IEnumerator<VintasoftImage> GetEnumerator()
		{
			return _images.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private void SaveAsPdf(string filename, PdfEncoder encoder)
		{
			List<IDisposable> keepOpen = new List<IDisposable>();
			try
			{
				PdfSharp.Pdf.PdfDocument output = new PdfSharp.Pdf.PdfDocument();
				keepOpen.Add(output);
				foreach (VintasoftImage image in _images)
				{
					if (image.SourcePage != null)
					{
						output.AddPage(image.SourcePage.Document.ImportPage(image.SourcePage.Index));
						continue;
					}
					Bitmap bitmap = image.Bitmap;
					float dpiX = bitmap.HorizontalResolution > 1f ? bitmap.HorizontalResolution : RenderingSettings.DefaultDpi;
					float dpiY = bitmap.VerticalResolution > 1f ? bitmap.VerticalResolution : RenderingSettings.DefaultDpi;
					MemoryStream encoded = new MemoryStream();
					keepOpen.Add(encoded);
					if (encoder.Settings.Compression == PdfImageCompression.Jpeg)
					{
						// Indexed and bitonal frames are drawn onto 24-bit RGB first: the JPEG
						// encoder takes no palette formats.
						using (Bitmap rgb = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format24bppRgb))
						{
							using (Graphics g = Graphics.FromImage(rgb))
								g.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
							rgb.Save(encoded, ImageFormat.Jpeg);
						}
					}
					else
					{
						bitmap.Save(encoded, ImageFormat.Png);
					}
					encoded.Position = 0;
					XImage ximage = XImage.FromStream(encoded);
					keepOpen.Add(ximage);
					PdfSharp.Pdf.PdfPage pdfPage = output.AddPage();
					double width = bitmap.Width * 72.0 / dpiX;
					double height = bitmap.Height * 72.0 / dpiY;
					pdfPage.Width = XUnit.FromPoint(width);
					pdfPage.Height = XUnit.FromPoint(height);
					using (XGraphics gfx = XGraphics.FromPdfPage(pdfPage))
						gfx.DrawImage(ximage, 0, 0, width, height);
				}
				output.Save(filename);
			}
			finally
			{
				for (int i = keepOpen.Count - 1; i >= 0; i--)
					keepOpen[i].Dispose();
			}
		}

		internal static Bitmap CopyFrame(Image image, FrameDimension dimension, int frame)
		{
			if (dimension != null)
				image.SelectActiveFrame(dimension, frame);
			Bitmap copy = new Bitmap(image);
			if (image.HorizontalResolution > 0 && image.VerticalResolution > 0)
				copy.SetResolution(image.HorizontalResolution, image.VerticalResolution);
			return copy;
		}

		private static ImageFormat FormatOf(string extension)
		{
			switch (extension)
			{
				case ".png": return ImageFormat.Png;
				case ".bmp": return ImageFormat.Bmp;
				case ".gif": return ImageFormat.Gif;
				case ".jpg":
				case ".jpeg": return ImageFormat.Jpeg;
				default: throw new NotSupportedException("Image format " + extension + " is not part of this stand-in.");
			}
		}
	}

	/// <summary>The exception thrown by members whose work this stand-in does not do.</summary>
	internal static class NotServed
	{
		internal static NotSupportedException Work(string what)
		{
			return new NotSupportedException(what + " is not part of this stand-in of the imaging library.");
		}
	}
}

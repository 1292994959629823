// Stand-in for the imaging library Vintasoft.Imaging (not served): its codec settings and
// encoders. PdfRenderingSettings carries the resolution at which PdfPage.Render() renders;
// a PdfEncoder makes ImageCollection.SaveSync write a PDF through PDFsharp (see Imaging.cs).
// TiffEncoder, JPEG 2000 and the other compression types are named only, so that the code
// compiles: only uncalled methods use them, and SaveSync refuses a TiffEncoder.
using System;

namespace Vintasoft.Imaging.Codecs.Decoders
{
	/// <summary>How the pages of a PdfDocument are rendered; Resolution defaults to 96 dpi.</summary>
	public class PdfRenderingSettings : RenderingSettings
	{
	}
}

namespace Vintasoft.Imaging.Codecs.Encoders
{
	/// <summary>The base of the encoders that ImageCollection.SaveSync takes.</summary>
	public abstract class EncoderBase : IDisposable
	{
		/// <summary>createNewFile is not read: this stand-in always writes the file anew.</summary>
		protected EncoderBase(bool createNewFile)
		{
		}

		public void Dispose()
		{
		}
	}

	/// <summary>Writes images as the pages of a PDF.</summary>
	public class PdfEncoder : EncoderBase
	{
		public PdfEncoder(bool createNewFile)
			: base(createNewFile)
		{
			Settings = new PdfEncoderSettings();
		}

		public PdfEncoderSettings Settings { get; private set; }
	}

	public class PdfEncoderSettings
	{
		/// <summary>How image frames are stored: Jpeg, or None for lossless (Flate).</summary>
		public PdfImageCompression Compression { get; set; }
	}

	public enum PdfImageCompression
	{
		None,
		Jpeg
	}

	/// <summary>Declared only: TIFF encoding is not part of this stand-in.</summary>
	public class TiffEncoder : EncoderBase
	{
		public TiffEncoder(bool createNewFile)
			: base(createNewFile)
		{
			Settings = new TiffEncoderSettings();
		}

		public TiffEncoderSettings Settings { get; private set; }
	}

	public class TiffEncoderSettings
	{
		public ImageFiles.Tiff.TiffCompression Compression { get; set; }
	}

	public class JpegEncoderSettings
	{
		public bool GenerateOptimalHuffmanTables { get; set; }
	}

	public class Jpeg2000EncoderSettings
	{
		public ImageFiles.Jpeg2000.Jpeg2000CompressionType CompressionType { get; set; }

		public double CompressionRatio { get; set; }
	}

	public class Jbig2EncoderSettings
	{
		public bool Lossy { get; set; }
	}
}

namespace Vintasoft.Imaging.Codecs.ImageFiles.Tiff
{
	public enum TiffCompression
	{
		None,
		Lzw
	}
}

namespace Vintasoft.Imaging.Codecs.ImageFiles.Jpeg2000
{
	public enum Jpeg2000CompressionType
	{
		Jpeg2000
	}
}

// Stand-in for the imaging library Vintasoft.Imaging (not served): its PDF document, page and
// signature types. PdfDocument reads the file with PDFsharp (page count, encryption,
// signature fields, pages for import) and renders pages with Docnet.Core (PDFium) at
// RenderingSettings.Resolution into a System.Drawing bitmap. Members that only uncalled
// methods use (optimising, saving, conformance, forms, fonts) are declared so that the code
// compiles and throw NotSupportedException: this stand-in does none of that work.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Converters;
using Docnet.Core.Models;
using Docnet.Core.Readers;
using PdfSharp.Pdf.IO;
using Vintasoft.Imaging.Codecs.Decoders;
using Vintasoft.Imaging.Pdf.Tree;
using Vintasoft.Imaging.Pdf.Tree.DigitalSignatures;
using Vintasoft.Imaging.Pdf.Tree.Fonts;
using Vintasoft.Imaging.Pdf.Tree.InteractiveForms;
using SharpDocument = PdfSharp.Pdf.PdfDocument;
using SharpDictionary = PdfSharp.Pdf.PdfDictionary;

namespace Vintasoft.Imaging.Pdf
{
	/// <summary>A PDF file opened for reading.</summary>
	public class PdfDocument : IDisposable
	{
		private byte[] _data;
		private SharpDocument _document;
		private readonly bool _needsPassword;

		public PdfDocument(string filename)
			: this(File.ReadAllBytes(filename))
		{
		}

		public PdfDocument(string filename, bool readOnly)
			: this(File.ReadAllBytes(filename))
		{
		}

		public PdfDocument(Stream stream)
			: this(ReadAll(stream))
		{
		}

		internal PdfDocument(byte[] data)
		{
			_data = data;
			RenderingSettings = new PdfRenderingSettings();
			bool passwordAsked = false;
			try
			{
				_document = PdfReader.Open(new MemoryStream(data), PdfDocumentOpenMode.Import, args =>
				{
					passwordAsked = true;
					args.Abort = true;
				});
			}
			catch (Exception)
			{
				// A file that needs a user password opens as encrypted, without pages; any other
				// fault (a damaged file, no PDF) is the caller's.
				if (!passwordAsked)
					throw;
			}
			if (_document == null)
			{
				if (!passwordAsked)
					throw new InvalidDataException("The file could not be read as a PDF document.");
				_needsPassword = true;
			}
			Pages = new PdfPageCollection(this);
		}

		/// <summary>How pages are rendered by PdfPage.Render(); belongs to the document.</summary>
		public PdfRenderingSettings RenderingSettings { get; private set; }

		public PdfPageCollection Pages { get; private set; }

		/// <summary>True when the file is encrypted, whether or not it needs a password to open.</summary>
		public bool IsEncrypted
		{
			get
			{
				if (_data == null)
					throw new ObjectDisposedException(nameof(PdfDocument));
				return _needsPassword || HasEncryptEntry(_data);
			}
		}

		/// <summary>The file's PDF version, e.g. "1.4".</summary>
		public PdfFormat Format
		{
			get
			{
				int version = Document.Version;
				return new PdfFormat(string.Format("{0}.{1}", version / 10, version % 10), false, true);
			}
		}

		/// <summary>The signed signature fields of the document's form.</summary>
		public PdfSignatureInformation[] GetSignatureInformation()
		{
			List<PdfSignatureInformation> result = new List<PdfSignatureInformation>();
			SharpDictionary form = Document.Internals.Catalog.Elements.GetDictionary("/AcroForm");
			if (form != null)
				CollectSignatures(form.Elements.GetArray("/Fields"), null, result, 0);
			return result.ToArray();
		}

		public PdfDocumentInteractiveForm InteractiveForm
		{
			get { throw NotServed.Work("Interactive forms"); }
			set { throw NotServed.Work("Interactive forms"); }
		}

		/// <summary>The encryption the document is saved with; saving is not served.</summary>
		public Security.EncryptionSystem EncryptionSystem { get; set; }

		public PdfFontManager FontManager
		{
			get { throw NotServed.Work("Fonts"); }
		}

		public void Optimize(PdfFormat format, PdfOptimizeSettings settings)
		{
			throw NotServed.Work("Optimizing");
		}

		public void SaveChanges()
		{
			throw NotServed.Work("Saving a changed document");
		}

		public void Save(string filename)
		{
			throw NotServed.Work("Saving a changed document");
		}

		public PdfDocumentConformance GetDocumentConformance()
		{
			throw NotServed.Work("Conformance checking");
		}

		public void Dispose()
		{
			if (_document != null)
				_document.Dispose();
			_document = null;
			_data = null;
		}

		internal static bool IsPdf(byte[] data)
		{
			// The header may follow some leading bytes, as readers allow.
			int limit = Math.Min(data.Length - 4, 1024);
			for (int i = 0; i < limit; i++)
			{
				if (data[i] == '%' && data[i + 1] == 'P' && data[i + 2] == 'D' && data[i + 3] == 'F')
					return true;
			}
			return false;
		}

		/// <summary>
		/// Whether a trailer names an encryption dictionary ("/Encrypt 12 0 R" or "/Encrypt &lt;&lt;").
		/// PDFsharp opens a file that needs no password without saying it was encrypted.
		/// </summary>
		private static bool HasEncryptEntry(byte[] data)
		{
			byte[] key = { (byte)'/', (byte)'E', (byte)'n', (byte)'c', (byte)'r', (byte)'y', (byte)'p', (byte)'t' };
			for (int i = 0; i + key.Length < data.Length; i++)
			{
				int k = 0;
				while (k < key.Length && data[i + k] == key[k])
					k++;
				if (k < key.Length)
					continue;
				int j = i + key.Length;
				while (j < data.Length && (data[j] == ' ' || data[j] == '\r' || data[j] == '\n' || data[j] == '\t'))
					j++;
				if (j + 1 < data.Length && ((data[j] == '<' && data[j + 1] == '<') || (data[j] >= '0' && data[j] <= '9')))
					return true;
			}
			return false;
		}

		internal int PageCount
		{
			get { return Document.PageCount; }
		}

		/// <summary>The page as PDFsharp holds it, for adding to another PDFsharp document.</summary>
		internal PdfSharp.Pdf.PdfPage ImportPage(int index)
		{
			return Document.Pages[index];
		}

		internal Bitmap RenderPage(int index, Resolution resolution)
		{
			if (_data == null)
				throw new ObjectDisposedException(nameof(PdfDocument));
			if (_needsPassword)
				throw new InvalidOperationException("The PDF document is encrypted with a password.");
			// PDFium renders at 72 dpi for a scaling factor of 1.
			double scale = resolution.Horizontal / 72.0;
			using (IDocReader reader = DocLib.Instance.GetDocReader(_data, new PageDimensions(scale)))
			using (IPageReader page = reader.GetPageReader(index))
			{
				int width = page.GetPageWidth();
				int height = page.GetPageHeight();
				byte[] bgra = page.GetImage(new NaiveTransparencyRemover(255, 255, 255), RenderFlags.RenderAnnotations);
				Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
				BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				try
				{
					for (int y = 0; y < height; y++)
						Marshal.Copy(bgra, y * width * 4, IntPtr.Add(bits.Scan0, y * bits.Stride), width * 4);
				}
				finally
				{
					bitmap.UnlockBits(bits);
				}
				bitmap.SetResolution(resolution.Horizontal, resolution.Vertical);
				return bitmap;
			}
		}

		private SharpDocument Document
		{
			get
			{
				if (_needsPassword)
					throw new InvalidOperationException("The PDF document is encrypted with a password.");
				if (_document == null)
					throw new ObjectDisposedException(nameof(PdfDocument));
				return _document;
			}
		}

		private void CollectSignatures(PdfSharp.Pdf.PdfArray fields, string inheritedType, List<PdfSignatureInformation> result, int depth)
		{
			if (fields == null || depth > 32)
				return;
			foreach (PdfSharp.Pdf.PdfItem item in fields.Elements)
			{
				SharpDictionary field = Dereference(item) as SharpDictionary;
				if (field == null)
					continue;
				string type = field.Elements.GetName("/FT");
				if (string.IsNullOrEmpty(type))
					type = inheritedType;
				SharpDictionary value = Dereference(field.Elements["/V"]) as SharpDictionary;
				if (type == "/Sig" && value != null)
				{
					DateTime signingTime = value.Elements.GetDateTime("/M", DateTime.MinValue);
					result.Add(new PdfSignatureInformation(this, value.Elements.GetString("/Name"), signingTime));
				}
				CollectSignatures(field.Elements.GetArray("/Kids"), type, result, depth + 1);
			}
		}

		private static PdfSharp.Pdf.PdfItem Dereference(PdfSharp.Pdf.PdfItem item)
		{
			PdfSharp.Pdf.Advanced.PdfReference reference = item as PdfSharp.Pdf.Advanced.PdfReference;
			return reference != null ? reference.Value : item;
		}

		private static byte[] ReadAll(Stream stream)
		{
			using (MemoryStream copy = new MemoryStream())
			{
				stream.CopyTo(copy);
				return copy.ToArray();
			}
		}
	}

	/// <summary>The pages of a document.</summary>
	public class PdfPageCollection
	{
		private readonly PdfDocument _document;

		internal PdfPageCollection(PdfDocument document)
		{
			_document = document;
		}

		public int Count
		{
			get { return _document.PageCount; }
		}

		public PdfPage this[int index]
		{
			get
			{
				if (index < 0 || index >= Count)
					throw new ArgumentOutOfRangeException(nameof(index));
				return new PdfPage(_document, index);
			}
		}
	}

	/// <summary>A PDF version and how its file is written.</summary>
	public class PdfFormat
	{
		public static readonly PdfFormat Pdf_17 = new PdfFormat("1.7", true, true);

		public static readonly PdfFormat Pdf_A = new PdfFormat("1.4", false, true);

		public PdfFormat(string version, bool compressedCrossReferenceTable, bool binaryFormat)
		{
			Version = version;
		}

		public string Version { get; private set; }

		public override string ToString()
		{
			return Version;
		}
	}
}

namespace Vintasoft.Imaging.Pdf.Tree
{
	/// <summary>One page of a PdfDocument.</summary>
	public class PdfPage
	{
		internal PdfPage(PdfDocument document, int index)
		{
			Document = document;
			Index = index;
		}

		public PdfDocument Document { get; private set; }

		internal int Index { get; private set; }

		/// <summary>Renders the page at the document's RenderingSettings.Resolution.</summary>
		public VintasoftImage Render()
		{
			return Render(Document.RenderingSettings, null, null);
		}

		/// <summary>Renders the page at the given settings' resolution; the handlers are not called.</summary>
		public VintasoftImage Render(PdfRenderingSettings renderingSettings, EventHandler progressHandler, EventHandler exceptionHandler)
		{
			return new VintasoftImage(RenderBitmap((renderingSettings ?? Document.RenderingSettings).Resolution));
		}

		public TextRegion TextRegion
		{
			get { throw NotServed.Work("Text extraction"); }
		}

		public Annotations.PdfAnnotationList Annotations
		{
			get { throw NotServed.Work("Annotations"); }
			set { throw NotServed.Work("Annotations"); }
		}

		internal Bitmap RenderBitmap(Resolution resolution)
		{
			return Document.RenderPage(Index, resolution);
		}
	}
}

namespace Vintasoft.Imaging.Pdf.Tree.DigitalSignatures
{
	/// <summary>A signature of a signed signature field.</summary>
	public class PdfSignatureInformation
	{
		/// <summary>Declared for the signing code, which this stand-in does not run.</summary>
		public PdfSignatureInformation(PdfDocument document, PdfPkcsSignature signature)
		{
			Document = document;
			Signature = signature;
		}

		internal PdfSignatureInformation(PdfDocument document, string signerName, DateTime signingTime)
		{
			Document = document;
			SignerName = signerName;
			SigningTime = signingTime;
		}

		public PdfDocument Document { get; private set; }

		public PdfPkcsSignature Signature { get; private set; }

		public string SignerName { get; set; }

		public DateTime SigningTime { get; set; }
	}
}

// Stand-in for the imaging library Vintasoft.Imaging (not served): the types that only
// uncalled methods of PdfProcessor use: PDF compression and optimising, image clean-up
// commands, PDF/A conversion, digital signing, encryption, OCR, fonts, drawing and forms.
// They are declared so that the code compiles and do none of that work: settings are plain
// properties, and every method that would do the work throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using Vintasoft.Imaging.Codecs.Encoders;
using Vintasoft.Imaging.ImageProcessing;
using Vintasoft.Imaging.Ocr.Results;
using Vintasoft.Imaging.Pdf.Drawing;
using Vintasoft.Imaging.Pdf.Tree.Annotations;
using Vintasoft.Imaging.Pdf.Tree.DigitalSignatures;
using Vintasoft.Imaging.Pdf.Tree.Fonts;
using Vintasoft.Imaging.Processing;

namespace Vintasoft.Imaging.Pdf
{
	/// <summary>
	/// Declares the PDF, image-processing, OCR, signing and form types as shells: the exceptions
	/// come from NotServed.Work in Imaging.cs, and ProcessingCommandBase names the command's class,
	/// such as DeskewCommand, in its message. PdfCompressionSettings, PdfMrcCompressionSettings and
	/// PdfDocumentInteractiveForm create their nested settings or field list in their constructors,
	/// so those getters are not null. The constructors of PdfOptimizeSettings, EncryptionSystem,
	/// TimestampAuthorityWebClient and PdfPkcsSignatureCreationParams keep none of their arguments.
	/// PdfInteractiveFormSignatureField keeps only the rectangle, in a new annotation.
	/// ProcessingState and PdfGraphics release nothing on Dispose.
	/// </summary>
	public enum PdfCompression
	{
		Flate,
		Lzw,
		Jpeg,
		Jpeg2000,
		Jbig2,
		MRCTextOnly
	}

	public enum PdfDocumentConformance
	{
		Undefined
	}

	public class PdfCompressionSettings
	{
		public PdfCompressionSettings()
		{
			JpegSettings = new JpegEncoderSettings();
			Jpeg2000Settings = new Jpeg2000EncoderSettings();
			Jbig2Settings = new Jbig2EncoderSettings();
		}

		public int JpegQuality { get; set; }

		public JpegEncoderSettings JpegSettings { get; private set; }

		public Jpeg2000EncoderSettings Jpeg2000Settings { get; private set; }

		public Jbig2EncoderSettings Jbig2Settings { get; private set; }

		public bool Jbig2UseGlobals { get; set; }
	}

	public class PdfMrcCompressionSettings
	{
		public PdfMrcCompressionSettings()
		{
			BackgroundLayerCompressionSettings = new PdfCompressionSettings();
			MaskCompressionSettings = new PdfCompressionSettings();
			FrontLayerCompressionSettings = new PdfCompressionSettings();
		}

		public bool EnableMrcCompression { get; set; }

		public bool CreateBackgroundLayer { get; set; }

		public PdfCompression BackgroundLayerCompression { get; set; }

		public PdfCompressionSettings BackgroundLayerCompressionSettings { get; private set; }

		public ImageProcessing.Document.ImageSegmentationCommand ImageSegmentation { get; set; }

		public bool CreateImagesLayer { get; set; }

		public bool HiQualityMask { get; set; }

		public PdfCompression MaskCompression { get; set; }

		public PdfCompressionSettings MaskCompressionSettings { get; private set; }

		public bool CreateFrontLayer { get; set; }

		public bool HiQualityFrontLayer { get; set; }

		public PdfCompression FrontLayerCompression { get; set; }

		public PdfCompressionSettings FrontLayerCompressionSettings { get; private set; }
	}

	public class PdfOptimizeSettings
	{
		public PdfOptimizeSettings(PdfCompression colorCompression, PdfCompression grayscaleCompression, PdfCompression bitonalCompression)
		{
		}
	}
}

namespace Vintasoft.Imaging.Pdf.Processing
{
	public class PdfDocumentCompressorCommand
	{
		public bool SubsetFonts { get; set; }
		public bool RemoveEmbeddedThumbnails { get; set; }
		public bool RemoveEmbeddedFiles { get; set; }
		public bool RemoveMetadata { get; set; }
		public bool RemoveDocumentInformation { get; set; }
		public bool RemoveBookmarks { get; set; }
		public bool RemoveInvalidBookmarks { get; set; }
		public bool RemoveAnnotations { get; set; }
		public bool RemoveInvalidLinks { get; set; }
		public bool RemoveUnusedPages { get; set; }
		public bool RemoveUnusedNames { get; set; }
		public bool RemoveUnusedNamedResources { get; set; }
		public bool RemoveDuplicateResources { get; set; }
		public bool CleanupContentStreams { get; set; }
		public bool RemoveInteractiveForm { get; set; }
		public bool RemoveStructureTree { get; set; }
		public bool DetectBlackWhiteImageResources { get; set; }
		public bool DetectGrayscaleImageResources { get; set; }
		public bool DetectBitonalImageResources { get; set; }
		public bool DetectIndexed8ImageResources { get; set; }
		public float ColorDepthDetectionMaxInaccuracy { get; set; }
		public PdfCompression ColorImagesCompression { get; set; }
		public PdfCompressionSettings ColorImagesCompressionSettings { get; set; }
		public PdfCompression GrayscaleImagesCompression { get; set; }
		public PdfCompressionSettings GrayscaleImagesCompressionSettings { get; set; }
		public PdfCompression BitonalImagesCompression { get; set; }
		public PdfCompressionSettings BitonalImagesCompressionSettings { get; set; }
		public Resolution ColorImagesCompressionResolution { get; set; }
		public Resolution ColorImagesCompressionMinResolution { get; set; }
		public Resolution GrayscaleImagesCompressionResolution { get; set; }
		public Resolution GrayscaleImagesCompressionMinResolution { get; set; }
		public Resolution BitonalImagesCompressionResolution { get; set; }
		public Resolution BitonalImagesCompressionMinResolution { get; set; }
		public int FlateCompressionLevel { get; set; }
		public bool RecompressFlateCompression { get; set; }
		public bool UseFlateInsteadLzwCompression { get; set; }
		public bool UseFlateInsteadNoneCompression { get; set; }
		public bool PackDocument { get; set; }
		public PdfFormat DocumentPackFormat { get; set; }
		public string DocumentPackOutputFilename { get; set; }

		public void Execute(PdfDocument document)
		{
			throw NotServed.Work("PDF compression");
		}
	}

	public class PdfDocumentConverter
	{
		public static PdfDocumentConverter Create(PdfDocumentConformance conformance)
		{
			throw NotServed.Work("PDF conformance conversion");
		}

		public PdfCompression LzwFixupCompression { get; set; }

		public string OutputFilename { get; set; }

		public ConversionProfileResult Convert(PdfDocument document, ProcessingState state)
		{
			throw NotServed.Work("PDF conformance conversion");
		}
	}
}

namespace Vintasoft.Imaging.Pdf.Processing.PdfA
{
	public class PdfA3bConverter : PdfDocumentConverter
	{
		public bool Convert(PdfDocument document)
		{
			throw NotServed.Work("PDF/A conversion");
		}

		public ConversionProfileResult Convert(string inputFilename, string outputFilename, ProcessingState state)
		{
			throw NotServed.Work("PDF/A conversion");
		}
	}
}

namespace Vintasoft.Imaging.Processing
{
	public interface IProcessingCommandInfo
	{
	}

	public class ProcessingState : IDisposable
	{
		public void Dispose()
		{
		}
	}

	public class ConversionProfileResult
	{
		public bool IsSuccessful { get; set; }

		/// <summary>The messages of each check that failed.</summary>
		public Dictionary<IProcessingCommandInfo, List<string>> ActivatedTriggers { get; } = new Dictionary<IProcessingCommandInfo, List<string>>();
	}
}

namespace Vintasoft.Imaging.ImageProcessing
{
	public class ImageProcessingProgressEventArgs : EventArgs
	{
	}

	public abstract class ProcessingCommandBase
	{
		public event EventHandler<ImageProcessingProgressEventArgs> Progress;

		public void ExecuteInPlace(VintasoftImage image)
		{
			throw NotServed.Work(GetType().Name);
		}

		protected void OnProgress(ImageProcessingProgressEventArgs e)
		{
			Progress?.Invoke(this, e);
		}
	}

	public class ChangePixelFormatToBlackWhiteCommand : ProcessingCommandBase
	{
	}

	public class ChangePixelFormatToGrayscaleCommand : ProcessingCommandBase
	{
	}
}

namespace Vintasoft.Imaging.ImageProcessing.Info
{
	public class AutoInvertCommand : ProcessingCommandBase
	{
	}
}

namespace Vintasoft.Imaging.ImageProcessing.Document
{
	public class BorderClearCommand : ProcessingCommandBase
	{
	}

	public class DeskewCommand : ProcessingCommandBase
	{
	}

	public class AutoTextOrientationCommand : ProcessingCommandBase
	{
	}

	public class HolePunchRemovalCommand : ProcessingCommandBase
	{
	}

	public class DespeckleCommand : ProcessingCommandBase
	{
	}

	public class ColorNoiseClearCommand : ProcessingCommandBase
	{
	}

	public class ImageSegmentationCommand : ProcessingCommandBase
	{
	}
}

namespace Vintasoft.Imaging.Ocr
{
	public class OcrEngineSettings
	{
	}

	public class OcrEngineManager
	{
		public OcrPage Recognize(VintasoftImage image, OcrEngineSettings settings)
		{
			throw NotServed.Work("OCR");
		}
	}
}

namespace Vintasoft.Imaging.Ocr.Results
{
	public class OcrPage
	{
		public string GetText()
		{
			throw NotServed.Work("OCR");
		}
	}
}

namespace Vintasoft.Imaging.Pdf.Ocr
{
	public class PdfDocumentBuilder
	{
		public void SetAsBackground(int pageIndex, OcrPage ocrPage)
		{
			throw NotServed.Work("OCR text layers");
		}
	}
}

namespace Vintasoft.Imaging.Pdf.Drawing
{
	public enum PdfContentAlignment
	{
		MiddleLeft
	}

	public class PdfBrush
	{
		public PdfBrush(Color color)
		{
			Color = color;
		}

		public Color Color { get; private set; }
	}

	public class PdfGraphics : IDisposable
	{
		public void FillRectangle(PdfBrush brush, RectangleF rect)
		{
			throw NotServed.Work("PDF drawing");
		}

		public float MeasureFontSize(string text, PdfFont font, float width, float height)
		{
			throw NotServed.Work("PDF drawing");
		}

		public void DrawString(string text, PdfFont font, float fontSize, PdfBrush brush, RectangleF rect, PdfContentAlignment alignment, bool clip)
		{
			throw NotServed.Work("PDF drawing");
		}

		public void Dispose()
		{
		}
	}
}

namespace Vintasoft.Imaging.Pdf.Security
{
	public enum EncryptionAlgorithm
	{
		Aes
	}

	[Flags]
	public enum UserAccessPermissions
	{
		All = -1
	}

	public class EncryptionSystem
	{
		public EncryptionSystem(EncryptionAlgorithm algorithm, int keyLength, string userPassword, string ownerPassword, UserAccessPermissions permissions)
		{
		}
	}
}

namespace Vintasoft.Imaging.Pdf.Tree.Annotations
{
	public class PdfAnnotation
	{
		public RectangleF Rectangle { get; set; }
	}

	public class PdfAnnotationList
	{
		public PdfAnnotationList(PdfDocument document)
		{
		}

		public void Add(PdfAnnotation annotation)
		{
			throw NotServed.Work("Annotations");
		}
	}
}

namespace Vintasoft.Imaging.Pdf.Tree.DigitalSignatures
{
	public enum PdfPkcsSignatureHashAlgorithm
	{
		Default,
		Md5,
		Sha1,
		Sha256,
		Sha384,
		Sha512,
		RipeMD160
	}

	public class TimestampAuthorityWebClient
	{
		public TimestampAuthorityWebClient(string url)
		{
		}

		public TimestampAuthorityWebClient(string url, string username, string password)
		{
		}

		public string HashAlgorithmName { get; set; }
	}

	public class PdfPkcsSignatureCreationParams
	{
		public PdfPkcsSignatureCreationParams(X509Certificate2 certificate, bool addCertificateChain)
		{
		}

		public TimestampAuthorityWebClient TimestampAuthorityClient { get; set; }

		public PdfPkcsSignatureHashAlgorithm HashAlgorithm { get; set; }
	}

	public class PdfPkcsSignature
	{
		public static PdfPkcsSignature CreatePkcs7Signature(PdfFormat format, PdfPkcsSignatureCreationParams creationParams)
		{
			throw NotServed.Work("Digital signing");
		}
	}
}

namespace Vintasoft.Imaging.Pdf.Tree.Fonts
{
	public enum PdfStandardFontType
	{
		Helvetica
	}

	public class PdfFont
	{
	}

	public class PdfFontManager
	{
		public PdfFont GetStandardFont(PdfStandardFontType fontType)
		{
			throw NotServed.Work("Fonts");
		}

		public void EmbedFont(PdfFont font)
		{
			throw NotServed.Work("Fonts");
		}
	}
}

namespace Vintasoft.Imaging.Pdf.Tree.InteractiveForms
{
	[Flags]
	public enum PdfDocumentSignatureFlags
	{
		SignaturesExist = 1,
		AppendOnly = 2
	}

	public class PdfInteractiveFormField
	{
	}

	public class PdfInteractiveFormFieldList
	{
		public void Add(PdfInteractiveFormField field)
		{
			throw NotServed.Work("Interactive forms");
		}
	}

	public class PdfInteractiveFormSignatureField : PdfInteractiveFormField
	{
		public PdfInteractiveFormSignatureField(PdfDocument document, string name, RectangleF rectangle)
		{
			Annotation = new PdfAnnotation { Rectangle = rectangle };
		}

		public PdfSignatureInformation SignatureInfo { get; set; }

		public PdfAnnotation Annotation { get; private set; }

		public PdfGraphics CreateAppearanceGraphics()
		{
			throw NotServed.Work("Interactive forms");
		}

		public void Remove()
		{
			throw NotServed.Work("Interactive forms");
		}
	}

	public class PdfDocumentInteractiveForm
	{
		public PdfDocumentInteractiveForm(PdfDocument document)
		{
			Fields = new PdfInteractiveFormFieldList();
		}

		public PdfDocumentSignatureFlags SignatureFlags { get; set; }

		public bool NeedAppearances { get; set; }

		public PdfInteractiveFormFieldList Fields { get; private set; }

		public PdfInteractiveFormSignatureField[] GetSignatureFields()
		{
			throw NotServed.Work("Interactive forms");
		}
	}
}

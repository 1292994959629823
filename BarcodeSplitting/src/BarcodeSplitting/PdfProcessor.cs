/*
 * Inspects, transforms, secures and OCRs PDF and image files for a document-processing queue. The
 * inspection helpers (signature, encryption, page count, file lock) open a file by path, read one
 * fact and dispose the document; some return true when reading fails. The transformation helpers
 * turn a source path into a destination path: page cleanup, image recompression, LZW TIFF,
 * image-to-PDF, PDF/A-3b and format optimization. The signing and encryption helpers finish a
 * document. PageOcrWorker is the body of a parallel loop: its public fields must be set before the
 * loop starts, and it updates the queue item, the static RecognizedPageCount and a shared document
 * builder under one static lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using BarcodeOCR.Contracts.Interfaces;
using BarcodeOCR.Contracts.Models;
using BarcodeOCR.Contracts.Models.Renaming;
using NLog;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Codecs.Decoders;
using Vintasoft.Imaging.Codecs.Encoders;
using Vintasoft.Imaging.Codecs.ImageFiles.Jpeg2000;
using Vintasoft.Imaging.Codecs.ImageFiles.Tiff;
using Vintasoft.Imaging.ImageProcessing;
using Vintasoft.Imaging.ImageProcessing.Document;
using Vintasoft.Imaging.ImageProcessing.Info;
using Vintasoft.Imaging.Ocr;
using Vintasoft.Imaging.Pdf;
using Vintasoft.Imaging.Pdf.Drawing;
using Vintasoft.Imaging.Pdf.Ocr;
using Vintasoft.Imaging.Pdf.Processing;
using Vintasoft.Imaging.Pdf.Processing.PdfA;
using Vintasoft.Imaging.Pdf.Security;
using Vintasoft.Imaging.Pdf.Tree;
using Vintasoft.Imaging.Pdf.Tree.Annotations;
using Vintasoft.Imaging.Pdf.Tree.DigitalSignatures;
using Vintasoft.Imaging.Pdf.Tree.Fonts;
using Vintasoft.Imaging.Pdf.Tree.InteractiveForms;
using Vintasoft.Imaging.Processing;

namespace BarcodeSplitting
{
	internal partial class PdfProcessor
	{
		/// <summary>
		/// MEF import with AllowDefault, so the field stays null instead of failing composition
		/// when no IPostSaveFile export is available; check for null before using it.
		/// </summary>
		[Import(typeof(IPostSaveFile), AllowDefault = true)]
		private IPostSaveFile postSaveFile;

		/// <summary>
		/// Optional pre-save hook, imported the same way, so it may also be null after composition.
		/// </summary>
		[Import(typeof(IPreSaveFile), AllowDefault = true)]
		private IPreSaveFile preSaveFile;

		/// <summary>
		/// One logger for the whole class, also used by the nested OCR worker through
		/// PdfProcessor.Logger; several static helpers log through Logger2 instead.
		/// </summary>
		internal static Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Static counter of pages that OCR found text on. In this class only PageOcrWorker changes
		/// it, incrementing it inside its shared lock, so a parallel loop cannot lose an update.
		/// </summary>
		internal static int RecognizedPageCount = 0;

		/// <summary>
		/// Returns false for any path that does not end in ".pdf", since only a PDF carries a digital
		/// signature. If opening or reading the document throws, the initial value true is returned,
		/// so a failure counts as signed.
		/// </summary>
		internal static bool HasDigitalSignature(string filePath)
		{
			Logger2.Trace("PdfIsSigned...");
			bool okay = true;
			try
			{
				// The check ignores case, so "SCAN.PDF" is opened as well. A null path throws
				// here, and the catch below turns that into the default result of true.
				if (!filePath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
				else
				{
					using (PdfDocument doc = new PdfDocument(filePath))
					{
						// True as soon as the document reports at least one signature entry; the
						// document is disposed before the result is logged.
						okay = doc.GetSignatureInformation().Any();
					}
					Logger2.Trace("PdfIsSigned hasSignature = " + okay.ToString());
				}
			}
			catch (Exception ex)
			{
				Logger2.Trace("PdfIsSigned Exception = " + ex.ToString());
			}
			return okay;
		}

		/// <summary>
		/// Opens the whole document only to read Pages.Count, and releases the file before
		/// returning.
		/// </summary>
		internal static int GetPageCount(string pdfFilePath)
		{
			// A null or empty path is rejected before any file access; other invalid paths fail
			// inside the PdfDocument constructor and propagate to the caller.
			if (string.IsNullOrEmpty(pdfFilePath))
			{
				throw new ArgumentException("Cannot be null or empty.");
			}
			int count;
			using (PdfDocument pdfDocument = new PdfDocument(pdfFilePath))
			{
				count = pdfDocument.Pages.Count;
			}
			return count;
		}

		/// <summary>
		/// Does nothing when no target version is configured. Otherwise it optimizes the already
		/// open document into the chosen PDF version and saves it back to the file it was opened
		/// from. The ref parameter is never reassigned.
		/// </summary>
		private static void SetUpPdfConformance(ref PdfDocument objPdfDoc, QueueData queueData)
		{
			if (string.IsNullOrEmpty(queueData.ConfigData.ConvertToPdfFormatVersion))
			{
				Logger2.Trace("  No file version to convert to");
			}
			else
			{
				Logger2.Trace("SetUpPdfConformance version = " + queueData.ConfigData.ConvertToPdfFormatVersion);
				PdfFormat pdfFormat;
				string formatVersion = queueData.ConfigData.ConvertToPdfFormatVersion;
				// Only exact, case-sensitive matches count: "PDF 1.4" selects 1.4, while "pdf 1.4"
				// or "PDF 2.0" fall through every test to the final branch.
				if (!(formatVersion == "PDF 1.7"))
				{
					if (!(formatVersion == "PDF 1.6"))
					{
						if (!(formatVersion == "PDF 1.5"))
						{
							if (!(formatVersion == "PDF 1.4"))
							{
								if (!(formatVersion == "PDF 1.3"))
								{
									// Any unrecognized version string gets the same PDF 1.5 format
									// as an explicit "PDF 1.5".
									pdfFormat = new PdfFormat("PDF 1.5", true, true);
								}
								else
								{
									pdfFormat = new PdfFormat("PDF 1.3", true, true);
								}
							}
							else
							{
								pdfFormat = new PdfFormat("PDF 1.4", true, true);
							}
						}
						else
						{
							pdfFormat = new PdfFormat("PDF 1.5", true, true);
						}
					}
					else
					{
						pdfFormat = new PdfFormat("PDF 1.6", true, true);
					}
				}
				else
				{
					pdfFormat = new PdfFormat("PDF 1.7", true, true);
				}
				PdfOptimizeSettings settings = new PdfOptimizeSettings(PdfCompression.Jpeg, PdfCompression.Lzw, PdfCompression.MRCTextOnly);
				// Optimize changes the document in memory. The SaveChanges call after it is what
				// writes the result to the document's source file; without it the conversion would
				// be lost when the document is disposed.
				objPdfDoc.Optimize(pdfFormat, settings);
				objPdfDoc.SaveChanges();
				Logger2.Trace("Version conversion complete");
			}
		}

		internal static void ReadDocumentConformance(ref PdfDocument objPdfDoc)
		{
			objPdfDoc.GetDocumentConformance();
		}

		/// <summary>
		/// Mutates the given settings object in place and returns nothing. It turns MRC on and asks
		/// for all three layers: a Flate background, a lossy JBIG2 mask plus a separate images
		/// layer, and a JPEG 2000 front layer at ratio 10.
		/// </summary>
		public static void ConfigureMrcCompression(PdfMrcCompressionSettings mrcSettings)
		{
			mrcSettings.EnableMrcCompression = true;
			mrcSettings.CreateBackgroundLayer = true;
			mrcSettings.BackgroundLayerCompression = PdfCompression.Flate;
			mrcSettings.BackgroundLayerCompressionSettings.JpegQuality = 60;
			mrcSettings.ImageSegmentation = null;
			mrcSettings.CreateImagesLayer = true;
			mrcSettings.HiQualityMask = true;
			mrcSettings.MaskCompression = PdfCompression.Jbig2;
			mrcSettings.MaskCompressionSettings.Jbig2Settings.Lossy = true;
			mrcSettings.CreateFrontLayer = true;
			mrcSettings.HiQualityFrontLayer = true;
			mrcSettings.FrontLayerCompression = PdfCompression.Jpeg2000;
			mrcSettings.FrontLayerCompressionSettings.Jpeg2000Settings.CompressionRatio = 10.0;
			mrcSettings.FrontLayerCompressionSettings.Jpeg2000Settings.CompressionType = Jpeg2000CompressionType.Jpeg2000;
		}

		/// <summary>
		/// A lower-quality profile. It adds an image segmentation command, drops the images layer,
		/// uses lossless mask settings with MRCTextOnly, and uses a JPEG front layer at quality 20.
		/// It never sets EnableMrcCompression, so that flag keeps whatever value the settings
		/// object already had.
		/// </summary>
		private static void SetMrcSettingsSecondAttempt(PdfMrcCompressionSettings mrcSettings)
		{
			mrcSettings.CreateBackgroundLayer = true;
			mrcSettings.BackgroundLayerCompression = PdfCompression.Flate;
			mrcSettings.BackgroundLayerCompressionSettings.JpegQuality = 60;
			mrcSettings.ImageSegmentation = new ImageSegmentationCommand();
			mrcSettings.CreateImagesLayer = false;
			mrcSettings.HiQualityMask = true;
			mrcSettings.MaskCompression = PdfCompression.MRCTextOnly;
			mrcSettings.MaskCompressionSettings.Jbig2Settings.Lossy = false;
			mrcSettings.CreateFrontLayer = true;
			mrcSettings.HiQualityFrontLayer = false;
			mrcSettings.FrontLayerCompression = PdfCompression.Jpeg;
			mrcSettings.FrontLayerCompressionSettings.JpegQuality = 20;
		}

		/// <summary>
		/// Writes an LZW-compressed TIFF, rendering any vector pages at the given DPI in both
		/// axes. Returns false when the source is missing or encoding throws. The finally block
		/// disposes the loaded pages on both paths.
		/// </summary>
		private static bool SaveAsLzwTiff(string sourceFileName, string destinationFileName, float resolution)
		{
			Logger.Debug("SaveAsLzwTiff...");
			Stopwatch sw = new Stopwatch();
			sw.Start();
			Logger.Trace("SourceFileName = " + sourceFileName);
			Logger.Trace("DestinationFileName = " + destinationFileName);
			Logger.Trace(string.Format("Resolution = {0:F1}", resolution));
			bool result;
			if (!File.Exists(sourceFileName))
			{
				Logger.Error("File does not exist");
				result = false;
			}
			else
			{
				using (ImageCollection images = new ImageCollection())
				{
					Logger.Trace("Add file to image collection");
					images.Add(sourceFileName);
					Logger.Trace("Set rendering settings");
					// The one resolution value is used for both axes; for example 300 renders
					// vector content at 300 by 300 DPI.
					images.SetRenderingSettings(new RenderingSettings(resolution, resolution, InterpolationMode.HighQualityBicubic, SmoothingMode.AntiAlias));
					Logger.Trace("Convert to pdf");
					try
					{
						using (TiffEncoder encoder = new TiffEncoder(false))
						{
							TiffCompression compressionType = TiffCompression.Lzw;
							Logger.Trace("CompressionType = " + compressionType.ToString());
							encoder.Settings.Compression = compressionType;
							Logger.Trace("About to call images.SaveSync(destinationFilename, encoder)");
							images.SaveSync(destinationFileName, encoder);
						}
					}
					catch (Exception ex)
					{
						// On failure the stopwatch is stopped and false is returned. The finally
						// block still runs first and releases the pages.
						sw.Stop();
						Logger.Error(ex);
						return false;
					}
					finally
					{
						Logger.Trace("Clear the collection");
						images.ClearAndDisposeItems();
						sw.Stop();
					}
					// Sizes are read only after a successful save. FileInfo.Length throws if
					// either file is missing at this point.
					string origSizeInKb = DocumentFileOperations.FormatFileSize(new FileInfo(sourceFileName).Length);
					string destSizeInKb = DocumentFileOperations.FormatFileSize(new FileInfo(destinationFileName).Length);
					Logger.Trace("SaveAsLzwTiff time = " + TimeSpan.FromMilliseconds(sw.ElapsedMilliseconds).ToString());
					Logger.Trace("SaveAsLzwTiff orig file size = " + origSizeInKb);
					Logger.Trace("SaveAsLzwTiff dest file size = " + destSizeInKb);
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// The command edits the page image in place, so the change shows up directly in the
		/// collection that will be saved. The progress handler is attached only for this one
		/// execution.
		/// </summary>
		private static void RunProcessingCommand(ProcessingCommandBase itemToExecute, VintasoftImage image)
		{
			itemToExecute.Progress += OnProcessingProgress;
			itemToExecute.ExecuteInPlace(image);
			itemToExecute.Progress -= OnProcessingProgress;
		}

		private static void OnProcessingProgress(object sender, ImageProcessingProgressEventArgs e)
		{
		}

		/// <summary>
		/// Loads every page of the source as an image and applies the enabled steps to each page in
		/// a fixed order: invert, border clear, deskew with text orientation, hole punch removal,
		/// despeckle, colour noise removal, black-white, grayscale. It then saves the whole
		/// collection to the destination. Returns false only when the source file is missing; any
		/// other failure propagates.
		/// </summary>
		private static bool PdfImageCleanUpWithMinFileZie(string sourceFileName, string destinationFileNameParam, bool invertColors, bool regToBorders, bool holePunch, bool despeckle, bool deskew, bool colorNoiseClear, bool binarize, bool grayScale)
		{
			Logger.Debug("PdfImageCleanUpWithMinFileZie...");
			Stopwatch sw = new Stopwatch();
			sw.Start();
			Logger.Trace("SourceFileName = " + sourceFileName);
			Logger.Trace("DestinationFileName = " + destinationFileNameParam);
			Logger.Trace(string.Format(" deskew = {0}", deskew));
			Logger.Trace(string.Format(" invertColors = {0}", invertColors));
			Logger.Trace(string.Format("  regToBorders = {0}", regToBorders));
			Logger.Trace(string.Format("  holePunch = {0}", holePunch));
			Logger.Trace(string.Format("  despeckle = {0}", despeckle));
			Logger.Trace(string.Format("  colorNoiseClear = {0}", colorNoiseClear));
			Logger.Trace(string.Format("  binarize = {0}", binarize));
			Logger.Trace(string.Format("  grayScale = {0}", grayScale));
			bool result;
			if (!File.Exists(sourceFileName))
			{
				Logger.Error("File does not exist");
				result = false;
			}
			else
			{
				using (ImageCollection images = new ImageCollection())
				{
					Logger.Trace("Add file to image collection");
					images.Add(sourceFileName);
					// Example: with only deskew and despeckle set, each page runs DeskewCommand,
					// then AutoTextOrientationCommand, then DespeckleCommand, and the remaining
					// flags are skipped.
					for (int i = 0; i < images.Count; i += 1)
					{
                        Logger.Debug($"Preprocessing page:                                     {(i + 1):0000} of {images.Count:0000} ...");
						
						if (invertColors)
						{
							Logger.Trace("image = pagesCollection[ i ].Invert() - Auto invert colors, if need");
							PdfProcessor.RunProcessingCommand(new AutoInvertCommand(), images[i]);
						}
						if (regToBorders)
						{
							Logger.Trace("image = pagesCollection[ i ].Invert() - Reg page to borders, if need");
							PdfProcessor.RunProcessingCommand(new BorderClearCommand(), images[i]);
						}
						if (deskew)
						{
							Logger.Trace("image = pagesCollection[ i ].Deskew() - Deskew the page, if needed");
							PdfProcessor.RunProcessingCommand(new DeskewCommand(), images[i]);
							// Orientation correction runs only together with deskew; no flag
							// enables it on its own.
							PdfProcessor.RunProcessingCommand(new AutoTextOrientationCommand(), images[i]);
						}
						if (holePunch)
						{
							Logger.Trace("image = pagesCollection[ i ].RemoveHolePunches() - Hole punch removal");
							PdfProcessor.RunProcessingCommand(new HolePunchRemovalCommand(), images[i]);
						}
						if (despeckle)
						{
							Logger.Trace("image = pagesCollection[ i ].RemoveSpecks() - Despeckle the page, if needed");
							PdfProcessor.RunProcessingCommand(new DespeckleCommand(), images[i]);
						}
						if (colorNoiseClear)
						{
							Logger.Trace("image = pagesCollection[ i ].RemoveAdjacentCrimsonPixels() - If this setting is checked, the color noise (converted from highlighter) will be removed. 		");
							PdfProcessor.RunProcessingCommand(new ColorNoiseClearCommand(), images[i]);
						}
						if (binarize)
						{
							Logger.Trace("image = pagesCollection[ i ].RemoveHolePunches() - Convert page to bitonal, if grayscale or equivalent");
							PdfProcessor.RunProcessingCommand(new ChangePixelFormatToBlackWhiteCommand(), images[i]);
						}
						// Grayscale runs after binarize, so when both flags are set a page is
						// first reduced to black-white and then converted to a grayscale pixel
						// format.
						if (grayScale)
						{
							Logger.Trace("pagesCollection[i] = pagesCollection[i].ToGrayscale() - Convert to Grayscale, if needed");
							PdfProcessor.RunProcessingCommand(new ChangePixelFormatToGrayscaleCommand(), images[i]);
						}
					}
					
					Logger.Trace("Save image collection to file");
					// The save happens only after every page has been processed; an exception in
					// any command leaves the destination unwritten.
					images.SaveSync(destinationFileNameParam);
					Logger.Trace("Clear the collection");
					images.ClearAndDisposeItems();
					sw.Stop();
					string origSizeInKb = DocumentFileOperations.FormatFileSize(new FileInfo(sourceFileName).Length);
					string destSizeInKb = DocumentFileOperations.FormatFileSize(new FileInfo(destinationFileNameParam).Length);
					Logger.Trace("PdfImageCleanUpWithMinFileZie time = " + TimeSpan.FromMilliseconds(sw.ElapsedMilliseconds).ToString());
					Logger.Trace("PdfImageCleanUpWithMinFileZie orig file size = " + origSizeInKb);
					Logger.Trace("PdfImageCleanUpWithMinFileZie dest file size = " + destSizeInKb);
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Builds a compressor that subsets fonts and keeps every other document part. It
		/// recompresses colour and grayscale images as JPEG and bitonal images as lossless JBIG2,
		/// optionally downsampling them from configuration. It then packs the result into the
		/// destination file in the source's own PDF format. Returns false only when the source is
		/// missing.
		/// </summary>
		private static bool PdfImageCompressWithMinFileZie(QueueData queueData, string sourceFileName, string destinationFileName, int quality)
		{
			Logger.Debug("PdfImageCompressWithMinFileZie...");
			Stopwatch sw = new Stopwatch();
			sw.Start();
			Logger.Trace("SourceFileName = " + sourceFileName);
			Logger.Trace("DestinationFileName = " + destinationFileName);
			bool result;
			if (!File.Exists(sourceFileName))
			{
				Logger.Error("File does not exist");
				result = false;
			}
			else
			{
				PdfDocumentCompressorCommand compCommand = new PdfDocumentCompressorCommand();
				Logger.Trace("Set level command");
				compCommand.SubsetFonts = true;
				compCommand.RemoveEmbeddedThumbnails = false;
				compCommand.RemoveEmbeddedFiles = false;
				compCommand.RemoveMetadata = false;
				compCommand.RemoveDocumentInformation = false;
				compCommand.RemoveBookmarks = false;
				compCommand.RemoveInvalidBookmarks = false;
				compCommand.RemoveAnnotations = false;
				compCommand.RemoveInvalidLinks = false;
				compCommand.RemoveUnusedPages = false;
				compCommand.RemoveUnusedNames = false;
				compCommand.RemoveUnusedNamedResources = false;
				compCommand.RemoveDuplicateResources = false;
				compCommand.CleanupContentStreams = false;
				compCommand.RemoveInteractiveForm = false;
				compCommand.RemoveStructureTree = false;
				Logger.Trace("Set down-sampling settings");
				// Image resources are examined for their real colour depth, allowing 0.1
				// inaccuracy, so an image stored with a richer pixel format can be routed to the
				// settings for its detected kind.
				compCommand.DetectBlackWhiteImageResources = true;
				compCommand.DetectGrayscaleImageResources = true;
				compCommand.DetectBitonalImageResources = true;
				compCommand.DetectIndexed8ImageResources = true;
				compCommand.ColorDepthDetectionMaxInaccuracy = 0.1f;
				// The caller's quality is applied only to colour images. The grayscale settings
				// below set no JpegQuality, so grayscale images use the settings object's default
				// quality.
				PdfCompressionSettings settingsForColorImages = new PdfCompressionSettings
				{
					JpegSettings = 
				{
					GenerateOptimalHuffmanTables = false
				},
					JpegQuality = quality,
					Jpeg2000Settings = 
				{
					CompressionType = Jpeg2000CompressionType.Jpeg2000,
					CompressionRatio = 10.0
				}
				};
				compCommand.ColorImagesCompression = PdfCompression.Jpeg;
				compCommand.ColorImagesCompressionSettings = settingsForColorImages;
				Logger.Trace("Color compression = " + compCommand.ColorImagesCompression);
				PdfCompressionSettings settingsForGrayscaleImages = new PdfCompressionSettings
				{
					JpegSettings = 
				{
					GenerateOptimalHuffmanTables = false
				},
					Jpeg2000Settings = 
				{
					CompressionType = Jpeg2000CompressionType.Jpeg2000,
					CompressionRatio = 10.0
				}
				};
				compCommand.GrayscaleImagesCompression = PdfCompression.Jpeg;
				compCommand.GrayscaleImagesCompressionSettings = settingsForGrayscaleImages;
				Logger.Trace("Grayscale compression = " + compCommand.GrayscaleImagesCompression);
				PdfCompressionSettings settingsForBitonalImages = new PdfCompressionSettings
				{
					Jbig2Settings = 
				{
					Lossy = false
				},
					Jbig2UseGlobals = false
				};
				compCommand.BitonalImagesCompression = PdfCompression.Jbig2;
				compCommand.BitonalImagesCompressionSettings = settingsForBitonalImages;
				Logger.Trace("Bitonal compression = " + compCommand.BitonalImagesCompression);
				// Each enabled colour kind gets a target resolution from its "To" value and a
				// minimum from its "LargerThan" value. For example, LargerThan 300 and To 150 set
				// a minimum of 300 by 300 and a target of 150 by 150, and the trace logs this as
				// "SUBSTITUTE for 150 if 300".
				if (queueData.ConfigData.CompressionChangeColor)
				{
					float largerThan = queueData.ConfigData.CompressionChangeColorLargerThan;
					float smallerThan = queueData.ConfigData.CompressionChangeColorTo;
					compCommand.ColorImagesCompressionResolution = new Resolution(smallerThan, smallerThan);
					compCommand.ColorImagesCompressionMinResolution = new Resolution(largerThan, largerThan);
					Logger.Trace(string.Format("Down smple color res: SUBSTITUTE for {0} if {1}", compCommand.ColorImagesCompressionResolution, compCommand.ColorImagesCompressionMinResolution));
				}
				if (queueData.ConfigData.CompressionChangeGrey)
				{
					float largerThan = queueData.ConfigData.CompressionChangeGreyLargerThan;
					float smallerThan = queueData.ConfigData.CompressionChangeGreyTo;
					compCommand.GrayscaleImagesCompressionResolution = new Resolution(smallerThan, smallerThan);
					compCommand.GrayscaleImagesCompressionMinResolution = new Resolution(largerThan, largerThan);
					Logger.Trace(string.Format("Down smple grey res: SUBSTITUTE for {0} if {1}", compCommand.GrayscaleImagesCompressionResolution, compCommand.GrayscaleImagesCompressionMinResolution));
				}
				if (queueData.ConfigData.CompressionChangeBw)
				{
					float largerThan = queueData.ConfigData.CompressionChangeGreyLargerThan;
					float smallerThan = queueData.ConfigData.CompressionChangeBwTo;
					compCommand.BitonalImagesCompressionResolution = new Resolution(smallerThan, smallerThan);
					compCommand.BitonalImagesCompressionMinResolution = new Resolution(largerThan, largerThan);
					Logger.Trace(string.Format("Down smple bw   res: SUBSTITUTE for {0} if {1}", compCommand.BitonalImagesCompressionResolution, compCommand.BitonalImagesCompressionMinResolution));
				}
				// Flate streams are recompressed at the highest level, 9, while LZW and
				// uncompressed streams keep their own encoding.
				compCommand.FlateCompressionLevel = 9;
				compCommand.RecompressFlateCompression = true;
				compCommand.UseFlateInsteadLzwCompression = false;
				compCommand.UseFlateInsteadNoneCompression = false;
				Logger.Trace(string.Format("FlateCompressionLevel  = {0}, RecompressFlateCompression = {1}, UseFlateInsteadLzwCompression = {2}, UseFlateInsteadNoneCompression = {3}", 
					new object[]
					{
						compCommand.FlateCompressionLevel,
						compCommand.RecompressFlateCompression,
						compCommand.UseFlateInsteadLzwCompression,
						compCommand.UseFlateInsteadNoneCompression
					}));
				Logger.Trace("Set pack document command");
				compCommand.PackDocument = true;
				Logger.Trace("Create PDF document");
				PdfDocument outputDocument = new PdfDocument(sourceFileName, true);
				Logger.Trace("PDF version = " + outputDocument.Format.Version);
				// The packed output reuses the source document's format, so the destination keeps
				// the input's PDF version. The source file is not overwritten.
				compCommand.DocumentPackFormat = outputDocument.Format;
				compCommand.DocumentPackOutputFilename = destinationFileName;
				Logger.Trace("Compress document");
				try
				{
					compCommand.Execute(outputDocument);
				}
				finally
				{
					Logger.Trace("Dispose document");
					// The document is disposed whether or not Execute throws, so the source file
					// is not kept open.
					outputDocument.Dispose();
				}
				// Timing and sizes are logged only when Execute returned normally; an exception
				// from it propagates after the disposal above.
				sw.Stop();
				string origSizeInKb = DocumentFileOperations.FormatFileSize(new FileInfo(sourceFileName).Length);
				string destSizeInKb = DocumentFileOperations.FormatFileSize(new FileInfo(destinationFileName).Length);
				Logger.Trace("PdfImageCompressWithMinFileZie time = " + TimeSpan.FromMilliseconds(sw.ElapsedMilliseconds).ToString());
				Logger.Trace("PdfImageCompressWithMinFileZie orig file size = " + origSizeInKb);
				Logger.Trace("PdfImageCompressWithMinFileZie dest file size = " + destSizeInKb);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Wraps an image file, including multi-page images, as a JPEG-compressed PDF. Bitonal
		/// scans are also stored as JPEG. The encoder and the images are disposed even if SaveSync
		/// throws.
		/// </summary>
		internal static void ConvertImageToPdf(string sourceFilename, string destinationFilename)
		{
			Logger.Debug("PdfToSinglePagePdf...");
			Stopwatch sw = new Stopwatch();
			sw.Start();
			Logger.Trace(StringTable.ReadString(68028));
			// The collection initializer calls Add with the file path, which loads every image the
			// file contains as a page.
			ImageCollection pagesCollection = new ImageCollection
			{
				sourceFilename
			};
			PdfEncoder pdfEncoder = new PdfEncoder(false);
			pdfEncoder.Settings.Compression = PdfImageCompression.Jpeg;
			Logger.Trace("About to call pagesCollection.SaveSync( destinationPdfFileName, pdfEncoder )");
			try
			{
				pagesCollection.SaveSync(destinationFilename, pdfEncoder);
			}
			finally
			{
				Logger.Trace("Dispose this.pdfEncoder");
				pdfEncoder.Dispose();
				pagesCollection.Dispose();
			}
			sw.Stop();
			string origSizeInKb = DocumentFileOperations.FormatFileSize(new FileInfo(sourceFilename).Length);
			string destSizeInKb = DocumentFileOperations.FormatFileSize(new FileInfo(destinationFilename).Length);
			Logger.Trace("PdfFromImage time = " + TimeSpan.FromMilliseconds(sw.ElapsedMilliseconds).ToString());
			Logger.Trace("PdfFromImage orig file size = " + origSizeInKb);
			Logger.Trace("PdfFromImage single page pdf file size = " + destSizeInKb);
		}

		/// <summary>
		/// Converts the input into the output file. On success the input is replaced by a copy of
		/// the output, and both paths are left holding the converted file. On failure only trigger
		/// counts are logged and the output is deleted, so the input stays as it was. Nothing is
		/// returned, so callers cannot tell the outcome except from the log.
		/// </summary>
		internal static void ConvertToPdfA3b(string inputFilePath, string outputFilename)
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();
			FileInfo inputFile = new FileInfo(inputFilePath);
			FileInfo intermidateFile = new FileInfo(outputFilename);
			Logger.Debug("CreatePDFA2B...");
			PdfA3bConverter converter = new PdfA3bConverter
			{
				LzwFixupCompression = PdfCompression.MRCTextOnly
			};
			using (ProcessingState processingState = new ProcessingState())
			{
				Logger.Trace("   Converting to PDFA...");
				ConversionProfileResult result = converter.Convert(inputFilePath, outputFilename, processingState);
				Logger.Trace(string.Format("   Conversion Success = {0}", result.IsSuccessful));
				if (result.IsSuccessful)
				{
					// The original is deleted first because File.Copy without overwrite throws
					// when the destination already exists.
					if (File.Exists(inputFilePath))
					{
						File.Delete(inputFilePath);
					}
					File.Copy(outputFilename, inputFilePath);
				}
				else
				{
					Logger.Trace("   Conversion errors:");
					foreach (IProcessingCommandInfo key in result.ActivatedTriggers.Keys)
					{
						Logger.Trace(string.Format("    TriggerError: {0} {1}", key, result.ActivatedTriggers[key].Count));
					}
					File.Delete(outputFilename);
				}
			}
			Logger.Trace("ProcessingTime = " + TimeSpan.FromMilliseconds(sw.ElapsedMilliseconds).ToString());
			Logger.Trace(string.Format("OriginalFile.Length = {0}", inputFile));
			Logger.Trace(string.Format("OutputFile.Length   = {0}", intermidateFile));
		}

		/// <summary>
		/// Signs the first page with an invisible field sized 100 by 12 at (1,1). Errors are logged
		/// and thrown on, so the caller learns that no signed output was written. An unknown
		/// conformance class throws before the try block.
		/// </summary>
		public static void SignPdfDocument(string inputFilePath, string signedPdfFilePath, PdfDocumentConformance pdfConformanceClass, QueueData queueData)
		{
			Logger.Debug("DigitallySignPdf...");
			Logger.Trace("  Input file for printing = ");
			X509Certificate2 certificate = new X509Certificate2();
			// The stored password is decrypted and wrapped in a SecureString through
			// NetworkCredential, which is the form Import accepts.
			SecureString password = new NetworkCredential("", CryptoHelper.SafeDecrypt(queueData.ConfigData.PassForCertificateEncrypted)).SecurePassword;
			Logger.Trace("Creating certificate");
			// MachineKeySet places the private key in the machine key store rather than the
			// current user's profile.
			certificate.Import(queueData.ConfigData.PathToCertificate, password, X509KeyStorageFlags.MachineKeySet);
			PdfDocumentConverter pdfConverter = null;
			// The default conformance value means no conversion. Any other value must have a
			// converter, or the method throws before the input file is opened.
			if (pdfConformanceClass != default(PdfDocumentConformance))
			{
				pdfConverter = PdfDocumentConverter.Create(pdfConformanceClass);
				if (pdfConverter == null)
				{
					throw new ArgumentOutOfRangeException(string.Format("Converter for the \"{0}\" conformance class is not found.", pdfConformanceClass));
				}
			}
			try
			{
				using (PdfDocument pdfDocument = new PdfDocument(inputFilePath))
				{
					// A document without a form gets a new one; otherwise existing signature
					// fields are removed, so the field added below is the only signature field.
					if (pdfDocument.InteractiveForm == null)
					{
						pdfDocument.InteractiveForm = new PdfDocumentInteractiveForm(pdfDocument);
					}
					else
					{
						Logger.Trace("Remove exists signature fields");
						PdfInteractiveFormSignatureField[] signatureFields = pdfDocument.InteractiveForm.GetSignatureFields();
						for (int i = 0; i < signatureFields.Length; i += 1)
						{
							PdfInteractiveFormSignatureField formSigField = signatureFields[i];
							formSigField.Remove();
						}
					}
					pdfDocument.InteractiveForm.SignatureFlags = PdfDocumentSignatureFlags.SignaturesExist | PdfDocumentSignatureFlags.AppendOnly;
					pdfDocument.InteractiveForm.NeedAppearances = false;
					// Only a chosen conformance class converts, with the converter made for it;
					// the default class signs the document unconverted.
					if (pdfConverter != null)
					{
						pdfConverter.OutputFilename = signedPdfFilePath;
						pdfConverter.LzwFixupCompression = PdfCompression.MRCTextOnly;
						Logger.Trace("Start conversion");
						using (ProcessingState processingState = new ProcessingState())
						{
							// The converter writes to the signed output path. A failed conversion
							// is only logged, and signing continues on the document.
							ConversionProfileResult result = pdfConverter.Convert(pdfDocument, processingState);
							Logger.Trace("Conversion success = " + result.IsSuccessful.ToString());
							if (!result.IsSuccessful)
							{
								foreach (IProcessingCommandInfo key in result.ActivatedTriggers.Keys)
								{
									Logger.Trace("    TriggerError: " + string.Format("{0} {1}", key, result.ActivatedTriggers[key].Count));
								}
							}
						}
					}
					// Signs on the first page. A document with no pages throws here, and the
					// general catch logs the error and rethrows it.
					PdfPage pdfPage = pdfDocument.Pages[0];
					RectangleF pageRect = default(RectangleF);
					pageRect.Width = 100f;
					pageRect.Height = 12f;
					pageRect.X = 1f;
					pageRect.Y = 1f;
					PdfPkcsSignatureCreationParams signingParams;
					// A timestamp server switches on timestamping, with SHA256 as the request hash
					// when none is configured. A configured username selects the client with
					// credentials and a decrypted password, created with true as the second
					// signing argument. Without a username, the anonymous client is used with
					// false.
					if (!string.IsNullOrEmpty(queueData.ConfigData.CertificateTimeStampingServer))
					{
						string hashAlgName = queueData.ConfigData.CertificateTimeStampingHash;
						if (string.IsNullOrEmpty(hashAlgName))
						{
							hashAlgName = "SHA256";
						}
						if (!string.IsNullOrEmpty(queueData.ConfigData.CertificateTimeStampingUsername))
						{
							Logger.Trace("Using TimestampAuthorityWebServiceClient");
							TimestampAuthorityWebClient tsaWebClient = new TimestampAuthorityWebClient(queueData.ConfigData.CertificateTimeStampingServer, queueData.ConfigData.CertificateTimeStampingUsername, CryptoHelper.SafeDecrypt(queueData.ConfigData.CertificateTimeStampingPassword))
							{
								HashAlgorithmName = hashAlgName
							};
							signingParams = new PdfPkcsSignatureCreationParams(certificate, true)
							{
								TimestampAuthorityClient = tsaWebClient
							};
						}
						else
						{
							Logger.Trace("Using TimestampAuthorityWebClient");
							TimestampAuthorityWebClient tsaWebClient = new TimestampAuthorityWebClient(queueData.ConfigData.CertificateTimeStampingServer)
							{
								HashAlgorithmName = hashAlgName
							};
							signingParams = new PdfPkcsSignatureCreationParams(certificate, false)
							{
								TimestampAuthorityClient = tsaWebClient
							};
						}
					}
					else
					{
						Logger.Trace("Not using TSA, creating basic PDF signature");
						signingParams = new PdfPkcsSignatureCreationParams(certificate, false)
						{
							TimestampAuthorityClient = null
						};
					}
					string fileSigningHashProvider = queueData.ConfigData.FileSigningHashProvider;
					// Matching is exact and case-sensitive. Five literal names and one name read
					// from the string table map to specific algorithms; anything else, for example
					// "sha256" in lower case, falls to PdfPkcsSignatureHashAlgorithm.Default.
					if (!(fileSigningHashProvider == "SHA256"))
					{
						if (!(fileSigningHashProvider == "SHA512"))
						{
							if (!(fileSigningHashProvider == "SHA1"))
							{
								if (!(fileSigningHashProvider == "MD5"))
								{
									if (!(fileSigningHashProvider == "RIPEMD160"))
									{
										if (!(fileSigningHashProvider == StringTable.ReadString(69348)))
										{
											Logger.Trace("Signer hashing = default");
											signingParams.HashAlgorithm = PdfPkcsSignatureHashAlgorithm.Default;
										}
										else
										{
											Logger.Trace(StringTable.ReadString(69554));
											signingParams.HashAlgorithm = PdfPkcsSignatureHashAlgorithm.Sha384;
										}
									}
									else
									{
										Logger.Trace("RIPEMD160");
										signingParams.HashAlgorithm = PdfPkcsSignatureHashAlgorithm.RipeMD160;
									}
								}
								else
								{
									Logger.Trace("Signer hashing = MD5");
									signingParams.HashAlgorithm = PdfPkcsSignatureHashAlgorithm.Md5;
								}
							}
							else
							{
								Logger.Trace("Signer hashing = SHA1");
								signingParams.HashAlgorithm = PdfPkcsSignatureHashAlgorithm.Sha1;
							}
						}
						else
						{
							Logger.Trace("Signer hashing = SHA512");
							signingParams.HashAlgorithm = PdfPkcsSignatureHashAlgorithm.Sha512;
						}
					}
					else
					{
						Logger.Trace("Signer hashing = SHA256");
						signingParams.HashAlgorithm = PdfPkcsSignatureHashAlgorithm.Sha256;
					}
					PdfPkcsSignature signature;
					// A converted document is signed with the PDF/A signature format, and an
					// unconverted one with the PDF 1.7 format.
					if (pdfConverter == null)
					{
						signature = PdfPkcsSignature.CreatePkcs7Signature(PdfFormat.Pdf_17, signingParams);
					}
					else
					{
						signature = PdfPkcsSignature.CreatePkcs7Signature(PdfFormat.Pdf_A, signingParams);
					}
					PdfSignatureInformation signInfo = new PdfSignatureInformation(pdfDocument, signature)
					{
						SignerName = certificate.GetNameInfo(X509NameType.SimpleName, true),
						SigningTime = DateTime.Now
					};
					// The field name is "Signature" plus the first eight characters of a new GUID
					// formatted with a string-table format, so each call produces a different
					// name.
					PdfInteractiveFormSignatureField signatureField = new PdfInteractiveFormSignatureField(pdfDocument, "Signature" + Guid.NewGuid().ToString(StringTable.ReadString(59893)).Substring(0, 8), pageRect)
					{
						SignatureInfo = signInfo
					};
					Logger.Trace("SignerName = " + signInfo.SignerName);
					using (PdfGraphics appearance = signatureField.CreateAppearanceGraphics())
					{
						string displayText = signInfo.SignerName;
						RectangleF rect = new RectangleF(PointF.Empty, signatureField.Annotation.Rectangle.Size);
						// The appearance is invisible: the fill has alpha 0 and the text brush is
						// transparent.
						appearance.FillRectangle(new PdfBrush(Color.FromArgb(0, Color.Transparent)), rect);
						// The text box shrinks by height/8 horizontally and height/4 vertically.
						// For the 100 by 12 field it becomes 97 by 6 at (1.5, 3), and the font
						// size is measured to fit that box.
						rect.Inflate(-rect.Height / 8f, -rect.Height / 4f);
						PdfFont pdfFont = pdfDocument.FontManager.GetStandardFont(PdfStandardFontType.Helvetica);
						pdfDocument.FontManager.EmbedFont(pdfFont);
						float fontSize = appearance.MeasureFontSize(displayText, pdfFont, rect.Width, rect.Height);
						appearance.DrawString(displayText, pdfFont, fontSize, new PdfBrush(Color.Transparent), rect, PdfContentAlignment.MiddleLeft, true);
					}
					// The field is registered twice: in the form's field list and as an annotation
					// on page one, whose annotation list is created if it is missing.
					pdfDocument.InteractiveForm.Fields.Add(signatureField);
					if (pdfPage.Annotations == null)
					{
						pdfPage.Annotations = new PdfAnnotationList(pdfDocument);
					}
					pdfPage.Annotations.Add(signatureField.Annotation);
					// Without conversion, an output path equal to the input saves in place with
					// SaveChanges; a different path writes a new file. With conversion, the
					// document is always saved to the output path.
					if (pdfConverter == null)
					{
						if (inputFilePath == signedPdfFilePath)
						{
							Logger.Trace("PATH IS SAME saving changes...");
							pdfDocument.SaveChanges();
						}
						else
						{
							Logger.Trace("Saving as not an PDF A file...");
							pdfDocument.Save(signedPdfFilePath);
						}
					}
					else
					{
						Logger.Trace("Save as PDF A/1B");
						pdfDocument.Save(signedPdfFilePath);
					}
				}
			}
			catch (CryptographicException ex)
			{
				Logger.Error("Cryptographic error: " + ex.Message);
				throw;
			}
			catch (Exception ex)
			{
				Logger.Error("Error signing with this certificate: " + ex.Message);
				Logger.Debug("Error signing with this certificate: " + ex);
				throw;
			}
		}

		/// <summary>
		/// Any failure while opening, such as a corrupt or missing file, returns true, so an
		/// unreadable file is treated as encrypted.
		/// </summary>
		internal static bool IsPdfEncrypted(string inFile)
		{
			try
			{
				Logger.Trace("IsPdfEncrypted...");
				bool isEncrypted = false;
				using (PdfDocument pdfDocument = new PdfDocument(inFile))
				{
					isEncrypted = pdfDocument.IsEncrypted;
				}
				Logger.Trace("  " + isEncrypted.ToString());
				return isEncrypted;
			}
			catch (Exception ex)
			{
				Logger.Trace("  " + ex.Message);
				return true;
			}
		}

		/// <summary>
		/// Builds a folder under the system temp path named with the marker, the configuration GUID
		/// and a new GUID, for example TEMP\-pdfsprfrm-{config}\{new}\. CreateDirectory makes both
		/// levels and does not fail when they already exist. The result is always true, and
		/// exceptions propagate.
		/// </summary>
		internal bool PrepareTempDirectory(QueueData queueData, SplitCommandTableModel commandData, CustomBarcode[] barcodes)
		{
			string[] pathParts = new string[]
			{
				Path.GetTempPath(),
				"-pdfsprfrm-",
				queueData.ConfigData.ConfigurationGuid.ToString(StringTable.ReadString(59893)),
				"\\",
				Guid.NewGuid().ToString(StringTable.ReadString(59893)),
				"\\"
			};
			string outFolder = string.Concat(pathParts);
			Directory.CreateDirectory(outFolder);
			return true;
		}

		internal static bool IsFileLocked(string filePath)
		{
			FileInfo file = new FileInfo(filePath);
			FileStream stream = null;
			try
			{
				// Opening for read with FileShare.None fails whenever any other handle is open.
				// FileNotFoundException derives from IOException, so a missing file also counts as
				// locked, while UnauthorizedAccessException propagates.
				stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
			}
			catch (IOException)
			{
				return true;
			}
			finally
			{
				if (stream != null)
				{
					// The probe stream is closed right away, so the check itself does not keep the
					// file locked.
					stream.Close();
				}
			}
			return false;
		}

		/// <summary>
		/// Copies and then deletes rather than moving, so a failed delete leaves the file in both
		/// places. Returns false when the copy or the delete throws.
		/// </summary>
		internal static bool MoveToErrorFolder(QueueData qd, ErrorReason errorReason)
		{
			bool result;
			try
			{
				string errorPath = FileNameBuilder.GetErrorOutputPath(qd, errorReason, null);
				Logger2.Trace("Moving original file to..." + errorPath);
				// Copy without overwrite throws when the error path already holds a file of that
				// name; the method then returns false, and the original stays in place.
				File.Copy(qd.FilePath, errorPath);
				File.Delete(qd.FilePath);
				result = true;
			}
			catch (Exception ex)
			{
				Logger2.Trace("ProcessPdfFile...Exception:" + ex.ToString());
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Converts the open document in memory and does not save it. Success and failure are only
		/// written to the process log, and exceptions are caught here, so the caller continues
		/// either way.
		/// </summary>
		internal static void ConvertToPdfA3(ref PdfDocument outputDocument, QueueData queueData)
		{
			try
			{
				Logger2.Trace("Start changing pdf conformance level");
				PdfA3bConverter converter = new PdfA3bConverter();
				converter.LzwFixupCompression = PdfCompression.MRCTextOnly;
				if (converter.Convert(outputDocument))
				{
					ProcessLog.WriteSuccess(queueData.ConfigData, "CLEAR CLASSIFICATION");
					Logger2.Trace("Conversion Success = True");
				}
				else
				{
					ProcessLog.WriteError(queueData.ConfigData, "", "Error converting to PDF/A-3B");
				}
			}
			catch (Exception ex)
			{
				ProcessLog.WriteError(queueData.ConfigData, "", "Error converting to PDF/A-3B");
				Logger2.Error("Exception converting to PDF/A-3B", ex);
			}
		}

		/// <summary>
		/// Only an unencrypted document is changed. It gets AES encryption with the two passwords
		/// and all user permissions, is saved back to its source and is then disposed, so the
		/// caller must not use the document after this path. An already encrypted document is left
		/// open and untouched. Exceptions are logged and swallowed.
		/// </summary>
		internal static void EncryptPdfDocument(ref PdfDocument outputDocument, string userPassword, string ownerPassword)
		{
			try
			{
				if (!outputDocument.IsEncrypted)
				{
					Logger2.Trace("About to set SaveWithPassword PDF and encrypt");
					UserAccessPermissions protectDocumentPermissions = UserAccessPermissions.All;
					// The EncryptionSystem is assigned to the document, so SaveChanges writes it
					// encrypted.
					outputDocument.EncryptionSystem = new EncryptionSystem(EncryptionAlgorithm.Aes, 2, userPassword, ownerPassword, protectDocumentPermissions);
					outputDocument.SaveChanges();
					outputDocument.Dispose();
				}
				else
				{
					Logger2.Trace("SaveWithPassword File already encrypted");
				}
			}
			catch (Exception ex)
			{
				Logger2.Error(string.Format("Exception '{0}' when trying to password protect file!", "System.Exception"), ex);
			}
		}

		internal static void ProcessPage(ref BarcodeOCR.PowerShellModels.Document outputDocument, int barcodeCountOriginal, QueueData queueData)
		{
		}

		/// <summary>
		/// Throws NullReferenceException for a null document or one with zero pages, and otherwise
		/// returns true; it never returns false.
		/// </summary>
		internal static bool EnsureDocumentHasPages(ref BarcodeOCR.PowerShellModels.Document outputDocument, string watermarkPathFile, string configGuid, string errorCode, string tempDirPath, string newFileName, string addSlipSheetTempDirWatermarks)
		{
			if (outputDocument == null)
			{
				throw new NullReferenceException("Document cannot be null.");
			}
			if (outputDocument.Pages.Count == 0)
			{
				throw new NullReferenceException("Document does not has pages.");
			}
			return true;
		}

		internal static bool ValidatePdfDocument(ref PdfDocument outputDocument, string watermarkPathFile, string configGuid, string errorCode, string tempDirPath, string newFileName, string addSlipSheetTempDirWatermarks, string watermarkTempFile)
		{
			return true;
		}

		/// <summary>
		/// A missing file is only traced; nothing is thrown and the document is not touched.
		/// </summary>
		internal static void CheckFileExists(string filePath, ref BarcodeOCR.PowerShellModels.Document outputDocument)
		{
			if (!File.Exists(filePath))
			{
				Logger2.Trace(string.Format(StringTable.ReadString(75696), filePath));
			}
		}

		/// <summary>
		/// Always writes the first trace; the second is written only when the status-reporting
		/// feature flag is on.
		/// </summary>
		internal static void ReportDocumentStatus(ref BarcodeOCR.PowerShellModels.Document outputDocument)
		{
			Logger2.Trace(StringTable.ReadString(75777));
			if (FeatureFlags.IsStatusReportingEnabled)
			{
				Logger2.Trace(StringTable.ReadString(75898));
			}
		}

		/// <summary>
		/// Returns the configured watermark text unchanged; the document is not read.
		/// </summary>
		internal static string GetWatermarkText(ref BarcodeOCR.PowerShellModels.Document outputDocument, QueueData queueData)
		{
			return queueData.ConfigData.TextWatermarkContent;
		}

		internal static void ApplyTextWatermark(ref BarcodeOCR.PowerShellModels.Document outputDocument, QueueData queueData)
		{
			Logger2.Trace("AddTextWatermark starts...");
			if (queueData.ConfigData.AddTextWatermark)
			{
				Logger2.Trace("AddTextWatermark finished");
			}
		}

		/// <summary>
		/// Holds the queue item so the OCR worker can reach its RecognizedTextOnPages map and
		/// FilePath.
		/// </summary>
		private sealed class QueueContext
		{
			public QueueData QueueItem;
		}

		/// <summary>
		/// Pairs the open document being OCRed with its queue context, so one reference gives a
		/// worker both.
		/// </summary>
		private sealed class DocumentOcrContext
		{
			public PdfDocument Document;

			public PdfProcessor.QueueContext Queue;
		}

		/// <summary>
		/// Per-page OCR body for a parallel loop. Pages that already have text are skipped. Shared
		/// state (RecognizedTextOnPages, RecognizedPageCount, Builder) is changed under one lock.
		/// </summary>
		private sealed class PageOcrWorker
		{
			internal void RecognizePage(int pageIndex, ParallelLoopState loopState)
			{
				PdfPage pdfPage = DocumentContext.Document.Pages[pageIndex];
				// An empty text region means the page has no text layer yet; only those pages are
				// rendered and recognized.
				if (pdfPage.TextRegion.IsEmpty)
				{
					PdfProcessor.Logger.Trace(string.Format("  OCR for page {0} ...", pageIndex));
					// The rendered image is disposed after each page, so each call holds at most
					// one page image.
					using (VintasoftImage vintasoftImage = pdfPage.Render(RenderingSettings, null, null))
					{
						Vintasoft.Imaging.Ocr.Results.OcrPage ocrPage = OcrEngine.Recognize(vintasoftImage, OcrSettings);
						// A null result or empty text adds nothing for that page and does not
						// change the counter.
						if (ocrPage != null && !string.IsNullOrEmpty(ocrPage.GetText()))
						{
							lock (SharedStateLock)
							{
								PdfProcessor.Logger.Trace(string.Format("  page {0} has text", pageIndex + 1));
								// Text is keyed by the one-based page number. Dictionary.Add
								// throws on a duplicate key, so each page index must be processed
								// only once per queue item.
								DocumentContext.Queue.QueueItem.RecognizedTextOnPages.Add(pageIndex + 1, ocrPage.GetText());
								PdfProcessor.Logger.Trace(string.Format("MarkAsContentPages 5,   {0} < {1}", PdfProcessor.RecognizedPageCount, DocumentContext.Document.Pages.Count));
								// The progress message shows the count before this page is added;
								// the third page to get text reports "2 < N" for an N-page
								// document.
								UiProgressReporter.Report(Path.GetFileName(DocumentContext.Queue.QueueItem.FilePath), 4, 1, string.Concat(PdfProcessor.RecognizedPageCount, " < ", DocumentContext.Document.Pages.Count));
								PdfProcessor.RecognizedPageCount++;
								// The builder is shared by all workers, so it is updated inside
								// the same lock as the queue item and counter.
								Builder.SetAsBackground(pageIndex, ocrPage);
							}
						}
					}
				}
				else
				{
					PdfProcessor.Logger.Trace(string.Format("  OCR for page {0} skipped as has text...", pageIndex));
				}
			}

			/// <summary>
			/// Static, so every worker instance shares one lock. This is needed because the counter
			/// it guards is static too.
			/// </summary>
			private static readonly object SharedStateLock = new object();

			/// <summary>
			/// This field and the four below are set by the caller before the loop starts;
			/// RecognizePage dereferences them without checking for null.
			/// </summary>
			public PdfRenderingSettings RenderingSettings;

			public OcrEngineManager OcrEngine;

			public OcrEngineSettings OcrSettings;

			public PdfDocumentBuilder Builder;

			public PdfProcessor.DocumentOcrContext DocumentContext;
		}
	}
}

using System;
using System.IO;
using System.Linq;
using BarcodeOCR.Contracts.Models;
using PdfSharp.Pdf.IO;

namespace BarcodeSplitting
{
	internal partial class PdfProcessor
	{
		/// <summary>
		/// Writes the pages of <see cref="SplitCommandTableModel.PageNumbers"/> (1-based; numbers
		/// outside the source are left out) as a PDF at the command's output path with the
		/// extension .pdf, and sets that path as the command's FullOutputPath. With fromFrames the
		/// listed frames of the source are taken; otherwise the source is one image and is taken
		/// whole when page 1 is listed. With AppendPagesToExistingFile and an existing output the
		/// pages are added to it.
		/// </summary>
		internal bool SaveAsPdf(QueueData queueData, SplitCommandTableModel command, CustomBarcode[] barcodes, bool fromFrames)
		{
			string destination = Path.ChangeExtension(command.FullOutputPath, ".pdf");
			bool append = queueData.ConfigData.AppendPagesToExistingFile && File.Exists(destination);
			// The output name was checked for duplicates under the source's extension, so an
			// existing PDF of that name is numbered as duplicates are ("name-1.pdf"), unless it is
			// to be overwritten or appended to.
			string baseName = Path.Combine(Path.GetDirectoryName(destination), Path.GetFileNameWithoutExtension(destination));
			for (int counter = 1; !append && !queueData.ConfigData.OverwriteTargetDuplicates && File.Exists(destination); counter++)
			{
				destination = baseName + (baseName.EndsWith("-") ? "" : "-") + counter + ".pdf";
			}
			// The BOCR.* temp folders are also removed when the watchers are initialised.
			string tempFolder = Path.Combine(Path.GetTempPath(), "BOCR." + Guid.NewGuid().ToString("N"));
			try
			{
				Directory.CreateDirectory(tempFolder);
				string pagesFile = queueData.FilePath;
				if (fromFrames)
				{
					pagesFile = Path.Combine(tempFolder, "pages.tif");
					if (TiffWriter.WriteFrames(queueData.FilePath, command.PageNumbers, pagesFile, false) == 0)
					{
						Logger.Warn(" No page of the source listed for '" + destination + "'");
						return false;
					}
				}
				else if (!command.PageNumbers.Contains(1))
				{
					Logger.Warn(" No page of the source listed for '" + destination + "'");
					return false;
				}

				string pdfFile = append ? Path.Combine(tempFolder, "pages.pdf") : destination;
				ConvertImageToPdf(pagesFile, pdfFile);
				if (append)
				{
					Logger.Trace(" Appending pages to existing file '" + destination + "'");
					using (PdfSharp.Pdf.PdfDocument existing = PdfReader.Open(destination, PdfDocumentOpenMode.Modify))
					using (PdfSharp.Pdf.PdfDocument added = PdfReader.Open(pdfFile, PdfDocumentOpenMode.Import))
					{
						foreach (PdfSharp.Pdf.PdfPage page in added.Pages)
						{
							existing.AddPage(page);
						}
						existing.Save(destination);
					}
				}
				command.FullOutputPath = destination;
				return true;
			}
			catch (Exception ex)
			{
				Logger.Error(" Writing PDF '" + destination + "' failed: " + ex.Message);
				Logger.Trace(ex);
				return false;
			}
			finally
			{
				try
				{
					Directory.Delete(tempFolder, true);
				}
				catch (Exception)
				{
				}
			}
		}
	}
}

/*
 * Splits a scanned file so that each page becomes its own output document, named by the first
 * barcode found on that page. A first pass builds one split command per page. Pages without a
 * barcode are marked as error documents, and pages whose barcode is of the configured folder
 * separator type are skipped. A second pass assigns output paths and saves each page, then one
 * tuple per command is sent to TableHub. Any exception is logged and reported rather than
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using BarcodeOCR.Contracts.Models;
using BarcodeOCR.Contracts.Models.Renaming;
using BarcodeOCR.Core.Models;
using Resources = BarcodeOCR.Core.Resources;

namespace BarcodeSplitting
{

    internal static class SinglePageSplitter
    {
        /// <summary>
        /// Pages run from 1 to totalPages, matching CustomBarcode.Page. A null foundBarcodes throws
        /// inside the try and ends in the error notification.
        /// </summary>
        internal static void SplitDocumentsIntoPages(QueueData queueData, CustomBarcode[] foundBarcodes, int totalPages)
        {
			Logger2.Debug(Resources.Resources.doImageSplitting + queueData.FilePath);
			var splitCommandData = new Collection<SplitCommandTableModel>();

			try
			{
				string validSubFolder = string.Empty;

				for (int i = 1; i <= totalPages; i++)
				{
					Logger2.Debug(Resources.Resources.processingPage + i + Resources.Resources.slashSeperator + totalPages + StringTable.ReadString(15574));
					// Only the first matching barcode in array order counts. For example, if page
					// 3 carries barcodes A then B, the page is named from A.
					CustomBarcode barcodeFound = foundBarcodes.FirstOrDefault(barcode => barcode.Page == i);
                    if (barcodeFound == null)
                    {
						Logger2.Debug(@"No valid barcodes found on page. Copying it to 'unknown barcode' folder");
                        // The true flag marks an error document, which the second pass saves with
                        // ErrorReason.NoBarcodeFound.
                        splitCommandData.Add(new SplitCommandTableModel(string.Empty, new List<int> { i }, true));
                        continue;
                    }

					// Computed for every page that has a barcode, including separator pages that
					// are skipped just below and so produce no output.
					validSubFolder = SubFolderResolver.GetValidSubFolder(foundBarcodes, i, queueData.ConfigData.FolderSeperatorBarcodeType);
					//barcodes of the folder separator type do not start a new document
					if (string.IsNullOrEmpty(queueData.ConfigData.FolderSeperatorBarcodeType) == false)
						if (barcodeFound.SourceInformation.TypeString == queueData.ConfigData.FolderSeperatorBarcodeType)
							continue;

					Logger2.Debug(Resources.Resources.validBarcodeString + barcodeFound.BarcodeString);
					var splitCommandTableModel = new SplitCommandTableModel(barcodeFound.BarcodeString,
						new List<int> { i }, false)
					{
						OutputSubFolder = validSubFolder
					};
					splitCommandData.Add(splitCommandTableModel);
				}

                // Summary detail is the error count, splitOn, then the valid count. For example, 5
                // pages with 2 lacking barcodes and no separators gives 2, splitOn, 3.
                UiProgressReporter.LogDocumentProcessingResult(Path.GetFileName(queueData.FilePath),
                    (int)ErrorReason.Success,
                    (int)DocumentProcessStatus.Success, $@"{splitCommandData.Count(data => data.IsErrorDocument)}{Resources.Resources.splitOn}{splitCommandData.Count(data => data.IsErrorDocument == false)}");
                // Each command holds exactly one page, so this loop saves one file per kept page,
                // in page order.
                for (int i = 0; i < splitCommandData.Count; i++)
				{
					SplitCommandTableModel documentSplitModel = splitCommandData[i];
                    if (documentSplitModel.IsErrorDocument)
                    {
						documentSplitModel.ErrorReason = ErrorReason.NoBarcodeFound;

                    SplitCommandTableModel errorModel = FileNameBuilder.AssignOutputPath(queueData,
                            documentSplitModel, true);
                        // The detail joins the output file name, page count, 1-based position and
                        // total command count with splitOn.
                        UiProgressReporter.LogDocumentProcessingResult(Path.GetFileName(queueData.FilePath), (int)ErrorReason.NoBarcodeFound,
                            (int)DocumentProcessStatus.Fail, Path.GetFileName(documentSplitModel.FullOutputPath) + Resources.Resources.splitOn + documentSplitModel.PageNumbers.Count + Resources.Resources.splitOn + (i + 1) + Resources.Resources.splitOn + splitCommandData.Count);

						OutputDispatcher.SaveImageWithPdfFirst(queueData, errorModel, foundBarcodes);
                    }
                    else
                    {
                        SplitCommandTableModel validModel = FileNameBuilder.AssignOutputPath(queueData,
                            documentSplitModel);
                        UiProgressReporter.LogDocumentProcessingResult(Path.GetFileName(queueData.FilePath), (int)ErrorReason.Success,
                            (int)DocumentProcessStatus.Success, Path.GetFileName(documentSplitModel.FullOutputPath) + Resources.Resources.splitOn + documentSplitModel.PageNumbers.Count + Resources.Resources.splitOn + (i + 1) + Resources.Resources.splitOn + splitCommandData.Count);

						OutputDispatcher.SaveBarcodedImage(queueData, validModel, foundBarcodes);
                    }
                }

				#region TableHub operations

				//crate new EATuples to send into TableHub
				var eaTuples = new List<EATuple>();
				// Result is true only for pages that had a barcode, so TableHub receives one entry
				// per command, error pages included.
				foreach (SplitCommandTableModel model in splitCommandData)
				{
					eaTuples.Add(new EATuple
					{
						Barcode = model.BarcodeText,
						FilePath = model.FullOutputPath,
						Result = model.IsErrorDocument == false
					});
				}

				DocumentFileOperations.SaveFilesToTableHub(queueData.ConfigData, queueData.FilePath, eaTuples);

				#endregion

				Logger2.Debug(Resources.Resources.fileSplittingCompleted);
                // Reached only after every page is saved and sent to TableHub; an earlier
                // exception skips this cleanup.
                Logger2.DeleteFileIfOverLifeSpan(queueData);
            }
            catch (Exception ex)
            {
                // The failure is logged and reported in the process log.
                Logger2.Error("Splitting into single pages failed for " + queueData.FilePath, ex);
                ProcessLog.ErrorNotification(queueData.ConfigData, queueData.FilePath, ex.Message);
            }
        }
    }
}

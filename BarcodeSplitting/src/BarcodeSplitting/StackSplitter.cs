/*
 * Cuts a scanned file into fixed-size page stacks taken from the configuration and turns each
 * stack into one or more split documents. A stack with no barcodes becomes a single document with
 * empty barcode text. Otherwise each of its barcodes, except folder-separator barcodes, yields a
 * document covering the whole stack. Only after every stack is planned are output paths assigned
 * and files saved, and a result row per document is then written for the source file.
 */
using System;
using System.IO;
using Vintasoft.Imaging.Pdf;
using System.Diagnostics;
using System.Collections.Generic;
using System.Security.Permissions;
using Vintasoft.Imaging;
using System.Collections.ObjectModel;
using NLog;
using BarcodeOCR.Contracts.Models;
using BarcodeOCR.Core.Models;
using BarcodeOCR.Contracts.Models.Renaming;
using System.Linq;

namespace BarcodeSplitting
{
    internal static class StackSplitter
    {
        private static NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        internal static void SplitDocument(BarcodeOCR.Contracts.Models.QueueData queueData, BarcodeOCR.Contracts.Models.CustomBarcode[] barcodes, int pageCount)
        {
            Logger.Debug(string.Concat(StringTable.ReadString(15483), queueData.FilePath));
            // Collects every planned document in stack order; saving starts only after the page
            // loop has filled it.
            Collection<SplitCommandTableModel> documents = new Collection<SplitCommandTableModel>();
            try
            {
                var            subFolder = String.Empty;
                var            stackSize = queueData.ConfigData.SplitIntoNStacksStackSize;
                List<EATuple>  results;
                
                // Anonymous-type properties are read-only, so the cursor is replaced with a new
                // instance on each step rather than incremented.
                var cursor = new { Page = NumericConstants.GetValue(3572) };

                for (; cursor.Page <= pageCount; cursor = new { Page = cursor.Page + stackSize })
                {
                    Logger.Debug(string.Concat(StringTable.ReadString(15532), cursor.Page, StringTable.ReadString(15565), pageCount, StringTable.ReadString(15574)));
                    int currentStackSize = stackSize;
                    // Only the last stack can run past pageCount; there the size is recomputed
                    // from the pages remaining instead of using the configured stack size.
                    if (((cursor.Page + stackSize) > pageCount))
                    {
                        currentStackSize = pageCount - cursor.Page + NumericConstants.GetValue(3600);
                        Logger.Debug(string.Concat(StringTable.ReadString(15587), currentStackSize, StringTable.ReadString(15574)));
                    }
                    else
                    {
                        Logger.Debug(string.Concat(StringTable.ReadString(15690), currentStackSize, StringTable.ReadString(15574)));
                    }
                    var endPage = ((cursor.Page + currentStackSize) - NumericConstants.GetValue(3604));
                    Logger.Debug(string.Concat(StringTable.ReadString(15741), cursor.Page, StringTable.ReadString(15780), endPage));
                    // The filter keeps barcodes whose page lies inside the inclusive range from
                    // cursor.Page to endPage. ToList runs it at once, before the lambda's captured
                    // cursor is replaced at the next step.
                    var stackBarcodes = barcodes.Where(barcode => ((barcode.Page >= cursor.Page) && (barcode.Page <= endPage))).ToList();

                    if (stackBarcodes.Count == 0)
                    {
                        Logger.Debug(string.Concat(StringTable.ReadString(15795), cursor.Page, StringTable.ReadString(15780), endPage, StringTable.ReadString(15838)));
                        // The page list spans the same inclusive range used for the barcode
                        // filter.
                        var pages = Enumerable.Range(cursor.Page, endPage - cursor.Page + NumericConstants.GetValue(3652)).ToList();
                        documents.Add(new SplitCommandTableModel("", pages, NumericConstants.GetValue(3656) != 0));
                        continue;
                    }
                    Logger.Debug(string.Concat(StringTable.ReadString(15795), cursor.Page, StringTable.ReadString(15780), endPage, StringTable.ReadString(15905), stackBarcodes.Count, StringTable.ReadString(15928)));
                    if (queueData.ConfigData.ProcessEachValidBarcode)
                    {
                        Logger.Debug(StringTable.ReadString(15979));
                    }
                    else
                    {
                        Logger.Debug(StringTable.ReadString(16098));
                        // RemoveRange(start, Count - k) leaves k entries in the list, so without
                        // ProcessEachValidBarcode a stack keeps a fixed number of its barcodes.
                        stackBarcodes.RemoveRange(NumericConstants.GetValue(3692), stackBarcodes.Count - NumericConstants.GetValue(3696));
                    }
                    foreach (CustomBarcode barcode in stackBarcodes)
                    {
                        // The subfolder is resolved from the full barcode array at the stack's
                        // first page, not from the stack's own barcodes, so every document in a
                        // stack gets the same folder.
                        subFolder = SubFolderResolver.ResolveSubFolder(barcodes, cursor.Page, queueData.ConfigData.FolderSeperatorBarcodeType);
                        // Folder-separator barcodes only choose the folder and produce no
                        // document; a separator check runs only when a separator type is
                        // configured.
                        if (!string.IsNullOrEmpty(queueData.ConfigData.FolderSeperatorBarcodeType) && (barcode.SourceInformation.TypeString == queueData.ConfigData.FolderSeperatorBarcodeType))
                        {
                            continue;
                        }
                        Logger.Debug(string.Concat(StringTable.ReadString(16215), barcode.BarcodeString));
                        // Every barcode in one stack gets the same page list, so several barcodes
                        // in a stack produce several documents with identical pages.
                        var barcodePages = Enumerable.Range(cursor.Page, endPage - cursor.Page + NumericConstants.GetValue(3700)).ToList();
                        SplitCommandTableModel newDocument = new SplitCommandTableModel(barcode.BarcodeString, barcodePages, NumericConstants.GetValue(3704) != 0);
                        newDocument.OutputSubFolder = subFolder;
                        documents.Add(newDocument);
                    }
                }
                // The summary message joins the count of error documents and the count of other
                // documents with a separator string.
                UiProgressReporter.Report(Path.GetFileName(queueData.FilePath), NumericConstants.GetValue(3708), NumericConstants.GetValue(3712), (documents.Count(document => document.IsErrorDocument) + StringTable.ReadString(12900) + documents.Count(document => !document.IsErrorDocument)));
                for (int index = NumericConstants.GetValue(3716); index < documents.Count; index += NumericConstants.GetValue(3820))
                {
                    SplitCommandTableModel document = documents[index];
                    if (document.IsErrorDocument)
                    {
                        document.ErrorReason = (ErrorReason)NumericConstants.GetValue(3720);
                        // The output path must be assigned before the progress message, which
                        // reads FullOutputPath for the file name.
                        SplitCommandTableModel errorDocument = FileNameBuilder.AssignOutputPath(queueData, document, NumericConstants.GetValue(3724) != 0);
                        UiProgressReporter.Report(Path.GetFileName(queueData.FilePath), NumericConstants.GetValue(3728), NumericConstants.GetValue(3732), Path.GetFileName(document.FullOutputPath) + StringTable.ReadString(12900) + document.PageNumbers.Count + StringTable.ReadString(12900) + (index + NumericConstants.GetValue(3760)) + StringTable.ReadString(12900) + documents.Count);
                        // Error documents go through a different save routine and skip the
                        // valid-document path below.
                        OutputDispatcher.SaveImageWithPdfFirst(queueData, errorDocument, barcodes);
                        continue;
                    }
                    SplitCommandTableModel validDocument = FileNameBuilder.AssignOutputPath(queueData, document, NumericConstants.GetValue(3772) != 0);
                    UiProgressReporter.Report(Path.GetFileName(queueData.FilePath), NumericConstants.GetValue(3776), NumericConstants.GetValue(3780), Path.GetFileName(document.FullOutputPath) + StringTable.ReadString(12900) + document.PageNumbers.Count + StringTable.ReadString(12900) + (index + NumericConstants.GetValue(3808)) + StringTable.ReadString(12900) + documents.Count);
                    OutputDispatcher.SaveBarcodedImage(queueData, validDocument, barcodes);
                }
                results = new List<EATuple>();
                foreach (SplitCommandTableModel item in documents)
                {
                    // Each result row pairs the document's barcode text with its final output
                    // path, so it relies on AssignOutputPath having run for every document above.
                    results.Add(new EATuple {
                        Barcode = item.BarcodeText,
                        FilePath = item.FullOutputPath,
                        Result = (item.IsErrorDocument ? 1 : 0) == NumericConstants.GetValue(3824) 
                    });
                }
                // Results are written only after all documents are saved. A failure in any save
                // jumps to the catch block, so no result rows are written, while files already
                // saved stay on disk.
                DocumentFileOperations.WriteResults(queueData.ConfigData, queueData.FilePath, results);
                Logger2.Write(StringTable.ReadString(14337));
                Logger2.WriteQueueData(queueData);
            }
            catch (Exception ex)
            {
                // The failure is logged and reported in the process log.
                Logger2.Error("Splitting into stacks failed for " + queueData.FilePath, ex);
                // The exception message is passed on to the process log's error notification for
                // this source file.
                ProcessLog.ErrorNotification(queueData.ConfigData, queueData.FilePath, ex.Message);
            }
        }
    }
}

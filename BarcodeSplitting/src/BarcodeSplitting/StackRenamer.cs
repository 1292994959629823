/*
 * Writes one scanned file as a single output file with all of its pages, named from its barcodes.
 * With no barcodes, the output path is built from an empty barcode string. Otherwise the first
 * non-separator barcode names the file and SubFolderResolver picks a subfolder. In both branches a
 * digitally signed PDF is copied as is, while other files are saved through OutputDispatcher. A
 * one-entry result list then goes to DocumentFileOperations.ProcessResults, and the log and
 * Logger2 record the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using BarcodeOCR.Contracts.Models;
using BarcodeOCR.Contracts.Models.Renaming;
using BarcodeOCR.Core.Models;

namespace BarcodeSplitting
{
    internal static class StackRenamer
    {
        /// <summary>
        /// Returns after the no-barcode branch, so the two branches never both run.
        /// </summary>
        internal static void SplitFile(QueueData queueData, CustomBarcode[] barcodes, int pageCount)
        {
            SplitCommandTableModel splitCommandTableModel;
            // Builds pageCount consecutive page numbers from the configured start, so every page
            // goes into the one output; a negative pageCount makes Enumerable.Range throw
            // ArgumentOutOfRangeException.
            List<int> pageNumbers = Enumerable.Range(NumericConstants.GetValue(3164), pageCount).ToList();
            // Null and empty arrays are handled the same way, so later code in this branch never
            // reads a barcode.
            if (barcodes == null || barcodes.Length == 0)
            {
                splitCommandTableModel = new SplitCommandTableModel("", pageNumbers, NumericConstants.GetValue(3168) != 0)
                {
                    ErrorReason = (ErrorReason)NumericConstants.GetValue(3172)
                };
                UiProgressReporter.Report(Path.GetFileName(queueData.FilePath), NumericConstants.GetValue(3176), NumericConstants.GetValue(3180), "患者様情報のバーコードが読み取れませんでした。設定に沿えないため、直近のファイルと同じフォルダに分類します。");
                // The returned model is kept because its FullOutputPath is where the copy or save
                // below writes.
                splitCommandTableModel = FileNameBuilder.AssignOutputPath(queueData, splitCommandTableModel, NumericConstants.GetValue(3184) != 0);
                // File.Copy leaves the signed file's content untouched; without overwrite it
                // throws IOException if FullOutputPath already exists.
                if (PdfProcessor.HasDigitalSignature(queueData.FilePath))
                {
                    File.Copy(queueData.FilePath, splitCommandTableModel.FullOutputPath);
                }
                else
                {
                    // Barcodes is passed on even though it may be null in this branch.
                    OutputDispatcher.SaveImageWithPdfFirst(queueData, splitCommandTableModel, barcodes);
                }
                // A single result with an empty barcode stands for the whole file.
                List<EATuple> noBarcodeResults = new List<EATuple>();
                noBarcodeResults.Add(new EATuple
                {
                    Barcode = "",
                    FilePath = splitCommandTableModel.FullOutputPath,
                    Result = NumericConstants.GetValue(3188) != 0
                });
                DocumentFileOperations.ProcessResults(queueData.ConfigData, queueData.FilePath, noBarcodeResults);
                ProcessLog.WriteEntry(queueData.ConfigData, "", "「" + Path.GetFileName(queueData.FilePath));
                Logger2.Info("ファイル処理終了");
                Logger2.LogQueueData(queueData);
                return;
            }
            // Picks the first barcode whose type is not the folder-separator type; if every
            // barcode is a separator, the file is named with an empty barcode string, as when no
            // barcode is read.
            CustomBarcode customBarcode = barcodes.FirstOrDefault(barcode => barcode.Type != queueData.ConfigData.FolderSeperatorBarcodeType) ?? new CustomBarcode { BarcodeString = "" };
            UiProgressReporter.Report(Path.GetFileName(queueData.FilePath), NumericConstants.GetValue(3192), NumericConstants.GetValue(3196), "患者様情報のバーコードが読み取れました。");
            // The subfolder is resolved from every barcode, separators included, together with the
            // page count.
            string subFolder = SubFolderResolver.Resolve(barcodes, pageCount, queueData.ConfigData.FolderSeperatorBarcodeType);
            ProcessLog.Write(queueData.ConfigData, "「" + customBarcode.BarcodeString);
            splitCommandTableModel = new SplitCommandTableModel(customBarcode.BarcodeString, pageNumbers, NumericConstants.GetValue(3200) != 0)
            {
                ErrorReason = (ErrorReason)NumericConstants.GetValue(3204),
                OutputSubFolder = subFolder
            };
            // The path is assigned only after OutputSubFolder is set, so the chosen subfolder can
            // take part in it.
            splitCommandTableModel = FileNameBuilder.AssignOutputPath(queueData, splitCommandTableModel, NumericConstants.GetValue(3208) != 0);
            if (PdfProcessor.HasDigitalSignature(queueData.FilePath))
            {
                File.Copy(queueData.FilePath, splitCommandTableModel.FullOutputPath);
            }
            else
            {
                OutputDispatcher.SaveBarcodedImage(queueData, splitCommandTableModel, barcodes);
                // The parts join into one message naming the output file and its page count;
                // string.Concat on an object array turns the count into text.
                object[] messageParts = new object[NumericConstants.GetValue(3220)];
                messageParts[NumericConstants.GetValue(3224)] = Path.GetFileName(splitCommandTableModel.FullOutputPath);
                messageParts[NumericConstants.GetValue(3228)] = "」に";
                messageParts[NumericConstants.GetValue(3232)] = splitCommandTableModel.PageNumbers.Count;
                messageParts[NumericConstants.GetValue(3236)] = "ページを保存しました。";
                UiProgressReporter.Report(Path.GetFileName(queueData.FilePath), NumericConstants.GetValue(3212), NumericConstants.GetValue(3216), string.Concat(messageParts));
            }
            // One result pairs the naming barcode with the single output path, matching the one
            // file written.
            List<EATuple> results = new List<EATuple>();
            results.Add(new EATuple
            {
                Barcode = customBarcode.BarcodeString,
                FilePath = splitCommandTableModel.FullOutputPath,
                Result = NumericConstants.GetValue(3240) != 0
            });
            DocumentFileOperations.ProcessResults(queueData.ConfigData, queueData.FilePath, results);
            ProcessLog.Write(queueData.ConfigData, string.Concat(new string[]
            {
        "「",
        Path.GetFileName(splitCommandTableModel.FullOutputPath),
        "」に切り出しページを保存 "
            }));
            // Closes with the same log calls as the no-barcode branch, so both outcomes end with
            // the same records.
            Logger2.Info("ファイル処理終了");
            Logger2.LogQueueData(queueData);
        }
    }
}

/*
 * Hands out one input file as whole copies. When barcodes were found, it copies the file to an
 * output path built for each barcode. Otherwise it copies the file to the error path for a missing
 * barcode. FileNameBuilder builds each path, and PowerShellSplitExporter may change the command
 * before the path is final. Each successful copy is recorded through
 * DocumentFileOperations.WriteResultLog, and progress is reported once per copy. The source file
 * is deleted only after its copying succeeded, so a failure leaves the original in place.
 */
using BarcodeOCR.Contracts.Models;
using BarcodeOCR.Contracts.Models.Renaming;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;

namespace BarcodeSplitting
{
    internal static class FileSplitter
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns true on every path, so copy failures show only in the log and in the source file
        /// being kept. An empty barcodes array takes the error branch, and a null one throws at the
        /// Length check.
        /// </summary>
        internal static bool SplitFileByBarcodes(BarcodeOCR.Contracts.Models.QueueData queueData, BarcodeOCR.Contracts.Models.CustomBarcode[] barcodes)
        {
            if (barcodes.Length > 0)
            {
                // Barcodes were found, copy the file to the path of each found barcode
                string fileName = Path.GetFileName(queueData.FilePath);
                UiProgressReporter.Report(fileName, 1, 1, "  File contains multiple different barcodes, copying file to each unique barcode path : " + barcodes.Length);
                bool anyCopyFailed = false;
                foreach (CustomBarcode barcode in barcodes)
                {
                    // Get output information for the specific barcode
                    SplitCommandTableModel command = FileNameBuilder.AssignOutputPath(queueData, new SplitCommandTableModel(barcode.BarcodeString, new List<int>() { 1 }, false), true);
                    // The command is passed by ref, so the script step can replace it, including
                    // the OutputSubFolder and FileNameWithExtension values checked next.
                    PowerShellSplitExporter.RunSubfolderScript(queueData, barcodes, ref command);
                    // Set the full output path
                    if (!(string.IsNullOrEmpty(command.OutputSubFolder) && string.IsNullOrEmpty(command.FileNameWithExtension)))
                    {
                        // Rename according to OutputSubFolder and FileName
                        command.FullOutputPath = FileNameBuilder.AssignOutputPath(queueData, command, true).FullOutputPath;
                        // The path is rebuilt when either the subfolder or the file name is set.
                        // The directory is created here because the rebuilt path can point to a
                        // folder that does not exist yet.
                        Directory.CreateDirectory(Path.GetDirectoryName(command.FullOutputPath));
                    }
                    // Copy the file
                    bool copyFailed = false;
                    try
                    {
                        Logger.Info(" - Copy " + Path.GetFileName(command.FullOutputPath) + "  to add this unique barcode path...");
                        // File.Copy without overwrite throws when the target exists. So if two
                        // barcodes resolve to the same path, the second copy fails and the source
                        // is kept.
                        File.Copy(queueData.FilePath, command.FullOutputPath);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("  Error: " + ex.Message);
                        Logger.Trace("  Error: " + ex);
                        copyFailed = true;
                        anyCopyFailed = true;
                    }

                    if (!copyFailed)
                    {
                        DocumentFileOperations.WriteResultLog(queueData.ConfigData, false, queueData.FilePath, command.FullOutputPath, 0, 0, FileNameBuilder.GetErrorFolderName(command.ErrorReason), barcode.BarcodeString);
                        Logger.Info(" - DONE!!!");
                    }
                    UiProgressReporter.Report("", 1, 0, "");
                }
                // The source is deleted only when no copy failed, which keeps the original if any
                // barcode path could not be written.
                if (!anyCopyFailed)
                {
                    File.Delete(queueData.FilePath);
                }
            }
            else
            {
                // No barcode, the file goes to the error path
                UiProgressReporter.Report(Path.GetFileName(queueData.FilePath), 1, 1, "File does not contains barcode, renaming and copying to error path");
                // The target name comes from the NoBarcodeFound error reason, and the same reason
                // selects the folder name written to the result log below.
                string errorPath = FileNameBuilder.GetErrorOutputPath(queueData, ErrorReason.NoBarcodeFound, null);
                bool copyFailed = false;
                // Copy the file
                try
                {
                    Logger.Info(" - Copy " + Path.GetFileName(errorPath) + "  to error path...");
                    File.Copy(queueData.FilePath, errorPath);
                    // The delete sits inside the try, so if the copy succeeds but the delete
                    // fails, copyFailed is still set and the result log entry is skipped.
                    File.Delete(queueData.FilePath);
                }
                catch (Exception ex)
                {
                    Logger.Error("  Error: " + ex.Message);
                    Logger.Trace("  Error: " + ex);
                    copyFailed = true;
                }

                if (!copyFailed)
                {
                    DocumentFileOperations.WriteResultLog(queueData.ConfigData, false, queueData.FilePath, errorPath, 0, 0, FileNameBuilder.GetErrorFolderName(ErrorReason.NoBarcodeFound), "");
                    Logger.Info(" - DONE!!!");
                    File.Delete(queueData.FilePath);
                }
                UiProgressReporter.Report("", 1, 0, "");
            }
            return true;
        }
    }
}

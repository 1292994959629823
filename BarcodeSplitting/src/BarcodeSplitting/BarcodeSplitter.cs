/*
 * Turns the barcodes found in one scanned file into a table of split instructions, then writes
 * each instruction out as a separate document and records the outcome. The four split methods
 * share one path: handle a file with no barcodes, sort the barcodes, build SplitCommandTableModel
 * entries, drop entries without pages, let an optional IPostSplitTable export loaded through MEF
 * rewrite the table, and then save every entry through FileNameBuilder and OutputDispatcher. Each
 * saved entry also gets an Excel log row and an event attribute. Error entries are saved with
 * SaveImageWithPdfFirst and valid ones with SaveBarcodedImage. The only instance state is
 * _postSplitTable, filled by composition during a call; every method that runs to completion ends
 * with Logger2.RemoveLogger(queue).
 */
using BarcodeOCR.Contracts.Interfaces;
using BarcodeOCR.Contracts.Models;
using BarcodeOCR.Contracts.Models.Renaming;
using BarcodeOCR.Core.Extensions;
using BarcodeOCR.Core.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;

namespace BarcodeSplitting
{
    /// <summary>
    /// The split methods share only _postSplitTable; everything else they use lives in locals or
    /// comes in through the queue, barcode array and page count arguments.
    /// </summary>
    class BarcodeSplitter
    {
        #region --- Fields ---

        /// <summary>
        /// Set by container.ComposeParts(this) from the preprocess directory catalog. AllowDefault
        /// lets composition succeed when there is no matching export, and the null value then means
        /// the split table is used as built.
        /// </summary>
        [Import(typeof(IPostSplitTable), AllowDefault = true)]
        private IPostSplitTable _postSplitTable = null;

        #endregion


        #region --- Methods ---

        /// <summary>
        /// Each barcode starts a document that runs up to the page of the next barcode on a later
        /// page, or to the last page of the file. Pages before the first barcode form one error
        /// document. Folder separator barcodes start no document, but they still end the document
        /// before them, because the next-barcode lookup scans the whole array. No output subfolder
        /// is set here.
        /// </summary>
        internal void SplitByBarcodeSequence(QueueData queue, CustomBarcode[] arrayBarcodes, int pageCount)
        {
            #region No Barcodes Found
            // If there are no barcodes found for the file write to the excel log and move the document to the error folder.
            if (!arrayBarcodes.Any())
            {
                // An empty barcode array is handled before sorting, so the splitting below always
                // has at least one barcode.
                Logger2.Log("No barcodes found.  Moving to output error path.");
                // The whole file becomes one error entry with no barcode text; pageCount 4 gives
                // pages 1, 2, 3, 4.
                List<int> listPages = Enumerable.Range(1, pageCount).ToList();
                SplitCommandTableModel errorModel = new SplitCommandTableModel("", listPages.ToList(), true){ErrorReason = ErrorReason.NoBarcodesFound};
                UiProgressReporter.WriteLineToExcelErrorLog(Path.GetFileName(queue.FilePath), 0, 0, Consts.UNABLE_TO_SPLIT_NO_BARCODE);
                // The output path must be assigned before saving, and before FullOutputPath is
                // read into the event attribute below.
                errorModel = FileNameBuilder.AssignOutputPath(queue, errorModel, false);
                OutputDispatcher.SaveImageWithPdfFirst(queue, errorModel, arrayBarcodes);

                List<EATuple> errorData = new List<EATuple>();
                // Result is the inverse of IsErrorDocument, so this single entry is recorded as a
                // failed result.
                errorData.Add(new EATuple { Barcode = errorModel.BarcodeText, FilePath = errorModel.FullOutputPath, Result = !errorModel.IsErrorDocument });

                DocumentFileOperations.CreateIndividualEventAttributes(queue.ConfigData, queue.FilePath, errorData);
                Logger2.Log(Consts.END_RENAME_BUILDER);
                // RemoveLogger is the last step on this early return as well, matching the end of
                // the normal path.
                Logger2.RemoveLogger(queue);
                // The error document is the whole result, so the splitting below is not run.
                return;
            }
            #endregion

            // Order the barcodes sequentially by page number so they are in the sequence they were found within the document.
            Array.Sort(arrayBarcodes, new BarcodePageSorter());
            // Filled in page order: an optional front error entry first, then one entry per
            // non-separator barcode.
            Collection<SplitCommandTableModel> listSplitModel = new Collection<SplitCommandTableModel>();

            // Loop thru all the found barcodes to determine if they are error documents or not and create related split instructions.
            for (int i = 0; i < arrayBarcodes.Length; i++)
            {
                var barcode = arrayBarcodes[i];
                CustomBarcode nextBarcode = null;
                string subFolder = "";

                // Folder separator barcodes do not start a document of their own.
                if (!string.IsNullOrEmpty(queue.ConfigData.FolderSeperatorBarcodeType) && barcode.SourceInformation.TypeString == queue.ConfigData.FolderSeperatorBarcodeType)
                {
                    continue;
                }

                Logger2.Log(string.Concat(StringTable.ReadString(16862), i, StringTable.ReadString(17004), barcode.BarcodeString, StringTable.ReadString(17033), barcode.Page, StringTable.ReadString(17052), barcode.Type));

                #region Create Barcode Split Information
                // Over the sorted array this returns the first barcode on a later page, so
                // barcodes sharing the current page are passed over. With barcodes on pages 3, 3
                // and 7, both page-3 barcodes get the page-7 barcode as their next one, and both
                // produce pages 3 to 6.
                CustomBarcode followingBarcode = arrayBarcodes.FirstOrDefault(x => x.Page > barcode.Page);
                // Both a later array index and a barcode on a later page are needed; otherwise the
                // barcode is handled as the last document of the file.
                if (arrayBarcodes.Length > i + 1 && followingBarcode != null)
                {
                    nextBarcode = followingBarcode;
                    Logger2.Log(string.Concat(StringTable.ReadString(17075), nextBarcode.BarcodeString, StringTable.ReadString(17033), nextBarcode.Page, StringTable.ReadString(17052), nextBarcode.Type));
                }

                // If this is the first barcode and there are blank pages priors to the barcode it means there is a error at the front of the file.
                // We should create a split instruction for the error pages.
                if (i == 0 && barcode.Page != 1)
                {
                    // A first barcode on page 4 gives error pages 1, 2, 3. This check is tied to
                    // index 0, so it only runs when the first sorted barcode is not a separator.
                    List<int> errorPages = Enumerable.Range(1, barcode.Page - 1).ToList();
                    SplitCommandTableModel errorModel = new SplitCommandTableModel("", errorPages.ToList(), true){ ErrorReason = ErrorReason.BarcodePages};
                    Logger2.Log(string.Concat(StringTable.ReadString(17239), barcode.Page - 1, StringTable.ReadString(17467)));
                    listSplitModel.Add(errorModel);
                }

                if (nextBarcode != null)
                {
                    // The document runs from the barcode page up to the page of the next barcode.
                    List<int> pageNumbers = Enumerable.Range(barcode.Page, nextBarcode.Page - barcode.Page).ToList();
                    // The Range count is the page distance. A barcode on page 3 with the next one
                    // on page 7 gives pages 3, 4, 5, 6, and page 7 starts the following document.
                    SplitCommandTableModel split = new SplitCommandTableModel(barcode.BarcodeString, pageNumbers.ToList(), false){ ErrorReason = ErrorReason.None};
                    split.OutputSubFolder = subFolder;
                    Logger2.Log(string.Concat(StringTable.ReadString(17500), barcode.Page, StringTable.ReadString(17696), nextBarcode.Page - barcode.Page));
                    listSplitModel.Add(split);
                }
                else
                {
                    // The last document runs from the barcode page to the end of the file.
                    int numberOfPages = pageCount + 1 - barcode.Page;
                    // The count is zero only when the barcode page is pageCount + 1; it is raised
                    // to 1 so that single page is kept. A barcode page beyond that makes the count
                    // negative, and Enumerable.Range throws ArgumentOutOfRangeException on a
                    // negative count.
                    if (numberOfPages == 0)
                    {
                        numberOfPages = 1;
                    }
                    // With pageCount 10 and a last barcode on page 8, the count is 10 + 1 - 8 = 3,
                    // giving pages 8, 9, 10.
                    List<int> pageNumbers = Enumerable.Range(barcode.Page, numberOfPages).ToList();
                    SplitCommandTableModel split = new SplitCommandTableModel(barcode.BarcodeString, pageNumbers.ToList(), false){ ErrorReason = ErrorReason.None};
                    split.OutputSubFolder = subFolder;
                    Logger2.Log(string.Concat(StringTable.ReadString(17705), barcode.Page, StringTable.ReadString(17696), pageCount));
                    listSplitModel.Add(split);
                }
                #endregion
            }

            var finalList = listSplitModel.ToList();
            // Entries without pages are dropped before the plug-in sees the table, so none is
            // saved, counted or logged.
            finalList.RemoveAll(m => m.PageNumbers.Count < 1);

            #region class Split Table Event

            // Any exception from building the catalog, composing or running the plug-in is logged
            // and ends the method. In that case nothing is saved, no event attributes are written
            // and RemoveLogger is not called for this file.
            try
            {
                Logger2.Log($"Determining if {Logger2.CONTAINERDIRECTORY} SplitTable.dll exists.");
                CompositionContainer container = new CompositionContainer(new SecureCatalog($"{Logger2.CONTAINERDIRECTORY}{Consts.PREPROCESSDIRECTORY}"));
                Logger2.Log("Composing from catalog.");
                // ComposeParts satisfies the Import on _postSplitTable from the catalog built on
                // the preprocess directory under the container directory.
                container.ComposeParts(this);

                if (_postSplitTable != null)
                {
                    Logger2.Log("Post Split Table Overridden. Change Split Table");
                    // All four arguments are passed by ref, so the plug-in can replace the queue,
                    // the barcode array, the split list or the page count. Everything after this
                    // line uses the replaced values, including the counts, the save loop and the
                    // event attributes.
                    _postSplitTable.ChangeSplitTable(ref queue, ref arrayBarcodes, ref finalList, ref pageCount);
                }
                else
                {
                    Logger2.Log(Consts.POST_SPLIT_METHOD_NOT_EXISTS);
                }
                container.Dispose();
            }
            catch (Exception ex)
            {
                Logger2.Log($"{Consts.POST_SPLIT_TABLE_EXCEPTION}{ex}");
                return;
            }
            #endregion

            // The counts are taken after the plug-in has run, so they reflect any table it
            // changed.
            int countNonErrorSplitModels = finalList.Count(x => !x.IsErrorDocument);

            // Summary row for the source file: the number of error entries followed by the number
            // of valid entries.
            UiProgressReporter.WriteLineToExcelErrorLog(Path.GetFileName(queue.FilePath), 0, 0, $"{finalList.Count(x => x.IsErrorDocument)}{StringTable.ReadString(12900)}{countNonErrorSplitModels}");
            Logger2.Log(StringTable.ReadString(18314));
            for (int i = 0; i < finalList.Count; i++)
            {
                Logger2.Log(string.Concat(StringTable.ReadString(18508), i, StringTable.ReadString(18652)));
                var splitTask = finalList[i];

                // An error entry's earlier reason, such as BarcodePages or one set by the plug-in,
                // is overwritten with IsErrorDocument before its output path is assigned.
                if (splitTask.IsErrorDocument)
                {
                    splitTask.ErrorReason = ErrorReason.IsErrorDocument;
                    // The third argument is true for error entries and false for valid ones in
                    // this loop.
                    SplitCommandTableModel splitTaskErrors = FileNameBuilder.AssignOutputPath(queue, splitTask, true);

                    string file = Path.GetFileName(queue.FilePath);
                    int error = 0;
                    int exceptionThrown = 1;

                    // The row holds the output file name, the entry's page count, its 1-based
                    // position i + 1 and the total number of entries. exceptionThrown is 1 for
                    // error rows and 0 for valid rows.
                    UiProgressReporter.WriteLineToExcelErrorLog(file, error, exceptionThrown, $"{Path.GetFileName(splitTask.FullOutputPath)}{StringTable.ReadString(12900)}{splitTask.PageNumbers.Count}{StringTable.ReadString(12900)}{i + 1}{StringTable.ReadString(12900)}{finalList.Count}");
                    Logger2.Log(Consts.SPLIT_COMMAND);

                    // Both save calls receive the full barcode array, not only the barcodes of
                    // this entry.
                    OutputDispatcher.SaveImageWithPdfFirst(queue, splitTaskErrors, arrayBarcodes);
                }
                else
                {
                    SplitCommandTableModel splitTaskValid = FileNameBuilder.AssignOutputPath(queue, splitTask, false);

                    string file = Path.GetFileName(queue.FilePath);
                    int error = 0;
                    int exceptionThrown = 0;

                    UiProgressReporter.WriteLineToExcelErrorLog(file, error, exceptionThrown, $"{Path.GetFileName(splitTask.FullOutputPath)}{StringTable.ReadString(12900)}{splitTask.PageNumbers.Count}{StringTable.ReadString(12900)}{i + 1}{StringTable.ReadString(12900)}{finalList.Count}");
                    Logger2.Log(StringTable.ReadString(18837));

                    OutputDispatcher.SaveBarcodedImage(queue, splitTaskValid, arrayBarcodes);
                }
            }

            List<EATuple> data = new List<EATuple>();

            // Runs after the save loop, so FullOutputPath is read only after AssignOutputPath has
            // been called for every entry. One tuple is added per final entry, in table order.
            foreach (SplitCommandTableModel eaData in finalList)
            {
                data.Add(new EATuple { Barcode = eaData.BarcodeText, FilePath = eaData.FullOutputPath, Result = !eaData.IsErrorDocument });
            }

            DocumentFileOperations.CreateIndividualEventAttributes(queue.ConfigData, queue.FilePath, data);
            Logger2.Log(Consts.END_RENAME_BUILDER);
            // Every entry has been saved and recorded at this point, so the queue's logger is
            // removed last.
            Logger2.RemoveLogger(queue);
        }

        /// <summary>
        /// Gives each distinct barcode text one document that gathers every run of pages headed by
        /// any occurrence of that text. Repeated barcodes therefore merge sections that are far
        /// apart into one output. Each document gets a subfolder from SubFolderResolver, and the
        /// plug-in is composed only when the preprocess directory exists.
        /// </summary>
        internal void SplitByGroupedBarcodes(QueueData queue, CustomBarcode[] arrayBarcodes, int pageCount)
        {
            #region No Barcodes Found
            // If there are no barcodes found for the file write to the excel log and move the document to the error folder.
            if (!arrayBarcodes.Any())
            {
                // Same no-barcode handling as SplitByBarcodeSequence: one error entry covering
                // pages 1 to pageCount.
                List<int> listPages = Enumerable.Range(1, pageCount).ToList();
                SplitCommandTableModel errorModel = new SplitCommandTableModel("", listPages.ToList(), true){ErrorReason = ErrorReason.NoBarcodesFound};
                UiProgressReporter.WriteLineToExcelErrorLog(Path.GetFileName(queue.FilePath), 0, 0, Consts.UNABLE_TO_SPLIT_NO_BARCODE);
                errorModel = FileNameBuilder.AssignOutputPath(queue, errorModel, false);
                OutputDispatcher.SaveImageWithPdfFirst(queue, errorModel, arrayBarcodes);

                List<EATuple> errorData = new List<EATuple>();
                errorData.Add(new EATuple { Barcode = errorModel.BarcodeText, FilePath = errorModel.FullOutputPath, Result = !errorModel.IsErrorDocument });

                DocumentFileOperations.CreateIndividualEventAttributes(queue.ConfigData, queue.FilePath, errorData);
                Logger2.Log(Consts.END_RENAME_BUILDER);
                Logger2.RemoveLogger(queue);
                // The error document is the whole result, so the splitting below is not run.
                return;
            }
            #endregion

            // Order the barcodes sequentially by page number so they are in the sequence they were found within the document.
            Array.Sort(arrayBarcodes, new BarcodePageSorter());
            Collection<SplitCommandTableModel> listSplitModel = new Collection<SplitCommandTableModel>();

            // GroupBy keeps groups in order of first appearance, so after the sort each distinct
            // BarcodeString is represented by its earliest barcode. The loop index i counts
            // distinct texts, not barcodes.
            var groupBarcodes = arrayBarcodes.GroupBy(m => m.BarcodeString).Select(x => x.First()).ToList();

            // Loop thru all the distinct barcodes to determine if they are error documents or not and create related split instructions.
            for (int i = 0; i < groupBarcodes.Count; i++)
            {
                var barcode = groupBarcodes[i];

                // Get the folder name from the barcode.
                string folder = SubFolderResolver.GetFolderNameFromBarcodes(arrayBarcodes, barcode.Page, queue.ConfigData.FolderSeperatorBarcodeType);
                // Separator texts get no document. GetpageNumbers still stops runs at any later
                // barcode, so the pages from a separator up to the next barcode end up in no
                // document from this method.
                if (!string.IsNullOrEmpty(queue.ConfigData.FolderSeperatorBarcodeType) && barcode.SourceInformation.TypeString == queue.ConfigData.FolderSeperatorBarcodeType)
                {
                    continue;
                }

                #region Create Barcode Split Information
                // If this is the first barcode and there are blank pages priors to the barcode it means there is a error at the front of the file.
                // We should create a split instruction for the error pages.
                if (i == 0 && barcode.Page != 1)
                {
                    // As in the sequence split, a first barcode on page 4 gives the front error
                    // pages 1, 2, 3.
                    List<int> errorPages = Enumerable.Range(1, barcode.Page - 1).ToList();
                    SplitCommandTableModel errorModel = new SplitCommandTableModel("", errorPages.ToList(), true){ ErrorReason = ErrorReason.BarcodePages};
                    Logger2.Log(string.Concat(StringTable.ReadString(19017), barcode.Page - 1, StringTable.ReadString(17467)));
                    listSplitModel.Add(errorModel);
                }

                // Create the split information for the barcode document.
                var split = new SplitCommandTableModel();

                // pageCount + 1 is passed as an exclusive end, so a last run starting on page 8 in
                // a 10-page file covers pages 8, 9, 10.
                var pageNumbers = GetpageNumbers(barcode, arrayBarcodes, pageCount + 1);

                split.BarcodeText = barcode.BarcodeString;
                split.IsErrorDocument = false;
                split.OutputSubFolder = folder;
                // Runs are appended in the page order of the occurrences. Two occurrences of the
                // same text on one page add that run twice.
                split.PageNumbers.AddRange(pageNumbers);

                listSplitModel.Add(split);
                #endregion
            }

            var finalList = listSplitModel.ToList();
            // A null barcode or an empty run set leaves PageNumbers empty, and such entries are
            // dropped here.
            finalList.RemoveAll(m => m.PageNumbers.Count < 1);

            #region class Split Table Event

            try
            {
                Logger2.Log($"Determining if {Logger2.CONTAINERDIRECTORY} SplitTable.dll exists.");

                string path = $"{Logger2.CONTAINERDIRECTORY}{Consts.PREPROCESSDIRECTORY}";
                // When the preprocess directory is missing, composition and the plug-in are
                // skipped and nothing is logged about it; the table is used as built.
                if (Directory.Exists(path))
                {
                    CompositionContainer container = new CompositionContainer(new SecureCatalog($"{Logger2.CONTAINERDIRECTORY}{Consts.PREPROCESSDIRECTORY}"));
                    Logger2.Log("Composing from catalog.");
                    container.ComposeParts(this);

                    if (_postSplitTable != null)
                    {
                        Logger2.Log("Post Split Table Overridden. Change Split Table");
                        // The ref arguments let the plug-in replace the table, the barcodes, the
                        // queue or the page count for all the steps that follow.
                        _postSplitTable.ChangeSplitTable(ref queue, ref arrayBarcodes, ref finalList, ref pageCount);
                    }
                    else
                    {
                        Logger2.Log(Consts.POST_SPLIT_METHOD_NOT_EXISTS);
                    }
                    container.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger2.Log($"{Consts.POST_SPLIT_TABLE_EXCEPTION}{ex}");
                // Returning here skips saving, the event attributes and RemoveLogger for this
                // file.
                return;
            }
            #endregion

            int countNonErrorSplitModels = finalList.Count(x => !x.IsErrorDocument);

            // Counts are taken from the table as the plug-in left it.
            UiProgressReporter.WriteLineToExcelErrorLog(Path.GetFileName(queue.FilePath), 0, 0, $"{finalList.Count(x => x.IsErrorDocument)}{StringTable.ReadString(12900)}{countNonErrorSplitModels}");
            Logger2.Log(StringTable.ReadString(19478));
            for (int i = 0; i < finalList.Count; i++)
            {
                var splitTask = finalList[i];
                Logger2.Log(string.Concat(StringTable.ReadString(19696), i, StringTable.ReadString(18652)));

                if (splitTask.IsErrorDocument)
                {
                    // The error reason is replaced before the output path is chosen, as in the
                    // other split methods.
                    splitTask.ErrorReason = ErrorReason.IsErrorDocument;
                    SplitCommandTableModel splitTaskErrors = FileNameBuilder.AssignOutputPath(queue, splitTask, true);

                    string file = Path.GetFileName(queue.FilePath);
                    int error = 0;
                    int exceptionThrown = 1;

                    UiProgressReporter.WriteLineToExcelErrorLog(file, error, exceptionThrown, $"{Path.GetFileName(splitTask.FullOutputPath)}{StringTable.ReadString(12900)}{splitTask.PageNumbers.Count}{StringTable.ReadString(12900)}{i + 1}{StringTable.ReadString(12900)}{finalList.Count}");

                    OutputDispatcher.SaveImageWithPdfFirst(queue, splitTaskErrors, arrayBarcodes);
                }
                else
                {
                    SplitCommandTableModel splitTaskValid = FileNameBuilder.AssignOutputPath(queue, splitTask, false);

                    string file = Path.GetFileName(queue.FilePath);
                    int error = 0;
                    int exceptionThrown = 0;

                    // Row layout matches the error branch; only exceptionThrown differs, 0 here.
                    UiProgressReporter.WriteLineToExcelErrorLog(file, error, exceptionThrown, $"{Path.GetFileName(splitTask.FullOutputPath)}{StringTable.ReadString(12900)}{splitTask.PageNumbers.Count}{StringTable.ReadString(12900)}{i + 1}{StringTable.ReadString(12900)}{finalList.Count}");

                    OutputDispatcher.SaveBarcodedImage(queue, splitTaskValid, arrayBarcodes);
                }
            }

            List<EATuple> data = new List<EATuple>();

            foreach (SplitCommandTableModel eaData in finalList)
            {
                data.Add(new EATuple { Barcode = eaData.BarcodeText, FilePath = eaData.FullOutputPath, Result = !eaData.IsErrorDocument });
            }

            // One tuple per saved entry, with Result false for error entries.
            DocumentFileOperations.CreateIndividualEventAttributes(queue.ConfigData, queue.FilePath, data);
            Logger2.Log(Consts.END_RENAME_BUILDER);
            Logger2.RemoveLogger(queue);
        }
        #endregion

        #region --- Private Methods ---

        /// <summary>
        /// Gets the page numbers of every occurrence of the barcode, each running up to the following barcode or the document's end.
        /// </summary>
        /// <param name="barcode"></param>
        /// <param name="arrayBarcodes"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        private static List<int> GetpageNumbers(CustomBarcode barcode, CustomBarcode[] arrayBarcodes, int pageCount)
        {
            List<int> pageNumbers = new List<int>();
            // A null barcode gives an empty list, and the caller's RemoveAll then drops the entry.
            if (barcode == null)
                return new List<int>();

            // Every occurrence of the same text adds a run. With 11 passed for a 10-page file, and
            // A on page 1, B on page 4 and A on page 6, A gets pages 1, 2, 3, 6, 7, 8, 9, 10 and B
            // gets pages 4, 5.
            foreach (CustomBarcode currentBarcode in arrayBarcodes.Where(x => x.BarcodeString == barcode.BarcodeString).ToList())
            {
                // Set the next barcode as the first one found after the current barcode's page.
                CustomBarcode nextBarcode = arrayBarcodes.FirstOrDefault(x => x.Page > currentBarcode.Page);

                // The lastpage will be the page where the next barcode starts or the document's ending page number.
                int lastPage = nextBarcode == null ? pageCount : nextBarcode.Page;

                // Determine the counts of pages between the barcode and the last page.
                int numberOfPages = lastPage - currentBarcode.Page;

                #region NumberOfPages
                // If no pages lie between them simply add the last page number.
                if (numberOfPages == 0 || numberOfPages < 1)
                {
                    // Reached only when no later barcode exists and the barcode lies on or past
                    // the passed end. For example, a barcode on page 11 with 11 passed adds page
                    // 11 alone.
                    pageNumbers.Add(lastPage);
                }
                else
                {
                    // Otherwise add all the pages from the barcode page up to the last page calculated above.
                    pageNumbers.AddRange(Enumerable
                        .Range(currentBarcode.Page, numberOfPages)
                        .ToList());
                }
                #endregion
            }
            // The list is not sorted or de-duplicated beyond the order in which the occurrences
            // were visited.
            return pageNumbers;
        }

        /// <summary>
        /// Split method when Folder Seperator is enabled; pages not claimed by any barcode become error documents.
        /// </summary>
        /// <param name="queue"></param>
        /// <param name="arrayBarcodes"></param>
        /// <param name="pageCount"></param>
        internal void SplitByMissingPages(QueueData queue, CustomBarcode[] arrayBarcodes, int pageCount)
        {
            #region No Barcodes Found
            // If there are no barcodes found for the file write to the excel log and move the document to the error folder.
            if (!arrayBarcodes.Any())
            {
                // Same no-barcode handling as the other methods: the whole file becomes one error
                // entry.
                var listPages = Enumerable.Range(1, pageCount).ToList();
                SplitCommandTableModel errorModel = new SplitCommandTableModel("", listPages.ToList(), true){ ErrorReason = ErrorReason.NoBarcodesFound};
                UiProgressReporter.WriteLineToExcelErrorLog(Path.GetFileName(queue.FilePath), 0, 0, Consts.UNABLE_TO_SPLIT_NO_BARCODE);
                errorModel = FileNameBuilder.AssignOutputPath(queue, errorModel, false);
                OutputDispatcher.SaveImageWithPdfFirst(queue, errorModel, arrayBarcodes);


                List<EATuple> data = new List<EATuple>();
                data.Add(new EATuple { Barcode = errorModel.BarcodeText, FilePath = errorModel.FullOutputPath, Result = !errorModel.IsErrorDocument });
                DocumentFileOperations.CreateIndividualEventAttributes(queue.ConfigData, queue.FilePath, data);
                Logger2.Log(Consts.END_RENAME_BUILDER);
                Logger2.RemoveLogger(queue);
                return;
            }
            #endregion

            // Order the barcodes sequentially by page number so they are in the sequence they were found within the document.
            Array.Sort(arrayBarcodes, new BarcodePageSorter());
            Collection<SplitCommandTableModel> listSplitModel = new Collection<SplitCommandTableModel>();

            #region Custom Split Determination
            var barcodeslist = arrayBarcodes.ToList();
            // Distinct texts in order of first appearance, the same grouping as in
            // SplitByGroupedBarcodes.
            var groupBarcodes = barcodeslist.GroupBy(m => m.BarcodeString).Select(x => x.First()).ToList();
            Logger2.Log("########################################## final split table calc");
            foreach (var barcode in groupBarcodes)
            {

                // Get the folder name from the barcode.
                string folder = SubFolderResolver.GetFolderNameFromBarcodes(arrayBarcodes, barcode.Page, queue.ConfigData.FolderSeperatorBarcodeType);
                if (!string.IsNullOrEmpty(queue.ConfigData.FolderSeperatorBarcodeType) && barcode.SourceInformation.TypeString == queue.ConfigData.FolderSeperatorBarcodeType)
                {
                    continue;
                }

                // Only the pages the barcodes sit on are claimed. A text found on pages 1 and 2
                // claims exactly those two pages, whatever follows them.
                var selectBarcodes = arrayBarcodes
                            .Where(item => item.BarcodeString == barcode.BarcodeString)
                            .Select(item => item.Page)
                            .ToList();


                var barcodetoCreateSplit = new SplitCommandTableModel() { BarcodeText = barcode.BarcodeString, IsErrorDocument = false };
                barcodetoCreateSplit.PageNumbers.AddRange(selectBarcodes);

                barcodetoCreateSplit.OutputSubFolder = folder;
                listSplitModel.Add(barcodetoCreateSplit);
                Logger2.Log($"{StringTable.ReadString(20040)}{barcode.BarcodeString} : {string.Join(" , ", selectBarcodes)}");
            }
            // allSplitPages may repeat pages. Except returns distinct values, so each unclaimed
            // page from 1 to pageCount appears once. A separator barcode's page counts as
            // unclaimed unless another barcode shares that page.
            var allSplitPages = listSplitModel.SelectMany(x => x.PageNumbers).ToList();
            // With pageCount 6, A on pages 1 and 2 and B on page 4, the unclaimed pages are 3, 5
            // and 6.
            var notIncludedPages = Enumerable.Range(1, pageCount).ToList().Except(allSplitPages).ToList();
            Logger2.Log($"{StringTable.ReadString(20260)}{string.Join(" , ", notIncludedPages)}");

            Logger2.Log("final split table calc completed");
            // The predicate x + 1 == y holds for consecutive page numbers such as 5 and 6, but not
            // for 3 and 5. Each group yielded becomes one error document.
            foreach (var group in notIncludedPages.OrderBy(x => x).GroupAdjacentBy((x, y) => x + 1 == y))
            {
                // Error entries are appended after all barcode entries, so the table lists barcode
                // documents first. Pages before the first barcode are covered here rather than by
                // a separate front check.
                var nonIncluded = new SplitCommandTableModel() { BarcodeText = "", IsErrorDocument = true, ErrorReason = ErrorReason.BarcodePages };
                nonIncluded.PageNumbers.AddRange(group);
                listSplitModel.Add(nonIncluded);
                Logger2.Log($"{StringTable.ReadString(20634)}{string.Join(" , ", nonIncluded.PageNumbers)}");
            }

            var finalList = listSplitModel.ToList();
            #endregion

            finalList.RemoveAll(m => m.PageNumbers.Count < 1);

            #region class Split Table Event

            try
            {
                // The plug-in is composed only when the preprocess directory exists; otherwise the
                // table is used as built.
                if (Directory.Exists($"{Logger2.CONTAINERDIRECTORY}{Consts.PREPROCESSDIRECTORY}"))
                {
                    Logger2.Log($"Determining if {Logger2.CONTAINERDIRECTORY} SplitTable.dll exists.");
                    CompositionContainer container = new CompositionContainer(new SecureCatalog($"{Logger2.CONTAINERDIRECTORY}{Consts.PREPROCESSDIRECTORY}"));
                    Logger2.Log("Composing from catalog.");
                    container.ComposeParts(this);

                    if (_postSplitTable != null)
                    {
                        Logger2.Log("Post Split Table Overridden. Change Split Table");
                        // Values the plug-in replaces through ref are used by the counting, saving
                        // and event attribute steps below.
                        _postSplitTable.ChangeSplitTable(ref queue, ref arrayBarcodes, ref finalList, ref pageCount);
                    }
                    else
                    {
                        Logger2.Log(Consts.POST_SPLIT_METHOD_NOT_EXISTS);
                    }
                    container.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger2.Log($"{Consts.POST_SPLIT_TABLE_EXCEPTION}{ex}");
                // An exception ends the method before anything is saved or recorded.
                return;
            }

            #endregion

            int countNonErrorSplitModels = finalList.Count(x => !x.IsErrorDocument);

            UiProgressReporter.WriteLineToExcelErrorLog(Path.GetFileName(queue.FilePath), 0, 0, $"{finalList.Count(x => x.IsErrorDocument)}{StringTable.ReadString(12900)}{countNonErrorSplitModels}");
            for (int i = 0; i < finalList.Count; i++)
            {
                var splitTask = finalList[i];
                // Logged before the error branch, so an error entry shows the reason from the
                // table before it is replaced with IsErrorDocument.
                Logger2.Log(string.Concat(StringTable.ReadString(20824), splitTask.BarcodeText, StringTable.ReadString(20861), splitTask.ErrorReason, StringTable.ReadString(20868), string.Join(" , ", splitTask.PageNumbers)));
                if (splitTask.IsErrorDocument)
                {
                    splitTask.ErrorReason = ErrorReason.IsErrorDocument;
                    SplitCommandTableModel splitTaskErrors = FileNameBuilder.AssignOutputPath(queue, splitTask, true);

                    string file = Path.GetFileName(queue.FilePath);
                    int error = 0;
                    int exceptionThrown = 1;

                    UiProgressReporter.WriteLineToExcelErrorLog(file, error, exceptionThrown, $"{Path.GetFileName(splitTask.FullOutputPath)}{StringTable.ReadString(12900)}{splitTask.PageNumbers.Count}{StringTable.ReadString(12900)}{i + 1}{StringTable.ReadString(12900)}{finalList.Count}");
                    OutputDispatcher.SaveImageWithPdfFirst(queue, splitTaskErrors, arrayBarcodes);
                }
                else
                {
                    // Valid entries are named with false and saved with SaveBarcodedImage, and
                    // they go to the subfolder resolved for their barcode.
                    SplitCommandTableModel splitTaskValid = FileNameBuilder.AssignOutputPath(queue, splitTask, false);
                    string file = Path.GetFileName(queue.FilePath);
                    int error = 0;
                    int exceptionThrown = 0;

                    UiProgressReporter.WriteLineToExcelErrorLog(file, error, exceptionThrown, $"{Path.GetFileName(splitTask.FullOutputPath)}{StringTable.ReadString(12900)}{splitTask.PageNumbers.Count}{StringTable.ReadString(12900)}{i + 1}{StringTable.ReadString(12900)}{finalList.Count}");

                    OutputDispatcher.SaveBarcodedImage(queue, splitTaskValid, arrayBarcodes);
                }
            }

            // The event attributes are built inline with the same content as in the other methods:
            // one tuple per entry, and Result is true only for valid entries.
            DocumentFileOperations.CreateIndividualEventAttributes(queue.ConfigData, queue.FilePath, finalList.Select(x => new EATuple { Barcode = x.BarcodeText, FilePath = x.FullOutputPath, Result = !x.IsErrorDocument }).ToList());
            Logger2.Log(Consts.END_RENAME_BUILDER);
            Logger2.RemoveLogger(queue);
        }

        /// <summary>
        /// Gets the pages that are between the barcodes.
        /// </summary>
        /// <param name="subOutputPage"></param>
        /// <param name="arrayBarcodes"></param>
        /// <returns></returns>
        private static int GetPagesBetween(int subOutputPage, List<int> arrayBarcodes)
        {
            // Scans the list from index subOutputPage and stops where neighbouring values are no
            // longer consecutive. Reaching the last pair returns the list count.
            for (int k = subOutputPage; k <= arrayBarcodes.Count; k++)
            {
                if (k + 1 >= arrayBarcodes.Count)
                {
                    return arrayBarcodes.Count;
                }
                else if (arrayBarcodes[k] + 1 != arrayBarcodes[k + 1])
                {
                        return k + subOutputPage;
                }
            }
            // Reached only when subOutputPage is greater than the list count, so the loop body
            // never runs.
            return -1;
        }

        #endregion

        #region --- ProcessRenamingWithAdjust ---
        /// <summary>
        /// Treats each barcode page as a separator sheet. A document is made of the pages strictly
        /// between one barcode and the next, and the last barcode's document runs to the end of the
        /// file. Unlike the other methods, folder separator barcodes are not skipped and no
        /// subfolder is set. The next barcode is simply the following array entry, even when it is
        /// on the same page.
        /// </summary>
        internal void SplitByPageGaps(QueueData queue, CustomBarcode[] arrayBarcodes, int pageCount)
        {
            #region No Barcodes Found
            // If there are no barcodes found for the file write to the excel log and move the document to the error folder.
            if (!arrayBarcodes.Any())
            {
                var listPages = Enumerable.Range(1, pageCount).ToList();
                SplitCommandTableModel errorModel = new SplitCommandTableModel("", listPages.ToList(), true){ ErrorReason = ErrorReason.NoBarcodesFound};
                UiProgressReporter.WriteLineToExcelErrorLog(Path.GetFileName(queue.FilePath), 0, 0, Consts.UNABLE_TO_SPLIT_NO_BARCODE);
                errorModel = FileNameBuilder.AssignOutputPath(queue, errorModel, false);
                OutputDispatcher.SaveImageWithPdfFirst(queue, errorModel, arrayBarcodes);

                List<EATuple> errorData = new List<EATuple>();
                errorData.Add(new EATuple { Barcode = errorModel.BarcodeText, FilePath = errorModel.FullOutputPath, Result = !errorModel.IsErrorDocument });
                DocumentFileOperations.CreateIndividualEventAttributes(queue.ConfigData, queue.FilePath, errorData);
                Logger2.Log(Consts.END_RENAME_BUILDER);
                Logger2.RemoveLogger(queue);
                // The error document is the whole result, so the splitting below is not run.
                return;
            }
            #endregion

            // Order the barcodes sequentially by page number so they are in the sequence they were found within the document.
            Array.Sort(arrayBarcodes, new BarcodePageSorter());
            Collection<SplitCommandTableModel> listSplitModel = new Collection<SplitCommandTableModel>();



            // Loop thru all the found barcodes to determine if they are error documents or not and create related split instructions.
            for (int i = 0; i < arrayBarcodes.Length; i++)
            {
                var barcode = arrayBarcodes[i];
                CustomBarcode nextBarcode = null;
                if (arrayBarcodes.Length > i + 1)
                {
                    // The next barcode is taken by index, so a barcode sharing this page becomes
                    // the next one and leaves this barcode's document empty.
                    nextBarcode = arrayBarcodes[i + 1];
                }

                #region Error Pages Determination
                // If this is the first barcode and there are blank pages priors to the barcode it means there is a error at the front of the file.
                // We should create a split instruction for the error pages.
                if (i == 0 && barcode.Page != 0)
                {
                    // A first barcode on page 1 gives an empty list, which RemoveAll drops later.
                    // The != 0 test keeps a page-0 barcode from reaching Enumerable.Range with a
                    // count of -1, which would throw.
                    List<int> errorPages = Enumerable.Range(1, barcode.Page - 1).ToList();

                    SplitCommandTableModel errorModel = new SplitCommandTableModel("", errorPages.ToList(), true)
                    {
                        ErrorReason = ErrorReason.BarcodePages
                    };

                    listSplitModel.Add(errorModel);
                }
                #endregion

                #region Create Barcode Split Information

                // The barcode page itself is a separator; the document is made of the pages after it.
                if (nextBarcode != null)
                {
                    // A barcode on page 2 with the next on page 5 gives 5 - 2 - 1 = 2 pages, 3 and
                    // 4. The barcode pages themselves belong to no document.
                    int pagesBetween = nextBarcode.Page - barcode.Page - 1;
                    // Two barcodes on one page give -1, which is clamped to 0 so Range does not
                    // throw; the empty entry is removed after the loop.
                    if (pagesBetween < 0)
                    {
                        pagesBetween = 0;
                    }
                    var pageNumbers = Enumerable
                        .Range(barcode.Page + 1, pagesBetween)
                        .ToList();
                    SplitCommandTableModel split = new SplitCommandTableModel(barcode.BarcodeString, pageNumbers.ToList(), false) { ErrorReason = ErrorReason.None };
                    listSplitModel.Add(split);
                }
                else
                {
                    // last barcode
                    int pagesBetween = pageCount - (barcode.Page + 1);
                    // The logged value is one less than the number of pages taken below.
                    Logger2.Log(string.Concat(StringTable.ReadString(20875), barcode.Page, StringTable.ReadString(21019), pagesBetween));
                    // The count pagesBetween + 1 equals pageCount - barcode.Page. With 10 pages
                    // and a last barcode on page 7, the pages are 8, 9, 10. A last barcode on the
                    // final page gives an empty list, and one beyond it gives a negative count,
                    // which Enumerable.Range rejects.
                    var pageNumbers = Enumerable
                        .Range(barcode.Page + 1, pagesBetween + 1)
                        .ToList();
                    SplitCommandTableModel split = new SplitCommandTableModel(barcode.BarcodeString, pageNumbers.ToList(), false) { ErrorReason = ErrorReason.None };
                    listSplitModel.Add(split);
                }

                #endregion
            }

            var finalList = listSplitModel.ToList();
            // This removes the empty entries left by a first barcode on page 1 and by barcodes
            // that share a page.
            finalList.RemoveAll(m => m.PageNumbers.Count < 1);

            #region class Split Table Event

            // Unlike the grouped and missing-page methods, no directory check comes before
            // building the catalog; any exception is logged and ends the method.
            try
            {
                Logger2.Log($"Determining if {Logger2.CONTAINERDIRECTORY} SplitTable.dll exists.");
                CompositionContainer container = new CompositionContainer(new SecureCatalog($"{Logger2.CONTAINERDIRECTORY}{Consts.PREPROCESSDIRECTORY}"));
                Logger2.Log("Composing from catalog.");
                container.ComposeParts(this);

                if (_postSplitTable != null)
                {
                    Logger2.Log("Post Split Table Overridden. Change Split Table");
                    // The ref arguments let the plug-in replace the table, the barcodes, the queue
                    // or the page count for the save loop below.
                    _postSplitTable.ChangeSplitTable(ref queue, ref arrayBarcodes, ref finalList, ref pageCount);
                }
                else
                {
                    Logger2.Log(Consts.POST_SPLIT_METHOD_NOT_EXISTS);
                }
                container.Dispose();
            }
            catch (Exception ex)
            {
                Logger2.Log($"{Consts.POST_SPLIT_TABLE_EXCEPTION}{ex}");
                return;
            }
            #endregion

            int countNonErrorSplitModels = finalList.Count(m => !m.IsErrorDocument);

            UiProgressReporter.WriteLineToExcelErrorLog(Path.GetFileName(queue.FilePath), 0, 0, $"{finalList.Count(m => m.IsErrorDocument)}{StringTable.ReadString(12900)}{countNonErrorSplitModels}");

            for (int i = 0; i < finalList.Count; i++)
            {
                var splitTask = finalList[i];
                if (splitTask.IsErrorDocument)
                {
                    // The error reason is overwritten before naming, so the saved entry carries
                    // IsErrorDocument rather than BarcodePages.
                    splitTask.ErrorReason = ErrorReason.IsErrorDocument;
                    SplitCommandTableModel splitTaskErrors = FileNameBuilder.AssignOutputPath(queue, splitTask, true);

                    string file = Path.GetFileName(queue.FilePath);
                    int error = 0;
                    int exceptionThrown = 1;

                    UiProgressReporter.WriteLineToExcelErrorLog(file, error, exceptionThrown, $"{Path.GetFileName(splitTask.FullOutputPath)}{StringTable.ReadString(12900)}{splitTask.PageNumbers.Count}{StringTable.ReadString(12900)}{i + 1}{StringTable.ReadString(12900)}{finalList.Count}");
                    OutputDispatcher.SaveImageWithPdfFirst(queue, splitTaskErrors, arrayBarcodes);
                }
                else
                {
                    SplitCommandTableModel splitTaskValid = FileNameBuilder.AssignOutputPath(queue, splitTask, false);

                    string file = Path.GetFileName(queue.FilePath);
                    int error = 0;
                    int exceptionThrown = 0;

                    UiProgressReporter.WriteLineToExcelErrorLog(file, error, exceptionThrown, $"{Path.GetFileName(splitTask.FullOutputPath)}{StringTable.ReadString(12900)}{splitTask.PageNumbers.Count}{StringTable.ReadString(12900)}{i + 1}{StringTable.ReadString(12900)}{finalList.Count}");
                    // Valid entries have no OutputSubFolder set by this method.
                    OutputDispatcher.SaveBarcodedImage(queue, splitTaskValid, arrayBarcodes);
                }
            }

            List<EATuple> data = new List<EATuple>();

            foreach (SplitCommandTableModel eaData in finalList)
            {
                data.Add(new EATuple { Barcode = eaData.BarcodeText, FilePath = eaData.FullOutputPath, Result = !eaData.IsErrorDocument });
            }

            // Written after all entries are saved, with one tuple per entry in table order.
            DocumentFileOperations.CreateIndividualEventAttributes(queue.ConfigData, queue.FilePath, data);
            Logger2.Log(Consts.END_RENAME_BUILDER);
            Logger2.RemoveLogger(queue);
        }
        #endregion

    }
}

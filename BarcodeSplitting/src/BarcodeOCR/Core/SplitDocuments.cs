/*
 * Watches configured folders for incoming scan files, queues them, and processes one file at a
 * time: it reads barcodes and hands the file to a splitter chosen by configuration flags.
 * InitSplitDirectoriesFsw builds the shared priority queue, the folder watchers and two timers.
 * Watcher Created and Renamed events add files to the queue under a Monitor lock on it. A 2-second
 * timer takes the next item, filters it and calls ProcessFile while a per-file hang timer runs.
 * When nothing is queued, that timer checks the watched folders at most every five minutes and
 * rebuilds everything on failure. Watcher errors block in a retry loop that recreates the watcher,
 * while a hang or lost write access ends in a service restart or process exit.
 */
using BarcodeOCR.Core.Collection;
using BarcodeOCR.Contracts.Configuration;
using BarcodeOCR.Contracts.Models;
using BarcodeSplitting;
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Collections.Generic;
using Vintasoft.Imaging;

namespace BarcodeOCR.Core
{
    public partial class SplitDocuments
    {
        #region Private fields

        /// <summary>
        /// Set while the 2-second timer handles one item, so that later ticks return early. The
        /// tick's finally block clears it, and several early exits of ProcessFile clear it
        /// themselves.
        /// </summary>
        private bool _isProcessing;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared between watcher event threads and the 2-second timer, and both enqueue under a
        /// Monitor lock on this object. Every call to InitSplitDirectoriesFsw replaces it with a
        /// new instance.
        /// </summary>
        private PriorityQueue<QueueData> _splitDocumentsQueue;
        /// <summary>
        /// Starts at once and fires every second, pushing the current queue length to the UI.
        /// </summary>
        private System.Threading.Timer sendQueueLengthToUiTimer;
        /// <summary>
        /// Counts ticks skipped because a file is still being processed; it is reset to zero each
        /// time it reaches 30.
        /// </summary>
        private int isProcessingCounter;

        #endregion Private fields

        /// <summary>
        /// Ignores its timer state and sends only the current queue count, with an empty filename.
        /// </summary>
        private void SendCurrentFileQueueLengthToUi(object timerState)
        {
            UiProgressReporter.SendCurrentFilename("", -1, 0, _splitDocumentsQueue.Count.ToString());
        }

        /// <summary>
        /// Drives the processing loop every 2 seconds; reinitialisation disposes it and creates a
        /// new one.
        /// </summary>
        private System.Timers.Timer _splitDocumentsTimer;
        /// <summary>
        /// Holds the active watchers so they can be disposed on reinitialisation; every change to
        /// the list is made while holding a lock on it.
        /// </summary>
        private readonly List<WatcherFolder> _watchers = new List<WatcherFolder>();
        /// <summary>
        /// Per-file time limit, created just before a file is processed and stopped and disposed in
        /// the tick's finally block.
        /// </summary>
        private HangTimer _isServiceHangedTimer;
        /// <summary>
        /// Time of the last network folder check or re-enqueue; an idle tick only checks the
        /// folders once five minutes have passed since this value.
        /// </summary>
        private DateTime _lastCheckForAvailableNetworkFolders;

        #region Handling of Split Documents from Scanning solutions

        /// <summary>
        /// Builds the whole processing state from the current configuration. It is called from the
        /// idle network check after a failed check, and from a Created event without a sender. The
        /// old timers and watchers go first. The queue is then recreated so existing files can be
        /// scanned into it, and the processing timer only starts after every watcher folder has
        /// been scanned.
        /// </summary>
        public void InitSplitDirectoriesFsw()
        {
            // A reinitialisation replaces the timers and watchers of the one before, so they are
            // stopped first.
            _splitDocumentsTimer?.Dispose();
            sendQueueLengthToUiTimer?.Dispose();
            // Every watcher is disposed and removed before new ones are made, so the old set stops
            // raising events into the handlers.
            lock (_watchers)
            {
                _watchers.ForEach(watcher => watcher.Dispose());
                _watchers.Clear();
            }
            // A fresh queue drops any entries left from before; files still lying in the watcher
            // folders are queued again by the scan further down.
            _splitDocumentsQueue = new PriorityQueue<QueueData>();
            DocumentFileOperations.BarCodeReaderStatus = new List<string>();
            Logger.Debug("Reading Global Settings ...");
            AppSettings.readGlobalSettings();

            UiStatusState timerState = new UiStatusState { Counter = 0 };
            // Due time 0 and period 1000 ms: the first report goes out at once, then about once a
            // second.
            this.sendQueueLengthToUiTimer = new System.Threading.Timer(new TimerCallback(SendCurrentFileQueueLengthToUi),
                       timerState, 0, 1000);

            Logger.Debug("Delete old temp folders from Temp ...");
            // Only top-level directories in the system temp path whose names start with 'BOCR.'
            // are removed, each with all its contents.
            string[] barcodeOcrDirectories = Directory.GetDirectories(Path.GetTempPath(), "BOCR.*", SearchOption.TopDirectoryOnly);
            Logger.Trace(" Folders found: " + barcodeOcrDirectories.Count());
            foreach (string barcodeOcrTempDir in barcodeOcrDirectories)
            {
                try
                {
                    Directory.Delete(barcodeOcrTempDir, true);
                } catch (Exception)
                {
                    // not delete this tmp dir -> somebody else might operate with files in this dir
                }
            }

            // validate the configuration of the files and directories
            Logger.Debug("Initialize Folders ...");
            // A configuration gets no watchers and no scan of existing files when it is disabled,
            // has no watcher folders, or has an error or destination folder without write access.
            foreach (ConfigurationData config in AppConfig.ConfigDataList)
            {
                if (config.Disabled)
                {
                    Logger.Warn("Configuration '" + config.ConfigurationName + "' is disabled.");
                    continue;
                }

                // Create FSWs for each configured watcher directory
                if (config.WatcherFolderPath == null || config.WatcherFolderPath.Count <= 0)
                {
                    Logger.Warn("No Watcher Folder for Configuration " + config.ConfigurationName + " configurated");
                    // Besides the log warning, the missing watcher path list is reported through
                    // the error notification of that configuration.
                    ProcessLog.ErrorNotification(config, "", "There is no watcher folder path configured for configuration: " + config.ConfigurationName);
                    continue;
                }

                // Sized to the number of configured paths. A slot stays null for a path without
                // write access, because the loop skips that path before creating a watcher.
                var sourceFSW = new WatcherFolder[config.WatcherFolderPath.Count];
                if (!DocumentFileOperations.HasWriteAccesToFolder(config.ErrorFolderPath))
                {
                    Logger.Error("Service has no write rights on error folder: " + config.ErrorFolderPath);
                    continue;
                }
                if (!DocumentFileOperations.HasWriteAccesToFolder(config.DestinationFolderPath))
                {
                    Logger.Error("Service has no write rights on destination folder: " + config.DestinationFolderPath);
                    continue;
                }
                for (int wfCounter = 0; wfCounter <= (config.WatcherFolderPath.Count - 1); wfCounter++)
                {
                    if (!DocumentFileOperations.HasWriteAccesToFolder(config.WatcherFolderPath[wfCounter]))
                    {
                        Logger.Error("Service has no write rights on watcher folder: " + config.WatcherFolderPath[wfCounter]);
                        continue;
                    }
                    // Only file name changes directly in the folder are reported; subdirectories
                    // are not watched.
                    sourceFSW[wfCounter] = new WatcherFolder()
                    {
                        Path = config.WatcherFolderPath[wfCounter],
                        NotifyFilter = NotifyFilters.FileName,
                        IncludeSubdirectories = false,
                        ConfigData = config
                    };

                    //Adding Source Filepath Events
                    sourceFSW[wfCounter].Created += new FileSystemEventHandler(SplitDocumentService_Created);
                    sourceFSW[wfCounter].Renamed += new RenamedEventHandler(SplitDocumentService_Renamed);
                    sourceFSW[wfCounter].Error += new ErrorEventHandler(SplitDocuments_Error);

                    // The watcher's internal event buffer is 32768 bytes; when it overflows, the
                    // Error handler receives an InternalBufferOverflowException.
                    sourceFSW[wfCounter].InternalBufferSize = 32768;
                    sourceFSW[wfCounter].EnableRaisingEvents = true;
                    // Locked because NotAccessibleError adds recreated watchers to the same list
                    // from a watcher event thread.
                    lock (_watchers)
                        _watchers.Add(sourceFSW[wfCounter]);

                    DocumentFileOperations fileOperations = new DocumentFileOperations();

                    // Scan configured directory for existing files
                    Logger.Debug("Scanning for existing files that need to be processed...");
                    // Files already in the folder raise no Created event, so they are added to the
                    // queue here; the queue is passed by reference into the scan.
                    fileOperations.scanningDirectoryForErroneusProcessedFile(config, config.WatcherFolderPath[wfCounter], ref _splitDocumentsQueue);
                }
            }
            // Raised once after all configurations have been scanned; the queue snapshot is then
            // logged with each item's date ticks and path.
            OnQueueChanged();
            System.Collections.IList collectionSplitDocumentsQueue = _splitDocumentsQueue.ToArray();
            Logger.Debug("Queue Length: " + collectionSplitDocumentsQueue.Count);
            for (int p = 0; p < collectionSplitDocumentsQueue.Count; p++)
            {
                QueueData iQueueData = (QueueData)collectionSplitDocumentsQueue[p];
                Logger.Trace(string.Format(" {0} -> {1}, {2}", p, iQueueData.CompareAbleDate.Ticks, iQueueData.FilePath));
            }

            // Interval of 2000 ms. AutoReset keeps its default, so ticks keep arriving even while
            // one is still running, and that is what the _isProcessing check guards against.
            _splitDocumentsTimer = new System.Timers.Timer(2000);
            _splitDocumentsTimer.Elapsed += _splitDocumentsTimer_Elapsed;
            _splitDocumentsTimer.Start();

            Logger.Info("BarcodeOCR Service initialized successfully");

            // Starting the five-minute window here means the first idle network check comes no
            // sooner than five minutes after initialisation.
            _lastCheckForAvailableNetworkFolders = DateTime.Now;
        }

        /// <summary>
        /// One tick of the processing loop. With nothing to do it may run the network check.
        /// Otherwise it puts a not-yet-due item back, drops an item that is not a processable file,
        /// or starts the hang timer and processes the file. Every path after the _isProcessing
        /// check ends in the finally block, which clears the flag and stops the hang timer.
        /// </summary>
        void _splitDocumentsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            string documentPath = string.Empty;
            // Declared outside the try so the catch can report which file failed.
            QueueData qd = null;

            // be sure we are not already processing a file
            if (_isProcessing)
            {
                isProcessingCounter++;
                // With the 2-second interval, 30 skipped ticks means about one warning per minute
                // while a file takes long.
                if (isProcessingCounter == 30)
                {
                    isProcessingCounter = 0;
                    Logger.Warn("DocumentCounter: A file is already in processing ...");
                }
                return;
            }

            try
            {
                // Set inside the try, so the finally block clears it again on every path,
                // including exceptions.
                _isProcessing = true;

                DocumentFileOperations fileOperations = new DocumentFileOperations();
                qd = fileOperations.GetNextQueuedFile(ref _splitDocumentsQueue);

                // A null item or empty path means there is nothing to process now; this is the
                // only case in which the network check runs.
                if ((qd == null) || string.IsNullOrEmpty(qd.FilePath))
                {
                    // consider potential network failure here
                    // by validating if all watched network folders still exist
                    if (AppSettings.readGlobalSettings("SkipNetworkRecoveryMode").ToLower() == "true" ||
                        File.Exists(Logger2.BarcodeOCRFolder + "SkipNetworkRecovery.mode"))
                    {
                        // Either the global setting SkipNetworkRecoveryMode equal to 'true' in any
                        // letter case, or the marker file SkipNetworkRecovery.mode in the
                        // BarcodeOCR folder, turns the check off.
                        Logger.Debug("ValidateIfAllNetworkFoldersStillExist: Skip Network Check");
                        _isProcessing = false;
                        return;
                    }

                    // Example: with the last check at 10:00:00, a tick at 10:04:58 gets a compare
                    // result of zero or more and returns; a tick at 10:05:00.5 goes on to the
                    // check.
                    if (!(DateTime.Compare(_lastCheckForAvailableNetworkFolders.AddMinutes(5), DateTime.Now) < 0))
                    {
                        _isProcessing = false;
                        return;
                    }

                    Logger.Debug("Network Connection Check is checking all folders ...");
                    bool connectionSuccessfulfullyChecked;
                    try
                    {
                        // Called with false, so a watched folder that holds pdf or image files
                        // while the queue is empty also counts as a failure; an exception is
                        // treated like a failed check.
                        connectionSuccessfulfullyChecked = ValidateIfAllNetworkFoldersStillExist(false);
                    }
                    catch (Exception)
                    {
                        connectionSuccessfulfullyChecked = false;
                    }

                    if (!connectionSuccessfulfullyChecked)
                    {
                        Logger.Warn("Network Connection Check NOT successfully, reinitialize Folders...");
                        // A failed check rebuilds everything: new queue, new watchers, a rescan of
                        // the watcher folders and a new 2-second timer in place of the old one.
                        this.InitSplitDirectoriesFsw();
                    }
                    else
                    {
                        Logger.Debug("Network Connection Check successfully.");
                    }

                    // Set after the check, even after a reinitialisation, so the next check waits
                    // another five minutes.
                    _lastCheckForAvailableNetworkFolders = DateTime.Now;
                    _isProcessing = false;
                    return;
                }

                // The configuration's FileProcessStartTime is a delay in seconds, and the item's
                // own FileProcessStartTime is the moment it is measured from.
                int sepSeconds = qd.ConfigData.FileProcessStartTime;
                Logger.Trace(string.Format("Enqueuing Job with '{0}' seconds delay", sepSeconds));
                // Check if the queue item has be en active in the environment for the given time
                if (qd.FileProcessStartTime.AddSeconds(sepSeconds) > DateTime.Now)
                {
                    try
                    {
                        // Watcher threads enqueue under the same Monitor, so this re-enqueue does
                        // not interleave with theirs.
                        System.Threading.Monitor.Enter(_splitDocumentsQueue);
                        _splitDocumentsQueue.Enqueue(qd);
                        UiProgressReporter.SendCurrentFilename("", 0, 0, _splitDocumentsQueue.Count.ToString());
                        // Each re-enqueue also pushes the next network check five minutes further
                        // out.
                        _lastCheckForAvailableNetworkFolders = DateTime.Now;

                        _isProcessing = false;
                        return;
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(_splitDocumentsQueue);
                    }
                }

                // Process file now
                OnQueueChanged();

                // The checks below return without putting the item back in the queue. A dropped
                // file still in the folder is only queued again by a later initialisation scan or
                // by a new Created or Renamed event.
                documentPath = qd.FilePath;
                if (!DocumentFileOperations.CheckFileExists(documentPath))
                {
                    Logger2.Trace("_splitDocumentsTimer_Elapsed: Found invalid file, IGNORE ");
                    _isProcessing = false;
                    return;
                }

                if (string.IsNullOrEmpty(documentPath) || string.IsNullOrEmpty(documentPath.Trim()))
                {
                    Logger2.Trace("_splitDocumentsTimer_Elapsed: DocumentPath empty");
                    _isProcessing = false;
                    return;
                }

                // All three conditions must hold: a file name starting with '~~$', and a path
                // containing both 'tmp' and 'temp_scan_data'.
                if ((Path.GetFileName(documentPath).StartsWith("~~$")) && (documentPath.Contains("tmp")) && (documentPath.Contains("temp_scan_data")))
                {
                    Logger2.Trace("splitDocumentsTimer_Elapsed: File seems to be a temp scanner file, ignore file: " + documentPath);
                    _isProcessing = false;
                    return;
                }

                // The dot test covers the whole path, so a dot in any folder name is enough to
                // pass it.
                if ((documentPath.EndsWith(".pd~")) || (!documentPath.Contains(".")))
                {
                    Logger2.Trace("splitDocumentsTimer_Elapsed: File seems to be a temp scanner file, ignore file: " + documentPath);
                    _isProcessing = false;
                    return;
                }

                if (documentPath.Contains("$syncovery"))
                {
                    Logger2.Trace("splitDocumentsTimer_Elapsed: File seems to be a temp syncovery file file, ignore file: " + documentPath);
                    _isProcessing = false;
                    return;
                }

                // Compared against the name without extension, so 'temp_scan_data_01.pdf' is
                // dropped here.
                if (Path.GetFileNameWithoutExtension(documentPath).StartsWith("temp_scan_data_"))
                {
                    Logger2.Trace("splitDocumentsTimer_Elapsed: File seems to be a temp scanner file, ignore file: " + documentPath);
                    _isProcessing = false;
                    return;
                }

                if (!File.Exists(documentPath))
                {
                    Logger2.Trace("splitDocumentsTimer_Elapsed: File '" + Path.GetFileName(documentPath) + "' was deleted before processing began.");
                    _isProcessing = false;
                    return;
                }

                // set max time for file processing 
                int secondsProcess = 60;
                // LongFileProcessing raises the limit from 60 to 90 seconds.
                if (qd.ConfigData.LongFileProcessing)
                    secondsProcess = 90;
                if (secondsProcess <= 0)
                    secondsProcess = 60; // if entry to low or negative, also use default
                // The interval is built from seconds: 60 gives a 60,000 ms limit and 90 gives
                // 90,000 ms.
                _isServiceHangedTimer = new HangTimer()
                {
                    Interval = TimeSpan.FromSeconds(secondsProcess).TotalMilliseconds,
                    ConfigData = qd.ConfigData,
                    OcrDocument = documentPath
                };
                // Unless the configuration disables the time limit, the handler copies the file to
                // the error folder, deletes it and restarts the service. The finally block below
                // stops this timer once ProcessFile returns.
                _isServiceHangedTimer.Elapsed += _isServiceHangedTimer_Elapsed;
                _isServiceHangedTimer.Start();

                ProcessLog.ReportStatus(qd.ConfigData, "Started analysing the file: " + Path.GetFileName(documentPath));
                // Runs on the timer thread, and _isProcessing stays set for the whole run, so no
                // other file starts meanwhile.
                this.ProcessFile(qd, documentPath);
            }
            catch (Exception ex)
            {
                Logger2.Trace("_splitDocumentsTimer_Elapsed: Error: " + ex);
                // Without a queue item or configuration, the error notification is sent with a
                // null configuration.
                if (qd == null || qd.ConfigData == null)
                {
                    ProcessLog.ErrorNotification(null, documentPath, ex.Message);
                    Logger2.Error("Error with file: " + documentPath, ex);
                }
                else
                {
                    Logger2.Error("Error with file: " + documentPath, ex);
                    ProcessLog.ErrorNotification(qd.ConfigData, documentPath, ex.Message);
                }
            }
            finally
            {
                _isProcessing = false;
                if (_isServiceHangedTimer != null)
                {
                    _isServiceHangedTimer.Stop();
                    _isServiceHangedTimer.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes one queued file to the end. It waits until the file is unlocked, diverts encrypted
        /// and ZUGFeRD PDFs, counts pages and reads barcodes. It then hands the file and barcodes
        /// to at most one splitter, chosen from the configuration flags. It returns the barcodes,
        /// or null when the file was skipped, diverted or over the page limit.
        /// </summary>
        internal CustomBarcode[] ProcessFile(QueueData qd, string sourceFilePath)
        {
            UiProgressReporter.SendCurrentFilename(Path.GetFileName(qd.FilePath), 10, 100, "");

            if (string.IsNullOrEmpty(sourceFilePath) || string.IsNullOrEmpty(sourceFilePath.Trim()))
            {
                Logger.Error(" No Source path provided.");
                _isProcessing = false;
                return null;
            }

            if (!File.Exists(sourceFilePath))
            {
                Logger.Trace(" Input file doesn't exist anymore.");
                _isProcessing = false;
                return null;
            }

            // Check if file is locked and wait for unlock, till 180 seconds are elapsed
            int counter = 0;
            // With NoTimeLimitForLockedFiles set to 'true' in any letter case, the loop below
            // waits for as long as the file stays locked.
            var bypassLongLockedFilesCheck = AppSettings.readGlobalSettings("NoTimeLimitForLockedFiles").ToLower() == "true";
            // Each round sleeps one second, so the 180-round limit is about three minutes plus the
            // time of the lock checks. When called from the 2-second timer, the hang timer is
            // already running, so a 60- or 90-second limit ends the wait first unless
            // DoNotLimitProcessTime is set.
            while (IsFileLocked(sourceFilePath))
            { 
                if (!bypassLongLockedFilesCheck && counter >= 180)
                {
                    Logger.Warn(" File " + Path.GetFileName(sourceFilePath) + " blacklisted, because file is locked for more than 180 seconds.");
                    Logger.Info("File " + Path.GetFileName(sourceFilePath) + " skipped (180 waited for file unlock). Next attempt at BarcodeOCR restart");
                    _isProcessing = false; // Enqueues next file
                    UiProgressReporter.SendCurrentFilename("", 0, 1000, "");
                    return null;
                }
                Logger.Trace(" File is currently locked. Wait for unlock ... (" + counter.ToString("000") + ").");
                counter++;
                Thread.Sleep(1000);
            }

            // Check if this is a encrypted PDF.
            if (Path.GetExtension(qd.FilePath).ToLower() == ".pdf" && PdfProcessor.IsPdfEncrypted(qd.FilePath))
            {
                // Encryption is only checked for files with a '.pdf' extension in any letter case;
                // such a file is moved and no barcodes are read.
                ProcessLog.ErrorNotification(qd.ConfigData, "", "Document is password protected and was moved to error folder");
                DocumentFileOperations.MoveFile(qd.FilePath, qd.ConfigData);
                UiProgressReporter.SendCurrentFilename("", 0, 1000, "");
                return null;
            }

            // Check if this file contains ZUGFeRD objects, if so, move it instead of barcode scan
            if (Path.GetExtension(qd.FilePath).ToLower() == ".pdf" && 
                FeatureFlags.HasSortingCharacteristic("zugpferd") && 
                qd.ConfigData.MoveZugpferd &&
                ZugferdDetector.IfPdfIsZugferd(qd.FilePath))
            {
                // All four conditions must hold: a PDF extension, the 'zugpferd' feature flag,
                // MoveZugpferd in the configuration, and a positive detection.
                ProcessLog.ReportStatus(qd.ConfigData, "Document contains ZUGFeRD information and will be moved into the ZUGFeRD Folder");
                DocumentFileOperations.MoveFileToZugferdFolder(qd.FilePath, qd.ConfigData);
                UiProgressReporter.SendCurrentFilename("", 0, 1000, "");
                return null;
            }

            int pagesPerImage = 0;
            CustomBarcode[] barCodes;
            using (ImageCollection images = new ImageCollection())
            {
                images.Add(qd.FilePath);
                // The number of images added from the file serves as the page count; it feeds the
                // UI, the monthly page limit and every splitter.
                pagesPerImage = images.Count;
                Logger.Trace(string.Format(" File has {0} pages", pagesPerImage));
                // Any extension containing 'tif', such as '.tif' or '.tiff', sets the multi-page
                // TIFF flag even for a single page, which keeps the file out of the FileSplitter
                // branch below.
                if (Path.GetExtension(qd.FilePath).ToLower().Contains("tif"))
                {
                    Logger.Trace(" File is MultiPage Tiff File");
                    qd.ImageIsMultiPageTiffFile = true;
                }
                images.ClearAndDisposeItems();
            }

            if (!qd.ConfigData.DoNotSearchForBarcodes)
            {
                BarcodeReaderService barcodeReader = new BarcodeReaderService();
                bool stopBarcodeReading = true;

                UiProgressReporter.SendCurrentFilename(Path.GetFileName(sourceFilePath), 10, 200, pagesPerImage.ToString());
                // The live queue is passed to the reader along with the page count.
                barCodes = barcodeReader.RecognizeBarcodes(qd, true, _splitDocumentsQueue, ref stopBarcodeReading, pagesPerImage);

                // When the configured barcode type includes 'Aztec', a separate Aztec search runs
                // after the main reader.
                if (qd.ConfigData.BarCodeType.Contains("Aztec"))
                {
                    Logger2.Trace("ProcessFile: Search for Aztec Barcodes...");
                    AztecBarcodeSearcher aztecSearcher = new AztecBarcodeSearcher();
                    List<CustomBarcode> aztecBarcodes = aztecSearcher.ReadBarcodes(qd, true, _splitDocumentsQueue);
                    // Aztec results come first and the other barcodes are appended after them;
                    // with no Aztec hits the array stays as it was.
                    if (aztecBarcodes.Count > 0)
                    {
                        aztecBarcodes.AddRange(barCodes);
                        barCodes = aztecBarcodes.ToArray();
                    }
                }
            }
            else
            {
                Logger.Trace(" Do not search for barcodes");
                // An empty array rather than null, so every splitter below still gets a barcode
                // list.
                barCodes = new CustomBarcode[0];
            }

            Logger.Debug("Making choice: Which split method?");
            // First match wins. A multi-page extension without the TIFF flag goes to FileSplitter,
            // before the monthly page limit is checked. Otherwise a file over the limit is moved
            // to the error folder. Otherwise the configuration flags pick the splitter.
            if (FileNameBuilder.IsMultiPageExtension(qd.FilePath) && !qd.ImageIsMultiPageTiffFile)
            {
                Logger2.Trace("ProcessFile: SaveImageWithDifferentName");
                FileSplitter.SplitFileByBarcodes(qd, barCodes);
                return barCodes;
            }
            else if (!MonthlyPageLimiter.CanProcessMorePages(pagesPerImage))
            {
                // This file's page count is what is checked against the limit; the file is moved
                // rather than split, and null is returned.
                ProcessLog.ErrorNotification(qd.ConfigData, "", "Monthly page limit exceeded. File will not be processed and was moved to error folder");
                ProcessLog.ReportStatus(qd.ConfigData, "Monthly page limit exceeded. File will not be processed and was moved to error folder");
                DocumentFileOperations.MoveFileToErrorFolder(qd.FilePath, qd.ConfigData);
                return null;
            }
            else
            {
                Logger2.Trace("ProcessFile: Page count is: " + pagesPerImage);

                UiProgressReporter.SendCurrentFilename(Path.GetFileName(sourceFilePath), 20, 300, barCodes.Length.ToString());

                // skip when backup folder path is empty
                if (!string.IsNullOrEmpty(qd.ConfigData.BackupFolderPath) && Directory.Exists(qd.ConfigData.BackupFolderPath))
                {
                    // Appending the backslash changes the configuration object, which queue items
                    // of the same configuration share, so later files already see the trailing
                    // separator. No backup is made when the folder is empty or does not exist.
                    if (!qd.ConfigData.BackupFolderPath.EndsWith("\\"))
                        qd.ConfigData.BackupFolderPath += "\\";
                    // Example: with the folder 'D:\Backup\' and the file 'Scan.pdf', the copy is
                    // 'D:\Backup\Scan_' plus the first eight characters of a new GUID plus '.pdf'.
                    string newDstFilename = qd.ConfigData.BackupFolderPath + Path.GetFileNameWithoutExtension(qd.FilePath) + "_" + System.Guid.NewGuid().ToString().Substring(0, 8) + Path.GetExtension(qd.FilePath);
                    qd.FullBackupPath = newDstFilename;
                    Logger2.Trace(string.Format("ProcessFile: Create Copy of new Input-File '{0}' to '{1}'", qd.FilePath, newDstFilename));
                    File.Copy(qd.FilePath, newDstFilename);
                }

                // Flags are tested in this order: DuplexDocumentSplit, then SplitIntoNStacks, then
                // the SplitSinglePages and AdvancedSplit pair; an earlier flag wins even if a
                // later one is also set.
                if (qd.ConfigData.DuplexDocumentSplit)
                {
                    Logger2.Trace("ProcessFile: SplitDocumentsForDuplex");
                    PageSplitter.SplitDocument(qd, barCodes, pagesPerImage);
                    return barCodes;
                }
                else if (qd.ConfigData.SplitIntoNStacks)
                {
                    Logger2.Trace("ProcessFile: SplitIntoNStacks");
                    StackSplitter.SplitDocument(qd, barCodes, pagesPerImage);
                    return barCodes;
                }
                else if (!qd.ConfigData.SplitSinglePages && !qd.ConfigData.AdvancedSplit)
                {
                    // With neither SplitSinglePages nor AdvancedSplit set, the stack is renamed
                    // rather than split.
                    Logger2.Trace("ProcessFile: RenameStackWithoutSplit");
                    StackRenamer.SplitFile(qd, barCodes, pagesPerImage);
                    return barCodes;
                }
                else if (qd.ConfigData.SplitSinglePages && !qd.ConfigData.AdvancedSplit)
                {
                    // SplitSinglePages without AdvancedSplit splits the file into single pages.
                    Logger2.Trace("ProcessFile: SplitIntoSinglePages");
                    SinglePageSplitter.SplitDocumentsIntoPages(qd, barCodes, pagesPerImage);
                    return barCodes;
                }
                else if (!qd.ConfigData.SplitSinglePages && qd.ConfigData.AdvancedSplit)
                {
                    // Inside AdvancedSplit, SkipBarcodePages wins; otherwise
                    // ForceIdenticalBarcodes and AcceptIdenticalBarCodes choose among three
                    // barcode splitters. Some combinations match no branch: ForceIdenticalBarcodes
                    // without AcceptIdenticalBarCodes, and SplitSinglePages together with
                    // AdvancedSplit. Such files reach the end of the method unsplit.
                    if (qd.ConfigData.SkipBarcodePages)
                    {
                        Logger2.Trace("ProcessFile: SplitStackWithDeleteSeperatePages");
                        new BarcodeSplitter().SplitByPageGaps(qd, barCodes, pagesPerImage);
                        return barCodes;
                    }
                    else if (!qd.ConfigData.SkipBarcodePages && qd.ConfigData.ForceIdenticalBarcodes &&
                        qd.ConfigData.AcceptIdenticalBarCodes)
                    {
                        Logger2.Trace("ProcessFile: SplitStackWithFirstPageStartPageAndFollowingWithSameBarcodeOnly");
                        new BarcodeSplitter().SplitByMissingPages(qd, barCodes, pagesPerImage);
                        return barCodes;
                    }
                    else if (!qd.ConfigData.SkipBarcodePages && !qd.ConfigData.ForceIdenticalBarcodes &&
                        qd.ConfigData.AcceptIdenticalBarCodes)
                    {
                        Logger2.Trace("ProcessFile: SplitStackWithFirstPageStartPageAndFollowingWithoutBarcodeOrSameBarcode");
                        new BarcodeSplitter().SplitByGroupedBarcodes(qd, barCodes, pagesPerImage);
                        return barCodes;
                    }
                    else if (!qd.ConfigData.SkipBarcodePages && !qd.ConfigData.ForceIdenticalBarcodes &&
                        !qd.ConfigData.AcceptIdenticalBarCodes)
                    {
                        Logger2.Trace("ProcessFile: SplitStackWithFirstPageStartPageAndFollowingWithoutBarcode");
                        new BarcodeSplitter().SplitByBarcodeSequence(qd, barCodes, pagesPerImage);
                        return barCodes;
                    }
                }
            }

            // Reached only when no branch above matched; no splitter is called and the barcodes
            // are returned.
            Logger2.Trace("ProcessFile: Not splitted ... ");
            return barCodes;
        }

        /// <summary>
        /// Returns false when any watched folder of an enabled configuration is missing or throws
        /// while being examined. It also returns false when isServiceStart is false and a folder
        /// holds pdf, bmp, tif, tiff, jpg or png files while the queue is empty. On success it sets
        /// the recovery marker. A folder without write access never leads to false, because the
        /// probe ends the process instead.
        /// </summary>
        internal bool ValidateIfAllNetworkFoldersStillExist(bool isServiceStart)
        {
            List<ConfigurationData> configDataList = AppConfig.ConfigDataList;
            // A missing configuration list counts as success and does not touch the recovery
            // marker.
            if (configDataList == null) { return true; }

            foreach (ConfigurationData config in configDataList)
            {
                // A configuration without a watcher list is skipped before the disabled check, and
                // neither case counts as a failure.
                if (config.WatcherFolderPath == null)
                {
                    Logger.Trace("ValidateIfAllNetworkFoldersStillExist: WatcherFolder for configuration '" + config.ConfigurationName + "' is invalid ...");
                    continue;
                }

                if (config.Disabled)
                {
                    Logger.Trace("ValidateIfAllNetworkFoldersStillExist: Configuration '" + config.ConfigurationName + "' is disabled. Skip checks ...");
                    continue;
                }

                foreach (string watcherFolderPath in config.WatcherFolderPath)
                {
                    DirectoryInfo watcherFolderDir = null;
                    try
                    {
                        // Runs first, so a folder without write access ends the process before any
                        // listing is attempted.
                        ValidateReadWriteDeleteRightsOnFolder(watcherFolderPath);

                        watcherFolderDir = new DirectoryInfo(watcherFolderPath);
                        Logger.Trace("Network Folder '" + watcherFolderPath + "', exists? " + (watcherFolderDir.Exists.ToString()) + " with " +
                            watcherFolderDir.GetFiles("*.pdf").Length + " pdf files, " + watcherFolderDir.GetFiles("*.tiff").Length + " tiff files and " +
                            watcherFolderDir.GetFiles("*.tif").Length + " tif files");

                        if (!watcherFolderDir.Exists) // normally if the network is gone, this folder doesn't exist
                        {
                            return false;
                        }

                        // if the service has to check it self for a long period of time,
                        // it has also to check whether unprocessed barcodes are inside the folder 
                        // but the queue is empty
                        if (!isServiceStart)
                        {
                            // Example: a watcher folder holding one pdf while the queue is empty
                            // returns false, and the timer then reinitialises, which rescans the
                            // folder and queues the file. With items still queued, the files are
                            // taken as already on their way.
                            if (watcherFolderDir.GetFiles("*.pdf").Length > 0
                                || watcherFolderDir.GetFiles("*.bmp").Length > 0
                                || watcherFolderDir.GetFiles("*.tif").Length > 0
                                || watcherFolderDir.GetFiles("*.tiff").Length > 0
                                || watcherFolderDir.GetFiles("*.jpg").Length > 0
                                || watcherFolderDir.GetFiles("*.png").Length > 0)
                            {
                                // do not interrupt if there are already files in the process list ...
                                // this can be the case if the script processes many files the network connection
                                // still can fail for a little moment
                                if (_splitDocumentsQueue.Count == 0)
                                {
                                    Logger.Trace(" There are unprocessed files in the directory and the queue is empty");
                                    return false;
                                }
                                else
                                {
                                    Logger.Trace(" There are unprocessed files in the directory but there are todos in the queue");
                                }
                            }
                        }
                    }
                    catch (Exception eNetwork)
                    {
                        // Any exception while probing or listing the folder returns false, so the
                        // calling timer reinitialises.
                        Logger.Warn("While validating the network folder following error occurred: " + eNetwork);
                        return false;
                    }

                    // success, process further ...
                    ValidateReadWriteDeleteRightsOnFolder(config.ErrorFolderPath);
                    ValidateReadWriteDeleteRightsOnFolder(config.DestinationFolderPath);
                }
            }

            // set marker file that network is established again and that we left the recovery mode
            if (DocumentFileOperations.SetNetworkRecoveryToHappened(true))
                ProcessLog.ReportStatus("All network folders are writeable, stopped network recovery mode");
            return true;
        }

        /// <summary>
        /// Probes a folder by writing and deleting 'check.tmp' in it; the Created handler skips
        /// that name, so the probe is never queued. On any failure it blocks the calling thread for
        /// 300,000 ms (five minutes) and then exits the process with code -1. It therefore only
        /// returns after a successful probe. The recovery marker result only decides whether extra
        /// log files are created first.
        /// </summary>
        private static void ValidateReadWriteDeleteRightsOnFolder(string path)
        {
            try
            {
                File.WriteAllText(path + "\\check.tmp", "Still alive check?", System.Text.Encoding.UTF8);
                File.Delete(path + "\\check.tmp");
                Logger.Trace("Network Folder '" + path + "' is writeable");
            }
            catch (Exception)
            {
                Logger.Error("Network Folder '" + path + "' is NOT writeable. Restart Service");

                // alert that there was a failure on the network connection
                if (DocumentFileOperations.SetNetworkRecoveryToHappened(false))
                {
                    Logger.Error("The service is not able to write to folder '" + path + "'");
                    Logger.Error("Network recovery mode already activated.");
                    Logger.Error("Waiting 5 min again and try again...");
                    Logger.Debug("Wait for 5 minutes, then generate internal Service Error to restart ... ");
                    Thread.Sleep(300000);
                    Logger.Debug("Exit Environment... ");
                    System.Environment.Exit(-1);
                }
                else
                {
                    DocumentFileOperations.CreateAddionalLogFiles();

                    Logger.Error("The service is not able to write to folder '" + path + "'");
                    Logger.Error("Network recovery mode already activated.");
                    Logger.Error("Waiting 5 min again and try again...");
                    Logger.Debug("Wait for 5 minutes, then generate internal Service Error to restart ... ");
                    Thread.Sleep(300000);
                    Logger.Debug("Exit Environment... ");
                    System.Environment.Exit(-1);
                }
            }
        }


        /// <summary>
        /// Fires on a timer thread while the file is still being processed. Unless
        /// DoNotLimitProcessTime is set, it reports the timeout, copies the file into the error
        /// folder under a File_Timeout name, deletes the original and restarts the service. Any
        /// failure along the way still ends in a restart.
        /// </summary>
        private void _isServiceHangedTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                var timerSender = sender as HangTimer;

                if (timerSender.ConfigData.DoNotLimitProcessTime)
                {
                    Logger.Debug("No Limitation of File processing time");
                    return;
                }

                ProcessLog.ErrorNotification(timerSender.ConfigData, timerSender.OcrDocument, "The file " + Path.GetFileName(timerSender.OcrDocument) + " was processed longer than the current time limit per file. Moving the file to error folder and restart service.");

                // Timed-out files keep their own extension. The first is File_Timeout.pdf (for a
                // PDF) and later ones take the lowest free number: File_Timeout_0.pdf,
                // File_Timeout_1.pdf and so on.
                string extension = Path.GetExtension(timerSender.OcrDocument);
                if (File.Exists(timerSender.ConfigData.ErrorFolderPath + "\\File_Timeout" + extension))
                {
                    int counter = 0;
                    bool searchFreeNumber = false;
                    // The counter starts at 0 and rises until a name is free, so the copy goes to
                    // a name that did not exist when it was checked.
                    while (!searchFreeNumber)
                    {
                        if (File.Exists(timerSender.ConfigData.ErrorFolderPath + "\\File_Timeout_" + counter + extension))
                            counter++;
                        else
                            searchFreeNumber = true;
                    }
                    File.Copy(timerSender.OcrDocument, timerSender.ConfigData.ErrorFolderPath + "\\File_Timeout_" + counter + extension);
                }
                else
                    File.Copy(timerSender.OcrDocument, timerSender.ConfigData.ErrorFolderPath + "\\File_Timeout" + extension);

                Logger2.Trace("_isServiceHangedTimer_Elapsed: Scanner hangs on file: " + timerSender.OcrDocument + ", try to delete source file AFTER it has been copied to error folder");
                // Deleted only after the copy succeeded; a failed copy jumps to the catch and
                // restarts without deleting the source.
                File.Delete(timerSender.OcrDocument);

                Logger2.Trace("_isServiceHangedTimer_Elapsed: Scanner hangs on file: " + timerSender.OcrDocument + ", restarting Service");
                DocumentFileOperations.RestartService();
            }
            catch (Exception err)
            {
                Logger2.Trace("_isServiceHangedTimer_Elapsed: While Recovering the service the following error occured: " + err.Message +
                    ", try to restart the service to fix the problem");

                DocumentFileOperations.RestartService();
            }
        }

        /// <summary>
        /// Handles errors of every watcher, original or recreated. A buffer overflow is told apart
        /// from other errors by exact exception type, and both are reported. NotAccessibleError may
        /// then block this event thread for up to about an hour before the final notification is
        /// sent.
        /// </summary>
        void SplitDocuments_Error(object sender, ErrorEventArgs e)
        {
            Logger2.Trace("SplitDocuments_Error: " + e.GetException());

            var configData = (sender as WatcherFolder).ConfigData;
            if (e.GetException().GetType() == typeof(InternalBufferOverflowException))
            {
                ProcessLog.ErrorNotification(configData, "", "Directory monitoring failed, lost connection");
                Logger2.Trace("FSW: File System Watcher internal buffer overflow at " + DateTime.Now);
            }
            else
            {
                ProcessLog.ErrorNotification(configData, "", "Directory monitoring failed, Directory not accessible");
                Logger2.Trace("FSW: Watched directory not accessible at " + DateTime.Now);
            }

            NotAccessibleError(sender as WatcherFolder, e, configData);
            ProcessLog.ErrorNotification(configData, String.Empty, "Error in watcher service: " + e.GetException().Message);
        }

        /// <summary>
        /// Recreates a watcher after an error once its directory is reachable. The loop only runs
        /// while the directory is missing or raising events is off, for at most 120 rounds. A round
        /// with the directory missing sleeps 30,000 ms, so the wait is bounded by about 120 × 30 s
        /// = 60 minutes. If the error arrives while the directory exists and events are still on,
        /// the loop does not run at all.
        /// </summary>
        private void NotAccessibleError(WatcherFolder source, ErrorEventArgs e, ConfigurationData configData)
        {
            int runs = 120;
            int sleepTime = 30000;
            int counter = 0;
            string path = source.Path;
            while ((!Directory.Exists(source.Path) || (!source.EnableRaisingEvents)) && counter < runs)
            {
                counter++;
                try
                {
                    // Events are switched off first, so the loop condition still holds for the
                    // next round if recreation fails.
                    source.EnableRaisingEvents = false;
                    if (!Directory.Exists(source.Path))
                    {
                        Logger.Debug("Directory " + source.Path + " at " + DateTime.Now.ToString("HH:mm:ss") + " inaccessible, wait " + sleepTime / 1000 + " secs");
                        Thread.Sleep(sleepTime);
                    }
                    // Checked again after the sleep, so a directory that came back during those 30
                    // seconds is handled in the same round.
                    if (Directory.Exists(source.Path))
                    {
                        //Recreate FSW
                        source.Dispose();
                        // Only the local variable is replaced. The new watcher is added to
                        // _watchers below, and the loop condition then tests it, which ends the
                        // loop once it raises events.
                        source = null;

                        Logger.Debug("Reinitialize Folder Watcher for Path '" + path + "'...");
                        source = new WatcherFolder()
                        {
                            InternalBufferSize = 32768
                        };
                        source.BeginInit();
                        source.Path = path;
                        source.ConfigData = configData;
                        source.IncludeSubdirectories = false;
                        source.NotifyFilter = NotifyFilters.FileName;

                        // Adding Source Filepath Events
                        source.Created += new FileSystemEventHandler(SplitDocumentService_Created);
                        source.Renamed += new RenamedEventHandler(SplitDocumentService_Renamed);
                        source.Error += new ErrorEventHandler(SplitDocuments_Error);

                        source.EnableRaisingEvents = true;
                        source.EndInit();
                        lock (_watchers)
                            _watchers.Add(source);

                        Logger.Debug("Reinitialized Folder Watcher at " + DateTime.Now.ToString("HH:mm:ss"));
                    }
                }
                catch (Exception eCriticalException)
                {
                    Logger2.Trace("Error trying Restart Service " + eCriticalException.StackTrace + " at " + DateTime.Now.ToString("HH:mm:ss"));
                    ProcessLog.ErrorNotification(configData, "", "Recovery of Directory-Connection failed. Trying again in 30 Sec.");
                    // Disabling events keeps the loop condition true, so the next round tries
                    // again after the 30-second sleep.
                    if (source != null)
                        source.EnableRaisingEvents = false;
                    Thread.Sleep(sleepTime);
                }
            }
        }

        /// <summary>
        /// A rename in a watched folder queues the new full path; names ending in '.ignore' are not
        /// queued, and failures are only logged.
        /// </summary>
        private void SplitDocumentService_Renamed(object sender, RenamedEventArgs e)
        {
            try
            {
                if (e.FullPath.EndsWith(".ignore"))
                    return;
                this.ProcessFile(sender as WatcherFolder, e.FullPath);
            }
            catch (Exception ex)
            {
                Logger.Warn("Renamed file '" + e.FullPath + "' could not be queued: " + ex.Message);
            }
        }

        /// <summary>
        /// Tries to open the file for reading and writing with no sharing. Any IOException counts
        /// as locked, and that includes a missing file, whose FileNotFoundException derives from
        /// it. Other exceptions, such as denied access, pass to the caller. Internal and virtual,
        /// so a derived class can replace the check.
        /// </summary>
        internal virtual bool IsFileLocked(string path)
        {
            FileInfo file = new FileInfo(path);
            FileStream stream = null;
            try
            {
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            return false;
        }

        /// <summary>
        /// Queues each newly created file except 'test.tmp' and 'check.tmp', the latter being the
        /// probe written by ValidateReadWriteDeleteRightsOnFolder. A null sender triggers a full
        /// reinitialisation instead, and failures are only logged.
        /// </summary>
        private void SplitDocumentService_Created(object sender, FileSystemEventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    if (Path.GetFileName(e.FullPath) == "test.tmp" ||
                        Path.GetFileName(e.FullPath) == "check.tmp")
                        return;

                    ProcessFile(sender as WatcherFolder, e.FullPath);
                }
                else
                {
                    InitSplitDirectoriesFsw();
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("New file '" + e.FullPath + "' could not be queued: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds one file to the shared queue under a Monitor lock on it. A path already queued,
        /// compared as an exact string, is not added twice, and the early return still releases the
        /// lock through the finally block. The new item gets only its path and configuration; its
        /// other fields keep their defaults.
        /// </summary>
        private void ProcessFile(WatcherFolder fsw, string fullPath)
        {
            try
            {
                System.Threading.Monitor.Enter(_splitDocumentsQueue);

                Logger.Debug("Adding new File '{0}' to process List, total entries in List: '{1}'",
                    Path.GetFileName(fullPath), _splitDocumentsQueue.Count);

                foreach (var item in _splitDocumentsQueue.ToArray())
                {
                    if ((item as QueueData)?.FilePath == fullPath)
                    {
                        Logger.Trace(" File is already enqueued and will NOT be added.");
                        return;
                    }
                }

                QueueData qd = new QueueData()
                {
                    FilePath = fullPath,
                    ConfigData = fsw.ConfigData
                };
                _splitDocumentsQueue.Enqueue(qd);
                UiProgressReporter.SendCurrentFilename("", 0, 0, _splitDocumentsQueue.Count.ToString());
                OnQueueChanged();
                // These file details are for the log only; the item is already queued, so a
                // failure here just logs a message. All of it, including the checksum call, runs
                // while the queue lock is held.
                try
                {
                    Logger.Trace(" File created on : " + File.GetCreationTime(qd.FilePath).ToUniversalTime());
                    Logger.Trace(" Last write on   : " + File.GetLastWriteTime(qd.FilePath).ToUniversalTime());
                    Logger.Trace(" Last write by   : " + File.GetAccessControl(qd.FilePath).GetOwner(typeof(System.Security.Principal.NTAccount)));
                    Logger.Trace(" File Size       : " + DocumentFileOperations.SizeSuffix(new FileInfo(qd.FilePath).Length));
                    Logger.Trace(" SHA256 Hash     : " + DocumentFileOperations.getSHA256Checksum(qd.FilePath).ToUpper());
                }
                catch (Exception)
                {
                    Logger.Trace(" Could not determine file details for this file, but file was enqueued...");
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(_splitDocumentsQueue);
            }
        }

        #endregion
    }
}

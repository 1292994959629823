using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using NLog;
using BarcodeOCR.Contracts.Configuration;
using BarcodeOCR.Contracts.Models;
using BarcodeOCR.Core.Collection;
using BarcodeOCR.Core.Models;

namespace BarcodeSplitting
{
    /// <summary>
    /// File work around the queue: folder probes, the startup scan and the dequeue, moves to the
    /// error and ZUGFeRD folders, marker files in the base folder, file sizes and hashes, and the
    /// result log (ResultLog.csv in the log folder).
    /// </summary>
    internal class DocumentFileOperations
    {
        internal const string ProbeFileName = "test.tmp";
        internal const string ZugferdFolderName = "ZUGFeRD";
        internal const string NetworkRecoveryMarkerName = "NetworkRecovery.mode";
        internal const string FirstStartMarkerName = "FirstStart.marker";
        internal const string ResultLogFileName = "ResultLog.csv";

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Status lines of the barcode reader for the current run.
        /// </summary>
        internal static List<string> BarCodeReaderStatus { get; set; }

        /// <summary>
        /// Creates the folders below the base folder (configuration, logs, plug-ins) and the
        /// reader status list.
        /// </summary>
        internal static void Initialize()
        {
            Directory.CreateDirectory(Logger2.ConfigurationFolder);
            Directory.CreateDirectory(Logger2.LogDirectory);
            Directory.CreateDirectory(Path.Combine(Logger2.CONTAINERDIRECTORY, Consts.PREPROCESSDIRECTORY));
            if (BarCodeReaderStatus == null)
                BarCodeReaderStatus = new List<string>();
            Logger.Debug("File operations initialized below " + Logger2.BarcodeOCRFolder);
        }

        #region Queue

        /// <summary>
        /// Queues the files already in a watched folder (oldest first), once each: probe files,
        /// .ignore files and files already queued are left out.
        /// </summary>
        internal void scanningDirectoryForErroneusProcessedFile(ConfigurationData config, string folderPath, ref PriorityQueue<QueueData> queue)
        {
            if (!Directory.Exists(folderPath))
            {
                Logger.Warn("Watcher folder '" + folderPath + "' does not exist, nothing to scan.");
                return;
            }
            IEnumerable<FileInfo> files = new DirectoryInfo(folderPath).GetFiles()
                .OrderBy(file => file.LastWriteTime)
                .ThenBy(file => file.Name, StringComparer.Ordinal);
            lock (queue)
            {
                HashSet<string> queued = new HashSet<string>(queue.ToArray().Select(item => item.FilePath));
                foreach (FileInfo file in files)
                {
                    if (file.Name == ProbeFileName || file.Name == "check.tmp" || file.Name.EndsWith(".ignore"))
                        continue;
                    // Composed like the watcher's event path, so the duplicate check by path text
                    // matches a file that is also raised by the watcher.
                    string path = Path.Combine(folderPath, file.Name);
                    if (!queued.Add(path))
                        continue;
                    queue.Enqueue(new QueueData { FilePath = path, ConfigData = config });
                    Logger.Debug(" Existing file queued: " + path);
                }
            }
        }

        /// <summary>
        /// Takes the earliest queued file off the queue, or null when the queue is empty.
        /// </summary>
        internal QueueData GetNextQueuedFile(ref PriorityQueue<QueueData> queue)
        {
            lock (queue)
            {
                if (queue.Count == 0)
                    return null;
                return queue.Dequeue();
            }
        }

        internal static bool CheckFileExists(string filePath)
        {
            return !string.IsNullOrEmpty(filePath) && File.Exists(filePath);
        }

        #endregion

        #region Folders and moves

        /// <summary>
        /// Writes and deletes a probe file (test.tmp) in the folder; false when that fails.
        /// </summary>
        internal static bool HasWriteAccesToFolder(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath))
                return false;
            try
            {
                string probe = Path.Combine(folderPath, ProbeFileName);
                File.WriteAllText(probe, "Write access check");
                File.Delete(probe);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Debug("No write access to '" + folderPath + "': " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Moves the file to the configuration's error folder.
        /// </summary>
        internal static void MoveFileToErrorFolder(string filePath, ConfigurationData config)
        {
            MoveToFolder(filePath, config.ErrorFolderPath);
        }

        internal static void MoveFile(string filePath, ConfigurationData config)
        {
            MoveFileToErrorFolder(filePath, config);
        }

        /// <summary>
        /// Moves the file to the ZUGFeRD folder inside the configuration's destination folder.
        /// </summary>
        internal static void MoveFileToZugferdFolder(string filePath, ConfigurationData config)
        {
            MoveToFolder(filePath, Path.Combine(config.DestinationFolderPath, ZugferdFolderName));
        }

        /// <summary>
        /// Moves a file into a folder (created when missing) under its own name, or with "_1",
        /// "_2", ... added when that name is taken. Returns the new path.
        /// </summary>
        private static string MoveToFolder(string filePath, string folderPath)
        {
            Directory.CreateDirectory(folderPath);
            string name = Path.GetFileNameWithoutExtension(filePath);
            string extension = Path.GetExtension(filePath);
            string target = Path.Combine(folderPath, name + extension);
            for (int counter = 1; File.Exists(target); counter++)
                target = Path.Combine(folderPath, name + "_" + counter + extension);
            File.Move(filePath, target);
            Logger.Info("Moved '" + filePath + "' to '" + target + "'");
            return target;
        }

        #endregion

        #region Results

        /// <summary>
        /// Records each output of the source file in the result log, then removes the processed
        /// source from the watched folder.
        /// </summary>
        internal static void WriteResults(ConfigurationData config, string sourceFilePath, List<EATuple> results)
        {
            foreach (EATuple result in results ?? new List<EATuple>())
                WriteResultLog(config, !result.Result, sourceFilePath, result.FilePath, 0, 0, result.Result ? "" : "Error", result.Barcode);
            if (File.Exists(sourceFilePath))
            {
                File.Delete(sourceFilePath);
                Logger.Info("Processed source file removed: " + sourceFilePath);
            }
        }

        internal static void CreateIndividualEventAttributes(ConfigurationData config, string sourceFilePath, List<EATuple> results)
        {
            WriteResults(config, sourceFilePath, results);
        }

        internal static void ExportResults(ConfigurationData config, string sourceFilePath, List<EATuple> results)
        {
            WriteResults(config, sourceFilePath, results);
        }

        internal static void ProcessResults(ConfigurationData config, string sourceFilePath, List<EATuple> results)
        {
            WriteResults(config, sourceFilePath, results);
        }

        internal static void SaveFilesToTableHub(ConfigurationData config, string sourceFilePath, List<EATuple> results)
        {
            WriteResults(config, sourceFilePath, results);
        }

        /// <summary>
        /// Appends one line to ResultLog.csv in the log folder:
        /// Time,Configuration,Source,Output,Barcode,IsError,Reason,Pages,RemovedPages;
        /// and writes it to the process log.
        /// </summary>
        internal static void WriteResultLog(ConfigurationData config, bool isErrorDocument, string sourceFilePath, string outputFilePath, int pages, int removedPages, string reason, string barcode)
        {
            string configName = config != null ? config.ConfigurationName : "";
            UiProgressReporter.AppendCsvLine(ResultLogFileName, "Time,Configuration,Source,Output,Barcode,IsError,Reason,Pages,RemovedPages",
                configName, sourceFilePath, outputFilePath, barcode, isErrorDocument, reason, pages, removedPages);
            ProcessLog.WriteEntry(config, Path.GetFileName(sourceFilePath),
                (isErrorDocument ? "Error document " : "Document ") + Path.GetFileName(outputFilePath) + (string.IsNullOrEmpty(barcode) ? "" : " (barcode '" + barcode + "')"));
        }

        #endregion

        #region Markers and diagnostics

        /// <summary>
        /// Network recovery marker (NetworkRecovery.mode in the base folder). With false (a folder
        /// failed) the marker is set; with true (all folders are back) it is removed. Returns
        /// whether recovery mode was already active before the call.
        /// </summary>
        internal static bool SetNetworkRecoveryToHappened(bool networkIsBack)
        {
            string marker = Logger2.BarcodeOCRFolder + NetworkRecoveryMarkerName;
            bool wasActive = File.Exists(marker);
            if (networkIsBack)
            {
                if (wasActive)
                    File.Delete(marker);
            }
            else if (!wasActive)
            {
                Directory.CreateDirectory(Logger2.BarcodeOCRFolder);
                File.WriteAllText(marker, DateTime.Now.ToString("O"));
            }
            return wasActive;
        }

        /// <summary>
        /// True on the first start since the machine booted: the first-start marker in the base
        /// folder is missing or older than the boot. With markStart the marker is written.
        /// </summary>
        internal static bool IsFirstStart(bool markStart)
        {
            string marker = Logger2.BarcodeOCRFolder + FirstStartMarkerName;
            DateTime bootTime = DateTime.Now - TimeSpan.FromMilliseconds((uint)Environment.TickCount);
            bool isFirstStart = !File.Exists(marker) || File.GetLastWriteTime(marker) < bootTime;
            if (markStart)
            {
                Directory.CreateDirectory(Logger2.BarcodeOCRFolder);
                File.WriteAllText(marker, DateTime.Now.ToString("O"));
            }
            return isFirstStart;
        }

        /// <summary>
        /// Writes a network check file to the log folder: each configured folder and whether it
        /// can be reached now.
        /// </summary>
        internal static void CreateAddionalLogFiles()
        {
            StringBuilder report = new StringBuilder();
            report.AppendLine("Network check " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            foreach (ConfigurationData config in AppConfig.ConfigDataList ?? new List<ConfigurationData>())
            {
                report.AppendLine("Configuration '" + config.ConfigurationName + "'" + (config.Disabled ? " (disabled)" : ""));
                foreach (string folder in (config.WatcherFolderPath ?? new List<string>()))
                    report.AppendLine(" watcher     " + folder + " exists: " + Directory.Exists(folder));
                report.AppendLine(" destination " + config.DestinationFolderPath + " exists: " + Directory.Exists(config.DestinationFolderPath));
                report.AppendLine(" error       " + config.ErrorFolderPath + " exists: " + Directory.Exists(config.ErrorFolderPath));
            }
            Directory.CreateDirectory(Logger2.LogDirectory);
            File.WriteAllText(Path.Combine(Logger2.LogDirectory, "NetworkCheck_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt"), report.ToString());
        }

        /// <summary>
        /// Copies the licence files (*.lic) and the exe's config file from the exe's folder into
        /// the log folder, beside the diagnostics report.
        /// </summary>
        internal static void CopyLicenseFileAndDependeciesFile()
        {
            string exeFolder = AppDomain.CurrentDomain.BaseDirectory;
            List<string> files = Directory.GetFiles(exeFolder, "*.lic").ToList();
            string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            if (!string.IsNullOrEmpty(configFile) && File.Exists(configFile))
                files.Add(configFile);
            Directory.CreateDirectory(Logger2.LogDirectory);
            foreach (string file in files)
                File.Copy(file, Path.Combine(Logger2.LogDirectory, Path.GetFileName(file)), true);
        }

        /// <summary>
        /// Ends the process with exit code -1, so the service manager starts it again.
        /// </summary>
        internal static void RestartService()
        {
            Logger.Error("Restarting service: the process ends with exit code -1.");
            LogManager.Flush();
            Environment.Exit(-1);
        }

        #endregion

        #region Sizes and hashes

        private static readonly string[] SizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB" };

        /// <summary>
        /// A byte count in the largest fitting unit, e.g. 1536 gives "1.5 KB".
        /// </summary>
        internal static string SizeSuffix(long value)
        {
            if (value < 0)
                return "-" + SizeSuffix(-value);
            int unit = 0;
            decimal size = value;
            while (size >= 1024 && unit < SizeSuffixes.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return unit == 0
                ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", value, SizeSuffixes[0])
                : string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0} {1}", size, SizeSuffixes[unit]);
        }

        internal static string FormatFileSize(long value)
        {
            return SizeSuffix(value);
        }

        /// <summary>
        /// The SHA-256 of the file as lower-case hex.
        /// </summary>
        internal static string getSHA256Checksum(string filePath)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream stream = File.OpenRead(filePath))
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }

        #endregion
    }
}

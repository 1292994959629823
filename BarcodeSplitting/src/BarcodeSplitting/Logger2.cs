using System;
using System.IO;
using NLog;
using BarcodeOCR.Contracts.Models;

namespace BarcodeSplitting
{
    /// <summary>
    /// The program's folders and a static facade over NLog. The base folder is the appSettings
    /// value "BaseFolder" (the exe's folder when unset); below it live the configuration folder
    /// "config", the log folder "Logs", the plug-in folder (Consts.PREPROCESSDIRECTORY) and the
    /// marker files. Every folder path ends with a directory separator.
    /// </summary>
    internal static class Logger2
    {
        internal const string BaseFolderSetting = "BaseFolder";
        internal const string BackupLifeSpanSetting = "BackupLifeSpanDays";

        private static readonly Logger Logger = LogManager.GetLogger("BarcodeSplitting");

        internal static string BarcodeOCRFolder
        {
            get
            {
                string folder = AppSettings.readGlobalSettings(BaseFolderSetting);
                if (string.IsNullOrEmpty(folder.Trim()))
                    folder = AppDomain.CurrentDomain.BaseDirectory;
                return WithSeparator(Path.GetFullPath(Environment.ExpandEnvironmentVariables(folder.Trim())));
            }
        }

        /// <summary>The folder that holds the plug-in folder.</summary>
        internal static string CONTAINERDIRECTORY
        {
            get { return BarcodeOCRFolder; }
        }

        internal static string ConfigurationFolder
        {
            get { return WithSeparator(Path.Combine(BarcodeOCRFolder, "config")); }
        }

        internal static string LogDirectory
        {
            get { return WithSeparator(Path.Combine(BarcodeOCRFolder, "Logs")); }
        }

        private static string WithSeparator(string folder)
        {
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()) && !folder.EndsWith("\\"))
                folder += Path.DirectorySeparatorChar;
            return folder;
        }

        #region Log writers (one writer, several names)

        private static void Write(LogLevel level, string message)
        {
            Logger.Log(level, message);
        }

        internal static void Trace(string message) { Write(LogLevel.Trace, message); }
        internal static void Debug(string message) { Write(LogLevel.Debug, message); }
        internal static void LogDebug(string message) { Write(LogLevel.Debug, message); }
        internal static void Log(string message) { Write(LogLevel.Debug, message); }
        internal static void Write(string message) { Write(LogLevel.Debug, message); }
        internal static void Info(string message) { Write(LogLevel.Info, message); }
        internal static void LogMessage(string message) { Write(LogLevel.Info, message); }
        internal static void LogFormatMessage(string message) { Write(LogLevel.Info, message); }

        internal static void Error(string message, Exception ex)
        {
            Logger.Error(ex, message);
        }

        #endregion

        #region Queue entries

        /// <summary>
        /// Logs what processing learned about the queued file.
        /// </summary>
        internal static void LogQueueData(QueueData queueData)
        {
            if (queueData == null)
                return;
            Write(LogLevel.Debug, string.Format("Queue entry '{0}' (configuration '{1}'): queued {2:O}, started {3:O}, backup '{4}', multi-page TIFF {5}, {6} page sizes, {7} barcodes",
                queueData.FilePath,
                queueData.ConfigData != null ? queueData.ConfigData.ConfigurationName : "",
                queueData.CompareAbleDate, queueData.FileProcessStartTime, queueData.FullBackupPath,
                queueData.ImageIsMultiPageTiffFile,
                queueData.PageSizeInformations != null ? queueData.PageSizeInformations.Count : 0,
                queueData.RecognitionResultsTotal != null ? queueData.RecognitionResultsTotal.Count : 0));
        }

        internal static void WriteQueueData(QueueData queueData)
        {
            LogQueueData(queueData);
        }

        /// <summary>
        /// Ends the logging of one queued file: logs its entry and flushes the log targets.
        /// </summary>
        internal static void RemoveLogger(QueueData queueData)
        {
            LogQueueData(queueData);
            Write(LogLevel.Debug, "Finished logging for " + (queueData != null ? queueData.FilePath : ""));
            LogManager.Flush();
        }

        #endregion

        /// <summary>
        /// Deletes the files of the configuration's backup folder that are older than the backup
        /// life span (appSettings "BackupLifeSpanDays", 30 days when unset or invalid).
        /// </summary>
        internal static void DeleteFileIfOverLifeSpan(QueueData queueData)
        {
            if (queueData == null || queueData.ConfigData == null)
                return;
            string folder = queueData.ConfigData.BackupFolderPath;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return;
            int days;
            if (!int.TryParse(AppSettings.readGlobalSettings(BackupLifeSpanSetting), out days) || days <= 0)
                days = 30;
            DateTime limit = DateTime.Now.AddDays(-days);
            foreach (string file in Directory.GetFiles(folder))
            {
                try
                {
                    if (File.GetLastWriteTime(file) < limit)
                    {
                        File.Delete(file);
                        Write(LogLevel.Debug, "Deleted backup file over life span: " + file);
                    }
                }
                catch (Exception ex)
                {
                    Write(LogLevel.Warn, "Could not delete backup file " + file + ": " + ex.Message);
                }
            }
        }

        /// <summary>
        /// The free space on the drive of the base folder, e.g. "12.5 GB".
        /// </summary>
        internal static string CheckHardDisk()
        {
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(BarcodeOCRFolder));
            return DocumentFileOperations.SizeSuffix(drive.AvailableFreeSpace);
        }

        /// <summary>
        /// Reads the named value from the exe's config file (appSettings) and logs it; "" when
        /// missing.
        /// </summary>
        internal static string ReadSerialNumberFromConfigFile(string key)
        {
            string serialNumber = AppSettings.readGlobalSettings(key);
            Write(LogLevel.Debug, "Serial number from config file (" + key + "): '" + serialNumber + "'");
            return serialNumber;
        }
    }
}

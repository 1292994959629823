/*
 * Writes process-log entries, each sent both to NLog and as one line appended to a text file.
 * Every public method funnels into Append and differs only in level (Error for the error group,
 * Info for the rest) and in whether a file name is passed. The file path is resolved lazily: the
 * first read of LogFilePath runs Initialize, which chooses the folder from IsMsi. IsMsi should
 * therefore be set before the first entry is written, because the folder is kept until Initialize
 * runs again.
 */
using System;
using System.IO;
using NLog;
using BarcodeOCR.Contracts.Configuration;

namespace BarcodeSplitting
{
    /// <summary>
    /// The process log: one line per event in ProcessLog.txt in the log folder, each also passed
    /// to NLog. Line format: time;level;configuration;file;message.
    /// </summary>
    internal static class ProcessLog
    {
        internal const string ProcessLogFileName = "ProcessLog.txt";

        private static readonly Logger Logger = LogManager.GetLogger("ProcessLog");
        private static readonly object FileLock = new object();
        private static string _logFilePath;

        /// <summary>
        /// Installed by the installer: the log folder is the one below the base folder; otherwise
        /// a "Logs" folder beside the exe.
        /// </summary>
        internal static bool IsMsi { get; set; }

        internal static string LogFilePath
        {
            get
            {
                // Initialize sets _logFilePath before it writes its own entry, so the nested
                // Append finds the path already set and does not call Initialize again.
                if (_logFilePath == null)
                    Initialize();
                return _logFilePath;
            }
        }

        /// <summary>
        /// Sets up the log folder and the process log file, and points NLog's file target at the
        /// same folder.
        /// </summary>
        internal static void Initialize()
        {
            // Only the portable folder is built here, with a trailing separator. For the installed
            // case the folder is taken from Logger2 as it stands.
            string folder = IsMsi ? Logger2.LogDirectory : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            GlobalDiagnosticsContext.Set("LogDirectory", folder);
            _logFilePath = Path.Combine(folder, ProcessLogFileName);
            Append(LogLevel.Info, null, "", "Process log initialized (" + (IsMsi ? "installed" : "portable") + ")");
        }

        private static void Append(LogLevel level, ConfigurationData config, string fileName, string message)
        {
            string configName = config != null ? config.ConfigurationName : "";
            Logger.Log(level, "[{0}] {1}{2}", configName, string.IsNullOrEmpty(fileName) ? "" : fileName + ": ", message);
            // A null config or file name becomes an empty field, so every line keeps five fields.
            // Level names are upper-cased, so Info is written as "INFO".
            string line = string.Join(";", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), level.Name.ToUpperInvariant(), configName, fileName ?? "", message ?? "");
            // The NLog call above runs outside the lock; only the file append is serialized. If
            // the path is still unset, the nested Append from Initialize re-enters this lock on
            // the same thread, which C# locks allow.
            lock (FileLock)
            {
                try
                {
                    File.AppendAllText(LogFilePath, line + Environment.NewLine);
                }
                catch (IOException ex)
                {
                    Logger.Warn("Could not write the process log: " + ex.Message);
                }
            }
        }

        #region Errors: (configuration, file, message)

        internal static void LogError(ConfigurationData config, string fileName, string message)
        {
            Append(LogLevel.Error, config, fileName, message);
        }

        internal static void ErrorNotification(ConfigurationData config, string fileName, string message)
        {
            LogError(config, fileName, message);
        }

        internal static void WriteError(ConfigurationData config, string fileName, string message)
        {
            LogError(config, fileName, message);
        }

        #endregion

        #region Messages: (configuration, message)

        internal static void LogMessage(ConfigurationData config, string message)
        {
            Append(LogLevel.Info, config, "", message);
        }

        internal static void ReportStatus(ConfigurationData config, string message) { LogMessage(config, message); }
        internal static void ReportStatus(string message) { LogMessage(null, message); }
        internal static void Write(ConfigurationData config, string message) { LogMessage(config, message); }
        internal static void WriteInfo(ConfigurationData config, string message) { LogMessage(config, message); }
        internal static void WriteSuccess(ConfigurationData config, string message) { LogMessage(config, message); }

        internal static void WriteEntry(ConfigurationData config, string fileName, string message)
        {
            Append(LogLevel.Info, config, fileName, message);
        }

        #endregion
    }
}

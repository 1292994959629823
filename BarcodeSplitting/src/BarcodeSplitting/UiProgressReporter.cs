using System;
using System.IO;
using NLog;

namespace BarcodeSplitting
{
    /// <summary>
    /// Progress of the file being processed, written to the log. Document results
    /// (WriteLineToExcelErrorLog, LogDocumentProcessingResult) also get one CSV line each in
    /// ProcessingResults.csv in the log folder: Time,File,Code,Status,Message.
    /// </summary>
    internal static class UiProgressReporter
    {
        internal const string ResultCsvFileName = "ProcessingResults.csv";

        private static readonly Logger Logger = LogManager.GetLogger("Progress");
        private static readonly object CsvLock = new object();

        /// <summary>
        /// Reports a step of the current file: component, result code and message.
        /// </summary>
        internal static void Report(string fileName, int component, int result, string message)
        {
            Logger.Info("{0} [{1}/{2}] {3}", fileName, component, result, message);
        }

        /// <summary>
        /// Reports the current file, its progress step and status, and a detail such as the queue
        /// length or page count.
        /// </summary>
        internal static void SendCurrentFilename(string fileName, int progress, int status, string detail)
        {
            Logger.Trace("Current file '{0}', progress {1}, status {2}, {3}", fileName, progress, status, detail);
        }

        /// <summary>
        /// Appends a CSV line for a document result and logs it.
        /// </summary>
        internal static void WriteLineToExcelErrorLog(string fileName, int code, int status, string message)
        {
            Report(fileName, code, status, message);
            AppendCsvLine(ResultCsvFileName, "Time,File,Code,Status,Message", fileName, code, status, message);
        }

        internal static void LogDocumentProcessingResult(string fileName, int errorReason, int status, string message)
        {
            WriteLineToExcelErrorLog(fileName, errorReason, status, message);
        }

        /// <summary>
        /// Appends one line (the time, then the fields) to a CSV file in the log folder, writing
        /// the header first when the file is new. Text fields are quoted when they hold a comma,
        /// quote or line break.
        /// </summary>
        internal static void AppendCsvLine(string csvFileName, string header, params object[] fields)
        {
            string path = Path.Combine(Logger2.LogDirectory, csvFileName);
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            foreach (object field in fields)
                line += "," + (field is string || field == null ? Csv((string)field) : field.ToString());
            lock (CsvLock)
            {
                Directory.CreateDirectory(Logger2.LogDirectory);
                if (!File.Exists(path))
                    File.AppendAllText(path, header + Environment.NewLine);
                File.AppendAllText(path, line + Environment.NewLine);
            }
        }

        private static string Csv(string value)
        {
            value = value ?? "";
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}

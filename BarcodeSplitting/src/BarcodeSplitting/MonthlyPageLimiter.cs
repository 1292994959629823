using System;
using System.Globalization;
using System.IO;
using NLog;

namespace BarcodeSplitting
{
    /// <summary>
    /// Counts the pages processed in the current month, in a file in the base folder, against the
    /// pages per month that the licence allows.
    /// </summary>
    internal static class MonthlyPageLimiter
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly object Sync = new object();

        private static string CounterFilePath
        {
            get { return Logger2.BarcodeOCRFolder + "PagesThisMonth.txt"; }
        }

        /// <summary>
        /// Logs the pages of this month against the limit, and an error once the limit is reached.
        /// </summary>
        internal static void Check()
        {
            lock (Sync)
            {
                int processed = ReadPagesThisMonth();
                Logger.Info(string.Format("Pages processed this month: {0} of {1}", processed, FeatureFlags.PagesPerMonths));
                if (processed >= FeatureFlags.PagesPerMonths)
                {
                    ProcessLog.LogError(null, "", "The monthly page limit of " + FeatureFlags.PagesPerMonths + " pages is reached");
                }
            }
        }

        /// <summary>
        /// True, and the pages counted, when they fit in this month's limit; false otherwise.
        /// </summary>
        internal static bool CanProcessMorePages(int pages)
        {
            lock (Sync)
            {
                int processed = ReadPagesThisMonth();
                if (processed + pages > FeatureFlags.PagesPerMonths)
                {
                    Logger.Warn(string.Format("Monthly page limit: {0} + {1} pages exceed {2}", processed, pages, FeatureFlags.PagesPerMonths));
                    return false;
                }
                File.WriteAllText(CounterFilePath, CurrentMonth() + ";" + (processed + pages).ToString(CultureInfo.InvariantCulture));
                return true;
            }
        }

        /// <summary>
        /// The count in the file when it is this month's; 0 for a new month or no file.
        /// </summary>
        private static int ReadPagesThisMonth()
        {
            if (!File.Exists(CounterFilePath))
                return 0;
            string[] parts = File.ReadAllText(CounterFilePath).Trim().Split(';');
            int pages;
            if (parts.Length == 2 && parts[0] == CurrentMonth() && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out pages))
                return pages;
            return 0;
        }

        private static string CurrentMonth()
        {
            return DateTime.Now.ToString("yyyy-MM", CultureInfo.InvariantCulture);
        }
    }
}

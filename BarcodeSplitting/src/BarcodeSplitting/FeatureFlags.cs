using System;
using System.IO;
using System.Reflection;
using LicenceTester;
using NLog;

namespace BarcodeSplitting
{
    /// <summary>
    /// The licence as the service reads it: every value comes from the licence library.
    /// </summary>
    internal static class FeatureFlags
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly Licence Licence = new Licence();

        /// <summary>
        /// Verifies the licence; showDialog lets the library show its activation dialog.
        /// </summary>
        internal static bool CheckLicense(bool showDialog)
        {
            bool valid = Licence.Verify(showDialog);
            if (!valid)
                Logger.Error("Licence check failed: " + Licence.LastErrorInReadableForm);
            return valid;
        }

        internal static bool IsTrial
        {
            get { return Licence.IsTrial; }
        }

        internal static bool IsExpired
        {
            get { return Licence.IsExpired; }
        }

        internal static bool IsRunning
        {
            get { return Licence.IsRunning; }
        }

        internal static int RemainingTrialDays
        {
            get { return Licence.RemainingTrialDays; }
        }

        internal static string Edition
        {
            get { return Licence.Edition; }
        }

        internal static string Company
        {
            get { return Licence.Company; }
        }

        internal static string SerialNumber
        {
            get { return Licence.SerialNumber; }
        }

        internal static DateTime MaintenaceUntil
        {
            get { return Licence.MaintenaceUntil; }
        }

        internal static int PagesPerMonths
        {
            get { return Licence.PagesPerMonths; }
        }

        internal static string HardDiskSerialNumber
        {
            get { return Licence.HardDiskSerialNumber; }
        }

        /// <summary>
        /// Whether the licence enables sorting by this characteristic (e.g. "zugpferd").
        /// </summary>
        internal static bool HasSortingCharacteristic(string characteristic)
        {
            return Licence.HasSortingCharacteristic(characteristic);
        }

        /// <summary>
        /// Whether the licence enables this feature.
        /// </summary>
        internal static bool IsEnabled(string feature)
        {
            return Licence.IsFeatureEnabled(feature);
        }

        /// <summary>
        /// Whether the licence enables the status reporting feature.
        /// </summary>
        internal static bool IsStatusReportingEnabled
        {
            get { return IsEnabled("StatusReporting"); }
        }

        /// <summary>
        /// When the service was installed: the creation time of its program file.
        /// </summary>
        internal static string GetServerInstallTime()
        {
            return File.GetCreationTime(Assembly.GetExecutingAssembly().Location).ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}

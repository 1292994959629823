using System;
using System.Security.Cryptography;
using System.Text;
using NLog;

namespace BarcodeSplitting
{
    /// <summary>
    /// Licence state and the identity of this machine, as the reports and the start use them.
    /// </summary>
    internal static class HardwareInfo
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Logs the licence state the service runs under; a licence that does not let the
        /// service run, or an expired one, is written to the process log as an error.
        /// </summary>
        internal static void CheckServiceStatus()
        {
            Logger.Info(string.Format("Licence: running {0}, trial {1}, expired {2}, edition '{3}'", FeatureFlags.IsRunning, FeatureFlags.IsTrial, FeatureFlags.IsExpired, FeatureFlags.Edition));
            if (!FeatureFlags.IsRunning || FeatureFlags.IsExpired)
            {
                ProcessLog.LogError(null, "", "The licence does not let the service run");
            }
        }

        /// <summary>
        /// The trial days left (0 when not a trial) and the pages per month of the subscription.
        /// </summary>
        internal static void GetTrialAndSubscriptionInfo(out int trialDayTotal, out int subscriptionQuantity)
        {
            trialDayTotal = FeatureFlags.IsTrial ? FeatureFlags.RemainingTrialDays : 0;
            subscriptionQuantity = FeatureFlags.PagesPerMonths;
        }

        /// <summary>
        /// An id of this machine: the first 16 hex digits of the SHA-256 of its name, its Ethernet
        /// MAC addresses and its hard disk serial number.
        /// </summary>
        internal static string GetHardwareId()
        {
            string machine = Environment.MachineName + "|" + SystemInfo.GetEthernetMacs() + "|" + FeatureFlags.HardDiskSerialNumber;
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(machine));
                return BitConverter.ToString(hash, 0, 8).Replace("-", "");
            }
        }
    }
}

using System;
using System.Net.NetworkInformation;

namespace BarcodeSplitting {
    internal partial class SystemInfo {
        private string C1 { get; set; }
        private string C2 { get; set; }
        private string C3 { get; set; }
        private int C4 { get; set; }
        private int C5 { get; set; }
        private int C6 { get; set; }
        private string C7 { get; set; }
        private string C8 { get; set; }
        private string C9 { get; set; }

        /// <summary>
        /// Creates the encrypted host information line.
        /// </summary>
        /// <returns>Encrypted host line.</returns>
        internal string GetEncryptedHostInfo() {
            string ipAddress = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            if (string.IsNullOrEmpty(ipAddress))
                ipAddress = "NULL0123";

            C1 = System.Environment.MachineName + "." + ipAddress;

            C3 = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString().Substring(0);

            if (AppConfig.ConfigDataList != null)
                C4 = AppConfig.ConfigDataList.Count;
            else
                C4 = 0;

            int subscriptionQuantity = 0;
            int trialDayTotal = 0;

            HardwareInfo.GetTrialAndSubscriptionInfo(out trialDayTotal, out subscriptionQuantity);

            C5 = trialDayTotal;
            C6 = subscriptionQuantity;
            C8 = FeatureFlags.Company;
            string toEncrypt = "{0}|{1}|{2}|{3}|{4}|{5}";

            string line =
                String.Format(toEncrypt, C1, C3, C4, C5, C6, C8);
            return CryptoHelper.EncryptRsa(line);
        }

        /// <summary>
        /// Creates the encrypted product information line.
        /// </summary>
        /// <returns>Encrypted product line.</returns>
        internal string GetEncryptedProductInfo() {
            if (!string.IsNullOrEmpty(FeatureFlags.SerialNumber))
                C2 = FeatureFlags.SerialNumber;
            else
                C2 = "NO SERIAL NUMBER";

            C7 = HardwareInfo.GetHardwareId();

            C9 = FeatureFlags.Edition;
            string userName = Environment.UserName;
            Version os = Environment.OSVersion.Version;
            string timeOfServerInstall = FeatureFlags.GetServerInstallTime();
            string toEncrypt = "{0}|{1}|{2}|{3}|{4}|{5}";

            string line =
                String.Format(toEncrypt, C2, C7, C9, userName, os,
                              timeOfServerInstall);
            return CryptoHelper.EncryptRsa(line);
        }
    }
}

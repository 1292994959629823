using System.Configuration;
using NLog;

namespace BarcodeSplitting
{
    /// <summary>
    /// The exe's appSettings (BarcodeSplitting.exe.config).
    /// </summary>
    internal static class AppSettings
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The setting's value, or "" when the key is missing.
        /// </summary>
        internal static string readGlobalSettings(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }

        /// <summary>
        /// Reads the appSettings section again from the config file, so changed settings apply
        /// from now on, and logs them.
        /// </summary>
        internal static void readGlobalSettings()
        {
            ConfigurationManager.RefreshSection("appSettings");
            foreach (string key in ConfigurationManager.AppSettings.AllKeys)
                Logger.Trace(" Global setting {0} = '{1}'", key, readGlobalSettings(key));
        }
    }
}

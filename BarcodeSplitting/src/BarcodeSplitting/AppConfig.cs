using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using BarcodeOCR.Contracts.Configuration;

namespace BarcodeSplitting
{
    /// <summary>
    /// The configuration file: an XmlSerializer document of List&lt;ConfigurationData&gt;
    /// (root element ArrayOfConfigurationData), named Configuration.xml, in the configuration
    /// folder (Logger2.ConfigurationFolder).
    /// </summary>
    internal class AppConfig
    {
        internal const string ConfigurationFileName = "Configuration.xml";

        /// <summary>
        /// The configurations in use.
        /// </summary>
        internal static List<ConfigurationData> ConfigDataList { get; set; }

        internal static string ConfigurationFilePath
        {
            get { return Path.Combine(Logger2.ConfigurationFolder, ConfigurationFileName); }
        }

        /// <summary>
        /// Reads the configuration file. A missing file throws FileNotFoundException.
        /// </summary>
        internal List<ConfigurationData> GetConfigurations()
        {
            string path = ConfigurationFilePath;
            Logger2.Debug("Reading configurations from " + path);
            XmlSerializer serializer = new XmlSerializer(typeof(List<ConfigurationData>));
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return (List<ConfigurationData>)serializer.Deserialize(stream);
            }
        }
    }
}

using System.IO;
using BarcodeOCR.Contracts.Configuration;

namespace BarcodeSplitting
{
    /// <summary>
    /// A folder watcher that carries the configuration of the folder it watches.
    /// </summary>
    internal class WatcherFolder : FileSystemWatcher
    {
        public ConfigurationData ConfigData { get; set; }
    }
}

using System.Timers;
using BarcodeOCR.Contracts.Configuration;

namespace BarcodeSplitting
{
    /// <summary>
    /// The time limit timer of the file being processed: carries its configuration and path.
    /// </summary>
    internal class HangTimer : Timer
    {
        public ConfigurationData ConfigData { get; set; }
        public string OcrDocument { get; set; }
    }
}

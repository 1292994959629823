using System.Collections.Generic;
using BarcodeOCR.Contracts.Configuration;

namespace BarcodeSplitting
{
    /// <summary>
    /// Running numbers for the #PAGENUMBER# and #DOCPAGENUMBER# rename tokens.
    /// </summary>
    internal static class IdFormatter
    {
        private static readonly Dictionary<string, int> Counters = new Dictionary<string, int>();

        /// <summary>
        /// The next running number of the configuration's output names in this run: 1, 2, 3, ...
        /// </summary>
        internal static int GetPageNumber(ConfigurationData config, bool separateByPage)
        {
            return Next("config:" + (config != null ? config.ConfigurationGuid.ToString() : ""));
        }

        /// <summary>
        /// The page number within the document: a document separated by page counts its pages
        /// 1, 2, 3, ...; a document that is not separated is one part, page 1.
        /// </summary>
        internal static int GetDocPageNumber(bool separateByPage)
        {
            return separateByPage ? Next("docpage") : 1;
        }

        private static int Next(string key)
        {
            lock (Counters)
            {
                int value;
                Counters.TryGetValue(key, out value);
                value++;
                Counters[key] = value;
                return value;
            }
        }
    }
}

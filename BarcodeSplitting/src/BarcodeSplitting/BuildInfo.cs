using System;

namespace BarcodeSplitting
{
    internal static class BuildInfo
    {
        /// <summary>
        /// The logical processors this process can use.
        /// </summary>
        internal static int CoresCount
        {
            get { return Environment.ProcessorCount; }
        }
    }
}

/*
 * Plain data holder describing one processed document: source, destination and backup paths, page
 * range and page counts, the configuration it was processed under, its per-page results, the
 * barcode used, and a result flag with an error reason.
 */
using System;
using System.Collections.Generic;

namespace BarcodeOCR.PowerShellModels
{
    public class Document
    {
        /// <summary>
        /// Pages starts as an empty list, so callers can add pages without first checking for null.
        /// </summary>
        public Document()
        {
            Pages = new List<Page>();
        }

        public bool Result { get; set; }
        public string UsedBarcode { get; set; }
        public string SourceFilePath { get; set; }
        public string DestinationFilePath { get; set; }
        public string BackupFilePath { get; set; }
        public string ErrorReason { get; set; }
        public int StartPage { get; set; }
        public int EndPage { get; set; }
        public int NumberOfPages { get; set; }
        public int NumberOfRemovedPages { get; set; }
        public string ConfigurationName { get; set; }
        public string ConfigurationGuid { get; set; }
        public string ConfigurationFilePath { get; set; }
        public List<Page> Pages { get; set; }
        public string Subfolder { get; set; }
        public DateTime ProcessingStartTime { get; set; }

    }
}

using System;
using System.Collections.Generic;
using BarcodeOCR.Contracts.Configuration;

namespace BarcodeOCR.Contracts.Models
{
    /// <summary>
    /// One queued input file with its configuration and what processing learns about it. Queue
    /// entries are ordered by CompareAbleDate, earliest first.
    /// </summary>
    public class QueueData : IComparable<QueueData>, IComparable
    {
        public QueueData()
        {
            // Both times default to the moment the entry is made: the configured delay counts
            // from here, and entries made earlier are taken first.
            DateTime now = DateTime.Now;
            FileProcessStartTime = now;
            CompareAbleDate = now;
            PageSizeInformations = new List<PageSizeInformations>();
            RecognizedTextOnPages = new Dictionary<int, string>();
        }

        public string FilePath { get; set; }
        public ConfigurationData ConfigData { get; set; }
        public DateTime FileProcessStartTime { get; set; }
        public DateTime CompareAbleDate { get; set; }
        public string FullBackupPath { get; set; }
        public bool ImageIsMultiPageTiffFile { get; set; }
        public List<PageSizeInformations> PageSizeInformations { get; set; }
        public List<CustomBarcode> RecognitionResultsTotal { get; set; }
        public Dictionary<int, string> RecognizedTextOnPages { get; set; }

        public int CompareTo(QueueData other)
        {
            if (other == null)
                return 1;
            return CompareAbleDate.CompareTo(other.CompareAbleDate);
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as QueueData);
        }
    }
}

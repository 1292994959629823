/*
 * Holds one file path in a mutable property, with no validation; it may be null.
 */
namespace BarcodeOCR.Core.Output
{
    public class FileQueueEntry
    {
        private string filePath;

        public FileQueueEntry()
        {
        }

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }
    }
}

namespace BarcodeOCR.Core.Models
{
    public class EATuple
    {
        string filePath;
        string barcode;
        bool result;

        #region Constructor
        public EATuple()
        {
        }
        #endregion

        #region Properties
        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }
        public string Barcode
        {
            get { return barcode; }
            set { barcode = value; }
        }
        public bool Result
        {
            get { return result; }
            set { result = value; }
        }
        #endregion
    }
}

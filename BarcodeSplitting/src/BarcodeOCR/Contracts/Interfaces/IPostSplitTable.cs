using System.Collections.Generic;
using BarcodeOCR.Contracts.Models;

namespace BarcodeOCR.Contracts.Interfaces
{
    /// <summary>
    /// Plug-in (MEF export from the plug-in folder) that may change the split table of a file
    /// before its documents are written.
    /// </summary>
    public interface IPostSplitTable
    {
        void ChangeSplitTable(ref QueueData queueData, ref CustomBarcode[] barcodes, ref List<SplitCommandTableModel> splitTable, ref int pageCount);
    }
}

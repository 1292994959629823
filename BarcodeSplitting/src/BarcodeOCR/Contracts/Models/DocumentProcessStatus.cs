namespace BarcodeOCR.Contracts.Models
{
    /// <summary>
    /// Outcome of processing one output document.
    /// </summary>
    public enum DocumentProcessStatus
    {
        Success = 0,
        Fail = 1
    }
}

namespace BarcodeOCR.Contracts.Interfaces
{
    /// <summary>
    /// Plug-in contract imported after an output file is saved; nothing calls a member of it.
    /// </summary>
    public interface IPostSaveFile
    {
    }
}

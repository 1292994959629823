namespace BarcodeOCR.Contracts.Interfaces
{
    /// <summary>
    /// Plug-in contract imported before an output file is saved; nothing calls a member of it.
    /// </summary>
    public interface IPreSaveFile
    {
    }
}

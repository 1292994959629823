namespace BarcodeOCR.Contracts.Models.Renaming
{
    /// <summary>
    /// One file name replacement rule: Source text in an output name is replaced by Destination,
    /// itself a rename mask.
    /// </summary>
    public class Replacement
    {
        public string Source { get; set; }
        public string Destination { get; set; }
    }
}

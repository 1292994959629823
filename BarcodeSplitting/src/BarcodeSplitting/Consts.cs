namespace BarcodeSplitting
{
    /// <summary>
    /// Named texts and folder names of the split rules (plain text, not hidden).
    /// </summary>
    internal static class Consts
    {
        /// <summary>Name of the plug-in folder below the base folder (Logger2.CONTAINERDIRECTORY).</summary>
        internal const string PREPROCESSDIRECTORY = "PlugIns";
        internal const string UNABLE_TO_SPLIT_NO_BARCODE = "Unable to split: no barcode found";
        internal const string POST_SPLIT_METHOD_NOT_EXISTS = "No post split table plug-in found. Split table is used as built.";
        internal const string POST_SPLIT_TABLE_EXCEPTION = "Error in post split table plug-in: ";
        internal const string SPLIT_COMMAND = "Saving error document";
        internal const string END_RENAME_BUILDER = "Renaming and splitting finished.";
    }
}

namespace BarcodeSplitting
{
    /// <summary>
    /// The program's hidden strings. Each id stands for its tag "str" + id and nothing else;
    /// where such a string is a name, the tag is that name.
    /// </summary>
    internal static class StringTable
    {
        internal static string ReadString(int id)
        {
            return "str" + id;
        }
    }
}

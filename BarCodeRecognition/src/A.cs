using LicenceTester;

namespace BarCodeRecognition
{
    /// <summary>
    /// The program's shared services: its hidden strings, its licence and its translator.
    /// </summary>
    internal static class A
    {
        public static readonly Licence Licence = new Licence();

        public static class StringTable
        {
            /// <summary>Gives the tag of hidden string <paramref name="n"/>: "str" + n.</summary>
            public static string Get(int n)
            {
                return "str" + n;
            }
        }

        public static class Translator
        {
            /// <summary>There is no other language: the text comes back as it is.</summary>
            public static string Translate(string text)
            {
                return text;
            }
        }
    }
}

using System;
using System.Linq;
using NLog;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;

namespace BarcodeSplitting
{
    /// <summary>
    /// Tells whether a PDF embeds a ZUGFeRD, Factur-X or XRechnung invoice file.
    /// </summary>
    internal static class ZugferdDetector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The names the invoice standards give their embedded XML file.
        /// </summary>
        private static readonly string[] InvoiceFileNames =
        {
            "zugferd-invoice.xml", "factur-x.xml", "xrechnung.xml"
        };

        /// <summary>
        /// True when a file of the EmbeddedFiles name tree of the PDF has an invoice file name.
        /// </summary>
        internal static bool IfPdfIsZugferd(string filePath)
        {
            try
            {
                using (PdfDocument document = PdfReader.Open(filePath, PdfDocumentOpenMode.Import))
                {
                    PdfDictionary names = document.Internals.Catalog.Elements.GetDictionary("/Names");
                    PdfDictionary embeddedFiles = names?.Elements.GetDictionary("/EmbeddedFiles");
                    return embeddedFiles != null && HasInvoiceFile(embeddedFiles);
                }
            }
            catch (Exception ex)
            {
                Logger.Trace(" ZUGFeRD check of '" + filePath + "' failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Walks a name tree node: its /Names array holds key and file specification pairs, its
        /// /Kids the child nodes.
        /// </summary>
        private static bool HasInvoiceFile(PdfDictionary node)
        {
            PdfArray entries = node.Elements.GetArray("/Names");
            if (entries != null)
            {
                for (int i = 0; i + 1 < entries.Elements.Count; i += 2)
                {
                    PdfDictionary fileSpec = Resolve(entries.Elements[i + 1]) as PdfDictionary;
                    if (IsInvoiceName(Resolve(entries.Elements[i]))
                        || (fileSpec != null && (IsInvoiceName(Resolve(fileSpec.Elements["/UF"])) || IsInvoiceName(Resolve(fileSpec.Elements["/F"])))))
                        return true;
                }
            }
            PdfArray kids = node.Elements.GetArray("/Kids");
            if (kids != null)
            {
                foreach (PdfItem kid in kids.Elements)
                {
                    PdfDictionary child = Resolve(kid) as PdfDictionary;
                    if (child != null && HasInvoiceFile(child))
                        return true;
                }
            }
            return false;
        }

        private static PdfItem Resolve(PdfItem item)
        {
            PdfReference reference = item as PdfReference;
            return reference != null ? reference.Value : item;
        }

        private static bool IsInvoiceName(PdfItem item)
        {
            PdfString name = item as PdfString;
            return name != null && InvoiceFileNames.Any(n => string.Equals(name.Value, n, StringComparison.OrdinalIgnoreCase));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using BarcodeOCR.Contracts.Configuration;
using BarcodeOCR.Contracts.Models;
using BarcodeOCR.Core;
using BarcodeSplitting;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using Xunit;
using ZXing;
using ZXing.Common;

// The service keeps static state (configurations, counters, the status endpoint): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BarcodeOCR.Tests
{
    /// <summary>Makes the tests' files, configurations and folders. Page n of a made file is 320 x (300 + 20 n) pixels, so an output's page proportions tell which source pages it holds.</summary>
    internal static class TestFiles
    {
        /// <summary>A fresh folder with In/, Out/ and Error/ inside.</summary>
        public static string NewRoot()
        {
            string root = Path.Combine(Path.GetTempPath(), "bocrtest_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            foreach (string sub in new[] { "In", "Out", "Error" })
                Directory.CreateDirectory(Path.Combine(root, sub));
            return root;
        }

        /// <summary>A configuration watching root/In, writing to root/Out and root/Error (paths end with a separator), with no delay and no renaming.</summary>
        public static ConfigurationData Config(string root, Action<ConfigurationData> set = null)
        {
            ConfigurationData config = new ConfigurationData
            {
                ConfigurationName = "Test",
                WatcherFolderPath = new List<string> { Path.Combine(root, "In") + "/" },
                DestinationFolderPath = Path.Combine(root, "Out") + "/",
                ErrorFolderPath = Path.Combine(root, "Error") + "/",
                ConvertImagesToPdf = true,
                TargetDuplicatesWithID = true,
                ErrorDuplicatesID = true,
            };
            set?.Invoke(config);
            return config;
        }

        /// <summary>One page; each code is "text" (Code 128) or "FORMAT:text" (e.g. "QR_CODE:folder").</summary>
        public static Bitmap Page(int number, params string[] codes)
        {
            Bitmap page = new Bitmap(320, 300 + 20 * number, PixelFormat.Format24bppRgb);
            page.SetResolution(72, 72);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                int y = 10;
                foreach (string code in codes)
                {
                    string[] parts = code.Split(new[] { ':' }, 2);
                    BarcodeFormat format = parts.Length == 2 ? (BarcodeFormat)Enum.Parse(typeof(BarcodeFormat), parts[0]) : BarcodeFormat.CODE_128;
                    bool square = format != BarcodeFormat.CODE_128;
                    BarcodeWriter writer = new BarcodeWriter { Format = format, Options = new EncodingOptions { Width = square ? 200 : 280, Height = square ? 200 : 80, Margin = 4 } };
                    using (Bitmap symbol = writer.Write(parts[parts.Length - 1]))
                    {
                        g.DrawImage(symbol, 20, y, symbol.Width, symbol.Height);
                        y += symbol.Height + 20;
                    }
                }
            }
            return page;
        }

        /// <summary>A PDF, one page per entry of pages (the codes on that page); encrypted with a password, or with an embedded invoice file.</summary>
        public static string Pdf(string path, string[][] pages, bool encrypt = false, string embeddedFile = null)
        {
            using (PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument())
            {
                for (int i = 0; i < pages.Length; i++)
                {
                    using (Bitmap bitmap = Page(i + 1, pages[i]))
                    using (MemoryStream png = new MemoryStream())
                    {
                        bitmap.Save(png, ImageFormat.Png);
                        png.Position = 0;
                        PdfSharp.Pdf.PdfPage page = document.AddPage();
                        page.Width = XUnit.FromPoint(bitmap.Width);
                        page.Height = XUnit.FromPoint(bitmap.Height);
                        using (XGraphics g = XGraphics.FromPdfPage(page))
                        using (XImage image = XImage.FromStream(png))
                            g.DrawImage(image, 0, 0, bitmap.Width, bitmap.Height);
                    }
                }
                if (embeddedFile != null)
                    document.AddEmbeddedFile(embeddedFile, new MemoryStream(new byte[] { 60, 120, 47, 62 }));
                if (encrypt)
                    document.SecuritySettings.UserPassword = document.SecuritySettings.OwnerPassword = "secret";
                document.Save(path);
            }
            return path;
        }

        /// <summary>A multi-page TIFF written through the project's own TiffWriter, one frame per entry of pages.</summary>
        public static string Tiff(string path, params string[][] pages)
        {
            for (int i = 0; i < pages.Length; i++)
            {
                string png = path + ".page.png";
                using (Bitmap bitmap = Page(i + 1, pages[i]))
                    bitmap.Save(png, ImageFormat.Png);
                TiffWriter.WriteFrames(png, new[] { 1 }, path, i > 0);
                File.Delete(png);
            }
            return path;
        }

        /// <summary>A TIFF of count pages without barcodes.</summary>
        public static string BlankTiff(string path, int count)
        {
            return Tiff(path, Enumerable.Range(0, count).Select(i => new string[0]).ToArray());
        }

        /// <summary>The source page numbers an output holds (read back from the page heights), in order.</summary>
        public static List<int> Pages(string path)
        {
            if (Path.GetExtension(path).ToLower() == ".pdf")
                using (PdfSharp.Pdf.PdfDocument document = PdfReader.Open(path, PdfDocumentOpenMode.Import))
                    return document.Pages.Cast<PdfSharp.Pdf.PdfPage>().Select(p => (int)Math.Round((p.Height.Point * 320 / p.Width.Point - 300) / 20)).ToList();
            List<int> pages = new List<int>();
            using (Image image = Image.FromFile(path))
            {
                for (int i = 0; i < TiffPageCounter.CountFrames(image); i++)
                {
                    image.SelectActiveFrame(FrameDimension.Page, i);
                    pages.Add((int)Math.Round((image.Height * 320.0 / image.Width - 300) / 20));
                }
            }
            return pages;
        }

        /// <summary>The file names below a folder (relative, '/'-separated), sorted.</summary>
        public static string[] Files(string folder)
        {
            if (!Directory.Exists(folder))
                return new string[0];
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(folder.TrimEnd('/').Length + 1)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        /// <summary>Each output below a folder with the source pages it holds, e.g. "A.pdf:1,2".</summary>
        public static string[] Outputs(string folder)
        {
            return Files(folder).Select(f => f + ":" + string.Join(",", Pages(Path.Combine(folder, f)))).ToArray();
        }

        public static CustomBarcode Code(string text, int page, string type = "CODE_128")
        {
            return new CustomBarcode { BarcodeString = text, Page = page, Type = type, SourceInformation = new GenericBarcode { BarcodeString = text, TypeString = type } };
        }

        public static QueueData Queued(ConfigurationData config, string file)
        {
            return new QueueData { FilePath = file, ConfigData = config, ImageIsMultiPageTiffFile = file.EndsWith(".tif") };
        }

        public static object Call(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>A SplitDocuments watching the given configurations (InitSplitDirectoriesFsw), with its 2-second queue timer stopped so the test drives the ticks.</summary>
        public static SplitDocuments Watch(params ConfigurationData[] configs)
        {
            AppConfig.ConfigDataList = configs.ToList();
            SplitDocuments service = new SplitDocuments();
            service.InitSplitDirectoriesFsw();
            Field<System.Timers.Timer>(service, "_splitDocumentsTimer").Stop();
            Field<System.Threading.Timer>(service, "sendQueueLengthToUiTimer").Dispose();
            return service;
        }

        /// <summary>The queued paths' file names, in the order they will be taken.</summary>
        public static string[] Queue(SplitDocuments service)
        {
            return Field<BarcodeOCR.Core.Collection.PriorityQueue<QueueData>>(service, "_splitDocumentsQueue").ToArray().Cast<QueueData>()
                .OrderBy(q => q.CompareAbleDate).Select(q => Path.GetFileName(q.FilePath)).ToArray();
        }

        /// <summary>Waits until the condition holds, up to the given seconds.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
                System.Threading.Thread.Sleep(50);
            return condition();
        }
    }
}

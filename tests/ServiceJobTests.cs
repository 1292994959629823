/*
 * Tests the barcode splitting service against real folders. ServiceTest gives each test a fresh
 * root with In, Out and Error folders, and builds PDFs and TIFFs carrying given barcodes through
 * helpers imported from TestFiles. ServiceJobTests covers the queue, processing, naming, the split
 * modes, plug-ins, the network check and the timers, often by invoking private handlers by
 * reflection. StartedService writes a configuration file and starts watching it once for its test
 * class. StartedServiceTests then checks which folders are served and what the status endpoint
 * sends over a duplex WCF client. AppConfig.ConfigDataList is static state shared by all of these,
 * so tests null it when they finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BarcodeOCR.Contracts.Configuration;
using BarcodeOCR.Contracts.Interfaces;
using BarcodeOCR.Contracts.Models;
using BarcodeOCR.Core;
using BarcodeSplitting;
using Xunit;
using static BarcodeOCR.Tests.TestFiles;

namespace BarcodeOCR.Tests
{
    /// <summary>A fresh In/Out/Error folder per test; removed afterwards (and dropped from AppConfig first, so no background check probes a vanished folder).</summary>
    public abstract class ServiceTest : IDisposable
    {
        /// <summary>
        /// Evaluated per test class instance. xUnit creates a new instance for each test, so every
        /// test gets a root of its own.
        /// </summary>
        protected readonly string Root = NewRoot();
        protected string In => Path.Combine(Root, "In");
        protected string Out => Path.Combine(Root, "Out");
        protected string Err => Path.Combine(Root, "Error");

        public virtual void Dispose()
        {
            // Clears the whole list, not only this test's entries, whenever any configuration
            // writes under this root.
            if (AppConfig.ConfigDataList != null && AppConfig.ConfigDataList.Any(c => c.DestinationFolderPath.StartsWith(Root)))
                AppConfig.ConfigDataList = null;
            // An IOException, such as a file still held open, leaves the folder behind instead of
            // failing the test. Other exceptions still propagate.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }

        /// <summary>A PDF in the watched folder, one page per entry (its barcodes).</summary>
        protected string PdfIn(string name, params string[][] pages) => Pdf(Path.Combine(In, name), pages);

        /// <summary>Runs the service's ProcessFile on a file, as the queue timer does.</summary>
        protected CustomBarcode[] Process(ConfigurationData config, string file) => new SplitDocuments().ProcessFile(Queued(config, file), file);
    }

    /// <summary>One test per service job, from behind the licence check where the job sits behind it.</summary>
    public class ServiceJobTests : ServiceTest
    {
        [Fact]
        public void Start_LogsLicenceRefusalAndWatchesNothing()
        {
            // Nulled first, so the assertion at the end shows that RunStartup loaded no
            // configurations.
            AppConfig.ConfigDataList = null;
            // Remembers the log's current length, or 0 if there is no log yet, so that only lines
            // this startup writes are read.
            long before = File.Exists(ProcessLog.LogFilePath) ? new FileInfo(ProcessLog.LogFilePath).Length : 0;

            StartupTasks.RunStartup();

            string added;
            using (FileStream log = File.OpenRead(ProcessLog.LogFilePath))
            using (StreamReader reader = new StreamReader(log))
            {
                // The seek comes before any read, so the reader's buffer starts at the old end of
                // the log.
                log.Seek(before, SeekOrigin.Begin);
                added = reader.ReadToEnd();
            }
            Assert.Contains(added.Split('\n'), line => line.Contains(";ERROR;") && line.Contains("str11486"));
            Assert.Null(AppConfig.ConfigDataList);
        }

        [Fact]
        public void Queue_ExistingAndNewFilesQueuedOnceAndTakenOneAtATime()
        {
            // old.pdf is present before Watch, so its queuing cannot come from a watcher event.
            // new.pdf appears after watching starts.
            PdfIn("old.pdf", new[] { "OLD-1" });
            SplitDocuments service = Watch(Config(Root));
            PdfIn("new.pdf", new[] { "NEW-1" });
            Assert.True(WaitFor(() => Queue(service).Contains("new.pdf")));
            File.Move(Path.Combine(In, "new.pdf"), Path.Combine(In, "renamed.pdf"));
            Assert.True(WaitFor(() => Queue(service).Contains("renamed.pdf")));
            // Raises a second Created event for a name already queued. The queue must still list
            // it once.
            Call(service, "SplitDocumentService_Created", new WatcherFolder { ConfigData = Config(Root) }, new FileSystemEventArgs(WatcherChangeTypes.Created, In, "renamed.pdf"));
            Assert.Equal(new[] { "old.pdf", "new.pdf", "renamed.pdf" }, Queue(service));

            // Each tick takes one entry, in queue order. The first tick yields only OLD-1.pdf.
            Call(service, "_splitDocumentsTimer_Elapsed", null, null);
            Assert.Equal(new[] { "OLD-1.pdf" }, Files(Out));
            Call(service, "_splitDocumentsTimer_Elapsed", null, null);
            // Of the next two ticks, the one for new.pdf finds no file, and renamed.pdf yields
            // NEW-1.pdf. The result is one new output, not two.
            Call(service, "_splitDocumentsTimer_Elapsed", null, null);
            Assert.Equal(new[] { "NEW-1.pdf", "OLD-1.pdf" }, Files(Out));
            Assert.Empty(Queue(service));
        }

        [Fact]
        public void Pdf_CopiedOncePerBarcodeAndSourceRemoved()
        {
            // Two pages, each with its own barcode. Each output is expected to hold both pages, so
            // the whole file is copied once per barcode.
            string file = PdfIn("scan.pdf", new[] { "INV-1" }, new[] { "INV-2" });
            Process(Config(Root), file);
            Assert.Equal(new[] { "INV-1.pdf:1,2", "INV-2.pdf:1,2" }, Outputs(Out));
            Assert.False(File.Exists(file));
            // The result log under Logger2.LogDirectory must name the outputs.
            Assert.Contains("INV-2.pdf", File.ReadAllText(Path.Combine(Logger2.LogDirectory, DocumentFileOperations.ResultLogFileName)));
        }

        [Fact]
        public void EncryptedPdf_MovedToErrorFolder()
        {
            // Encrypted, so it lands in the Error folder and nothing is written to Out.
            string file = Pdf(Path.Combine(In, "locked.pdf"), new[] { new[] { "INV-1" } }, encrypt: true);
            Process(Config(Root), file);
            Assert.Equal(new[] { "locked.pdf" }, Files(Err));
            Assert.Empty(Files(Out));
        }

        [Fact]
        public void Zugferd_DetectedAndMovedToZugferdFolder()
        {
            // One page without barcodes, plus an embedded factur-x.xml. plain.pdf also has one
            // barcode-free page but no embedded file, so the XML is the only difference.
            string invoice = Pdf(Path.Combine(In, "invoice.pdf"), new[] { new string[0] }, embeddedFile: "factur-x.xml");
            string plain = PdfIn("plain.pdf", new string[0]);
            Assert.False(ZugferdDetector.IfPdfIsZugferd(plain));
            Assert.True(ZugferdDetector.IfPdfIsZugferd(invoice));
            // The code after the licence's feature check:
            DocumentFileOperations.MoveFileToZugferdFolder(invoice, Config(Root));
            // The file ends up in a ZUGFeRD subfolder of Out.
            Assert.Equal(new[] { "ZUGFeRD/invoice.pdf" }, Files(Out));
        }

        [Fact]
        public void Aztec_ItsBarcodesComeFirst()
        {
            // The Aztec search reads page 1 of a PDF when splitting is on; the general reader reads every page.
            string file = PdfIn("aztec.pdf", new[] { "AZTEC:AZ-1" }, new[] { "CODE-2" });
            // BarCodeType is a comma-separated list. The entries typed "barcode" must come first
            // and include AZ-1, and the general reader's CODE-2 comes last.
            CustomBarcode[] barcodes = Process(Config(Root, c => c.BarCodeType = "Aztec,CODE_128"), file);
            Assert.Equal("barcode", barcodes[0].Type);
            Assert.Contains(barcodes.TakeWhile(b => b.Type == "barcode"), b => b.BarcodeString == "AZ-1");
            Assert.Equal("CODE-2", barcodes.Last().BarcodeString);
            // A multi-page TIFF is read frame by frame, each frame through a stream of its own.
            string tiff = Tiff(Path.Combine(In, "aztec.tif"), new[] { "CODE-3" }, new string[0]);
            // Here the second page has no barcode, so CODE-3 must be reported on page 1, the first
            // frame.
            List<CustomBarcode> frames = new AztecBarcodeSearcher().ReadBarcodes(Queued(Config(Root, c => c.BarCodeType = "Aztec,CODE_128"), tiff), true, null);
            Assert.Contains(frames, b => b.BarcodeString == "CODE-3" && b.Page == 1);
        }

        /// <summary>An image file split by each mode, from behind the monthly page limit: the barcodes read as ProcessFile reads them, then the mode's splitter.</summary>
        [Theory]
        [InlineData("duplex", new[] { "A.pdf:1,2", "B.pdf:3,4" })]
        [InlineData("stacks", new[] { "A.pdf:1,2", "B.pdf:3,4" })]
        [InlineData("rename", new[] { "A.pdf:1,2,3,4" })]
        [InlineData("single", new[] { "A.pdf:1", "B.pdf:3", "Error/Undefined-1.pdf:4", "Error/Undefined.pdf:2" })]
        [InlineData("gaps", new[] { "A.pdf:2", "B.pdf:4" })]
        [InlineData("missing", new[] { "A.pdf:1", "B.pdf:3", "Error/Undefined-1.pdf:4", "Error/Undefined.pdf:2" })]
        [InlineData("grouped", new[] { "A.pdf:1,2", "B.pdf:3,4" })]
        [InlineData("sequence", new[] { "A.pdf:1,2", "B.pdf:3,4" })]
        public void Image_SplitByEachMode(string mode, string[] expected)
        {
            // The pages are A, blank, B, blank. For example, rename keeps all four pages under A,
            // and gaps keeps only page 2 for A and page 4 for B. Single and missing send the blank
            // pages to Error as Undefined.pdf and Undefined-1.pdf.
            Assert.Equal(expected, SplitImage(mode, new[] { "A" }, new string[0], new[] { "B" }, new string[0]));
        }

        /// <summary>Makes a TIFF of the given pages in the watched folder, reads it and splits it by the mode; gives the outputs (Out, and Error/ for the error folder) with their source pages.</summary>
        internal string[] SplitImage(string mode, params string[][] pages) => SplitImage(mode, null, pages);

        internal string[] SplitImage(string mode, Action<ConfigurationData> set, params string[][] pages)
        {
            ConfigurationData config = Config(Root, c =>
            {
                // Set before the caller's action runs, so a test can override the stack size of 2.
                c.SplitIntoNStacksStackSize = 2;
                set?.Invoke(c);
            });
            string file = Tiff(Path.Combine(In, "stack.tif"), pages);
            QueueData qd = Queued(config, file);
            bool stop = true;
            // The page count is passed as the number of page entries given, so blank pages count
            // too.
            CustomBarcode[] barcodes = new BarcodeReaderService().RecognizeBarcodes(qd, true, null, ref stop, pages.Length);
            SplitBy(mode, qd, barcodes, pages.Length);
            // A source left in the watched folder shows as "In/...".
            return Outputs(Out).Concat(Outputs(Err).Select(o => "Error/" + o)).Concat(Files(In).Select(f => "In/" + f)).ToArray();
        }

        internal static void SplitBy(string mode, QueueData qd, CustomBarcode[] barcodes, int pageCount)
        {
            // An unknown mode splits nothing, so the result would list only the untouched source
            // as "In/stack.tif".
            switch (mode)
            {
                case "duplex": PageSplitter.SplitDocument(qd, barcodes, pageCount); break;
                case "stacks": StackSplitter.SplitDocument(qd, barcodes, pageCount); break;
                case "rename": StackRenamer.SplitFile(qd, barcodes, pageCount); break;
                case "single": SinglePageSplitter.SplitDocumentsIntoPages(qd, barcodes, pageCount); break;
                case "gaps": new BarcodeSplitter().SplitByPageGaps(qd, barcodes, pageCount); break;
                case "missing": new BarcodeSplitter().SplitByMissingPages(qd, barcodes, pageCount); break;
                case "grouped": new BarcodeSplitter().SplitByGroupedBarcodes(qd, barcodes, pageCount); break;
                case "sequence": new BarcodeSplitter().SplitByBarcodeSequence(qd, barcodes, pageCount); break;
            }
        }

        [Fact]
        public void OutputNames_MasksReplacementsAndInvalidCharacters()
        {
            ConfigurationData config = Config(Root, c =>
            {
                c.FileNameReplacements.Add(new BarcodeOCR.Contracts.Models.Renaming.Replacement { Source = "INV", Destination = "Invoice" });
                c.Prepend = true;
                c.PrependText = "#YEAR#_";
                c.Append = true;
                c.AppendText = "_#ORIGINALFILENAME#";
                c.ReplaceInvalidCharacters = true;
            });
            // Worked example: "INV:7?" becomes "Invoice:7?" by the replacement, and then
            // "Invoice_7_" once ':' and '?' are replaced. Prepending the year with '_' and
            // appending "_" plus the original name "scan" gives "<year>_Invoice_7__scan.pdf".
            SplitCommandTableModel command = FileNameBuilder.AssignOutputPath(Queued(config, Path.Combine(In, "scan.pdf")), new SplitCommandTableModel("INV:7?", new List<int> { 1 }, false));
            // A doubled '/' in the built path is collapsed before comparing with Path.Combine's
            // form.
            Assert.Equal(Path.Combine(Out, DateTime.Now.Year + "_Invoice_7__scan.pdf"), command.FullOutputPath.Replace("//", "/"));
        }

        [Fact]
        public void SubfolderScript_GivesSubfolderAndFileName()
        {
            string script = Path.Combine(Root, "subfolder.ps1");
            // The script takes one parameter and returns a hashtable with two keys, as the script
            // names them. One value is "By" plus the used barcode and the other is "Named". The
            // expected "ByINV-1/Named.pdf" shows them becoming the subfolder and the file name.
            File.WriteAllText(script, "param($str55461)\n@{ str55651 = 'By' + $str55461.UsedBarcode; str55680 = 'Named' }\n");
            string file = PdfIn("scan.pdf", new[] { "INV-1" });
            ConfigurationData config = Config(Root, c => { c.UseSubfolderScript = true; c.SubfolderScriptPath = script; });
            // Passes the barcode list directly, so no barcode reading is involved.
            FileSplitter.SplitFileByBarcodes(Queued(config, file), new[] { Code("INV-1", 1) });
            Assert.Equal(new[] { "ByINV-1/Named.pdf" }, Files(Out));
        }

        [Fact]
        public void PlugIn_ChangesSplitTable()
        {
            string plugIns = Logger2.CONTAINERDIRECTORY + Consts.PREPROCESSDIRECTORY;
            Directory.CreateDirectory(plugIns);
            // Copies this test assembly into the plug-in folder. The MEF Export attribute on
            // RenamingPlugIn makes it the IPostSplitTable found there.
            File.Copy(typeof(RenamingPlugIn).Assembly.Location, Path.Combine(plugIns, "TestPlugIn.dll"), true);
            try
            {
                RenamingPlugIn.Active = true;
                string file = BlankTiff(Path.Combine(In, "stack.tif"), 2);
                // A blank two-page TIFF with barcode A given for page 1, so the plug-in's rename
                // is the only source of "CHANGED-".
                new BarcodeSplitter().SplitByBarcodeSequence(Queued(Config(Root), file), new[] { Code("A", 1) }, 2);
                Assert.Equal(new[] { "CHANGED-A.pdf:1,2" }, Outputs(Out));
            }
            finally
            {
                // Switches the plug-in off and removes the folder even when the assertion fails,
                // so other splits in the run are not renamed.
                RenamingPlugIn.Active = false;
                Directory.Delete(plugIns, true);
            }
        }

        [Fact]
        public void NetworkCheck_ReinitialisesWatchersAndRequeues()
        {
            ConfigurationData config = Config(Root);
            SplitDocuments service = Watch(config);
            // With every folder present and nothing waiting, the check passes.
            Assert.True(service.ValidateIfAllNetworkFoldersStillExist(false));
            File.WriteAllText(Path.Combine(In, "lost.pdf"), "x");
            Assert.True(WaitFor(() => Queue(service).Length == 1));
            // Replaces the queue with an empty one. lost.pdf now sits in In unqueued, and the
            // check returns false.
            SetField(service, "_splitDocumentsQueue", new BarcodeOCR.Core.Collection.PriorityQueue<QueueData>());
            Assert.False(service.ValidateIfAllNetworkFoldersStillExist(false));

            // Backdates the last check by six minutes, so the next tick treats a network check as
            // due.
            SetField(service, "_lastCheckForAvailableNetworkFolders", DateTime.Now.AddMinutes(-6));
            // Keeps the current timer so the test can check after the tick that it is no longer
            // running.
            System.Timers.Timer before = Field<System.Timers.Timer>(service, "_splitDocumentsTimer");
            before.Start();
            Call(service, "_splitDocumentsTimer_Elapsed", null, null);
            // Stops whatever timer the field now holds, so it cannot fire on its own during the
            // rest of the run.
            Field<System.Timers.Timer>(service, "_splitDocumentsTimer").Stop();
            Assert.False(before.Enabled);
            // The tick's network check has queued lost.pdf again.
            Assert.Equal(new[] { "lost.pdf" }, Queue(service));
        }

        [Fact]
        public void WatcherError_RebuildsWatcherWhenFolderIsBack()
        {
            // The service watches another folder; only the rebuilt watcher can queue files of this one.
            string other = NewRoot();
            // The service watches only the other root, so a file in this root's In can be queued
            // only by a rebuilt watcher.
            SplitDocuments service = Watch(Config(other));
            WatcherFolder broken = new WatcherFolder { Path = In, ConfigData = Config(Root) };
            // The error handler is called with the broken WatcherFolder as sender, while its
            // folder still exists.
            Call(service, "SplitDocuments_Error", broken, new ErrorEventArgs(new IOException("network gone")));
            File.WriteAllText(Path.Combine(In, "after.pdf"), "x");
            Assert.True(WaitFor(() => Queue(service).Contains("after.pdf")));
            // Cleared by hand because Dispose only clears configurations pointing under Root, and
            // the other root must be removed here.
            AppConfig.ConfigDataList = null;
            Directory.Delete(other, true);
        }

        [Theory]
        [InlineData(false, 60000)]
        [InlineData(true, 90000)]
        public void TimeLimit_IntervalInSeconds(bool longFileProcessing, double milliseconds)
        {
            // Worked values: with LongFileProcessing off the hang timer's interval is 60000 ms (60
            // s), and with it on 90000 ms (90 s).
            SplitDocuments service = Watch(Config(Root, c => c.LongFileProcessing = longFileProcessing));
            PdfIn("scan.pdf", new[] { "INV-1" });
            Assert.True(WaitFor(() => Queue(service).Length == 1));
            Call(service, "_splitDocumentsTimer_Elapsed", null, null);
            // Read after the tick has processed the file, so it is the interval set for that file.
            Assert.Equal(milliseconds, Field<HangTimer>(service, "_isServiceHangedTimer").Interval);
            Assert.Equal(new[] { "INV-1.pdf" }, Files(Out));
        }
    }

    /// <summary>The plug-in of the plug-in test: this test assembly, copied into the plug-in folder, exports it; it acts only while that test runs.</summary>
    [System.ComponentModel.Composition.Export(typeof(IPostSplitTable))]
    public class RenamingPlugIn : IPostSplitTable
    {
        /// <summary>
        /// Static, so the test can switch on and off the instance the service creates. While false,
        /// the plug-in leaves split tables unchanged.
        /// </summary>
        public static bool Active;

        /// <summary>
        /// Rewrites each command's BarcodeText in place: A becomes CHANGED-A, which gives
        /// CHANGED-A.pdf.
        /// </summary>
        public void ChangeSplitTable(ref QueueData queueData, ref CustomBarcode[] barcodes, ref List<SplitCommandTableModel> splitTable, ref int pageCount)
        {
            if (Active)
                foreach (SplitCommandTableModel command in splitTable)
                    command.BarcodeText = "CHANGED-" + command.BarcodeText;
        }
    }
}

namespace BarcodeOCR.Tests
{
    /// <summary>The service as StartWatchingConfigFile starts it (behind the licence check): a configuration file with an enabled and a disabled configuration, its watchers, its queue timer and its status endpoint.</summary>
    public sealed class StartedService : IDisposable
    {
        /// <summary>
        /// One root for a configuration that is served and one for a configuration marked Disabled.
        /// </summary>
        public readonly string Enabled = NewRoot(), Disabled = NewRoot();
        private readonly string saved;

        public StartedService()
        {
            string path = AppConfig.ConfigurationFilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The existing configuration file is kept and restored in Dispose. null means there
            // was none, and the written file is deleted.
            saved = File.Exists(path) ? File.ReadAllText(path) : null;
            List<ConfigurationData> configs = new List<ConfigurationData> { Config(Enabled, c => c.FileProcessStartTime = 2), Config(Disabled, c => c.Disabled = true) };
            // Written in the XmlSerializer form of a List<ConfigurationData>, the type this test
            // serializes.
            using (FileStream stream = File.Create(path))
                new System.Xml.Serialization.XmlSerializer(typeof(List<ConfigurationData>)).Serialize(stream, configs);
            // StartWatchingConfigFile is private and static, so it is invoked by reflection with
            // no arguments.
            typeof(StartupTasks).GetMethod("StartWatchingConfigFile", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, null);
        }

        public void Dispose()
        {
            // The service keeps watching both folders until the run ends, so they stay.
            AppConfig.ConfigDataList = null;
            if (saved == null)
                File.Delete(AppConfig.ConfigurationFilePath);
            else
                File.WriteAllText(AppConfig.ConfigurationFilePath, saved);
        }
    }

    /// <summary>
    /// Multiple concurrency without the synchronization context lets callbacks arrive on WCF
    /// threads at any time, which is why Received is locked.
    /// </summary>
    [System.ServiceModel.CallbackBehavior(ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class QueueListener : BarcodeOCR.Core.Status.ICommunicationCallback
    {
        public readonly List<string> Received = new List<string>();

        public void QueueChanged(List<QueueData> queueEntries)
        {
            // Sorting the names makes "a.pdf,b.pdf" match whatever order the queue holds. An empty
            // queue is recorded as "".
            lock (Received)
                Received.Add(string.Join(",", queueEntries.Select(q => Path.GetFileName(q.FilePath)).OrderBy(n => n)));
        }

        /// <summary>
        /// Locked like the writer, because callbacks add entries on other threads while a test
        /// polls.
        /// </summary>
        public bool Got(string queue) { lock (Received) return Received.Contains(queue); }
    }

    public class StartedServiceTests : IClassFixture<StartedService>
    {
        private readonly StartedService service;

        public StartedServiceTests(StartedService service)
        {
            this.service = service;
        }

        [Fact]
        public void Configurations_ReadFromFileAndEnabledOnesWatched()
        {
            // Both configurations are loaded, the disabled one included.
            Assert.Equal(2, AppConfig.ConfigDataList.Count);
            Pdf(Path.Combine(service.Enabled, "In", "cfg.pdf"), new[] { new[] { "CFG-1" } });
            Pdf(Path.Combine(service.Disabled, "In", "cfg.pdf"), new[] { new[] { "CFG-2" } });
            Assert.True(WaitFor(() => Files(Path.Combine(service.Enabled, "Out")).Contains("CFG-1.pdf"), 20));
            // The disabled configuration's file stays in its In folder, unprocessed.
            Assert.Equal(new[] { "cfg.pdf" }, Files(Path.Combine(service.Disabled, "In")));
            Assert.Empty(Files(Path.Combine(service.Enabled, "Error")));
        }

        [Fact]
        public void StatusEndpoint_SendsQueueOnEachChangeAndOneFilesEntries()
        {
            QueueListener listener = new QueueListener();
            // Each call builds a net.tcp factory without security to the default status address,
            // with the given listener as the callback instance.
            Func<QueueListener, System.ServiceModel.DuplexChannelFactory<BarcodeOCR.Core.Status.ICommunication>> connect = client => new System.ServiceModel.DuplexChannelFactory<BarcodeOCR.Core.Status.ICommunication>(new System.ServiceModel.InstanceContext(client),
                new System.ServiceModel.NetTcpBinding(System.ServiceModel.SecurityMode.None), new System.ServiceModel.EndpointAddress(BarcodeOCR.Core.Status.ServicePipe.DefaultAddress));
            // A client that registered and went away first does not keep the queue from the others.
            var gone = connect(new QueueListener());
            // Registers and then aborts without unregistering, which leaves a dead callback on the
            // service's side.
            gone.CreateChannel().RegisterForQueueChanges();
            gone.Abort();
            var factory = connect(listener);
            try
            {
                BarcodeOCR.Core.Status.ICommunication channel = factory.CreateChannel();
                // Registers before the files appear, so the first queue change is seen.
                channel.RegisterForQueueChanges();
                Pdf(Path.Combine(service.Enabled, "In", "a.pdf"), new[] { new[] { "STATUS-A" } });
                Pdf(Path.Combine(service.Enabled, "In", "b.pdf"), new[] { new[] { "STATUS-B" } });
                Assert.True(WaitFor(() => listener.Got("a.pdf,b.pdf")));
                // Asks for b.pdf's entry. The listener then expects a callback whose list is just
                // b.pdf.
                channel.GetStatusForSpecificQueueElement("b.pdf");
                Assert.True(WaitFor(() => listener.Got("b.pdf")));
                // Once both files are processed, an empty queue must be sent.
                Assert.True(WaitFor(() => listener.Got(""), 20));
            }
            finally
            {
                // Abort drops the channel at once, so a faulted channel cannot throw from a
                // graceful close.
                factory.Abort();
            }
        }
    }
}

/*
 * Tests the splitting service's rules against real files in a temporary root with In, Out and
 * Error folders. Each test builds a configuration with TestFiles.Config and makes its input with
 * TestFiles as a blank or barcoded TIFF or PDF. It wraps the input with Queued and calls one entry
 * point: ServiceJobTests.SplitBy, FileSplitter.SplitFileByBarcodes, FileNameBuilder, the
 * SplitDocuments watcher and its timer handlers, or Process. Most tests pass ready CustomBarcode
 * values made by Code, so the blank pages only decide which source pages end up in each output.
 * Results are checked as sorted file names under Out and Error, with page lists read back from
 * page heights.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BarcodeOCR.Contracts.Configuration;
using BarcodeOCR.Contracts.Models;
using BarcodeOCR.Contracts.Models.Renaming;
using BarcodeOCR.Core;
using BarcodeSplitting;
using Xunit;
using static BarcodeOCR.Tests.TestFiles;

namespace BarcodeOCR.Tests
{
    /// <summary>The rules the jobs rest on: split rules of each mode, output names, the queue, the time limit and the licence refusal.</summary>
    public class ServiceRuleTests : ServiceTest
    {
        /// <summary>
        /// Splits a blank TIFF of the given pages by a mode, with barcodes "TEXT@page" (Code 128) or "TEXT@page#"
        /// (a folder separator, QR code); options: "each" (ProcessEachValidBarcode), "original" (UseOriginalFileName),
        /// "tiff" (no PDF conversion). Gives the outputs with their source pages; "Error/" marks the error folder.
        /// </summary>
        [Theory]
        [InlineData("stacks", 5, "A@1 C@2 B@4", "", "A.pdf:1,2|B.pdf:3,4|Error/Undefined.pdf:5")]
        [InlineData("stacks", 2, "A@1 C@2", "each", "A.pdf:1,2|C.pdf:1,2")]
        [InlineData("stacks", 4, "F@1# B@3", "", "F/B.pdf:3,4")]
        [InlineData("stacks", 4, "A@1 B@3", "tiff", "A.tif:1,2|B.tif:3,4")]
        [InlineData("stacks", 2, "", "", "Error/Undefined.pdf:1,2")]
        [InlineData("rename", 3, "F@1# A@2 G@3#", "", "G/A.pdf:1,2,3")]
        [InlineData("rename", 3, "", "original tiff", "stack.tif:1,2,3")]
        [InlineData("rename", 2, "F@1#", "original", "F/stack.pdf:1,2")]
        [InlineData("single", 4, "F@1# A@2 B@4", "", "F/A.pdf:2|F/B.pdf:4|Error/Undefined.pdf:3")]
        [InlineData("single", 2, "", "", "Error/Undefined-1.pdf:2|Error/Undefined.pdf:1")]
        [InlineData("gaps", 5, "A@2 B@4", "", "A.pdf:3|B.pdf:5|Error/Undefined.pdf:1")]
        [InlineData("gaps", 2, "", "", "Error/Undefined.pdf:1,2")]
        [InlineData("missing", 4, "F@1# A@2 B@3", "", "F/A.pdf:2|F/B.pdf:3|Error/Undefined-1.pdf:4|Error/Undefined.pdf:1")]
        [InlineData("missing", 2, "", "", "Error/Undefined.pdf:1,2")]
        [InlineData("grouped", 4, "A@1 B@2 A@3", "", "A.pdf:1,3,4|B.pdf:2")]
        [InlineData("grouped", 5, "A@1 A@2 F@3# B@4", "", "A.pdf:1,2|F/B.pdf:4,5")]
        [InlineData("grouped", 2, "", "", "Error/Undefined.pdf:1,2")]
        [InlineData("sequence", 5, "A@2 B@4", "", "A.pdf:2,3|B.pdf:4,5|Error/Undefined.pdf:1")]
        [InlineData("sequence", 4, "A@1 C@1 B@3", "", "A.pdf:1,2|B.pdf:3,4|C.pdf:1,2")]
        [InlineData("sequence", 2, "", "", "Error/Undefined.pdf:1,2")]
        [InlineData("duplex", 2, "", "", "Error/Undefined.pdf:1,2")]
        [InlineData("duplex", 4, "A@1 C@1 B@3", "", "A.pdf:1,2|B.pdf:3,4")]
        public void SplitRules(string mode, int pages, string codes, string options, string expected)
        {
            ConfigurationData config = Config(Root, c =>
            {
                // With stacks of two, the first case cuts 5 pages into 1-2, 3-4 and 5. A@1 names
                // the first stack and C@2 is dropped unless "each" is set. B@4 names the second
                // stack, and page 5 has no code, so it becomes Error/Undefined.pdf.
                c.SplitIntoNStacksStackSize = 2;
                // Codes written with a trailing # are made as QR_CODE below, so only they match
                // this type and act as folder separators.
                c.FolderSeperatorBarcodeType = "QR_CODE";
                // Options are matched as substrings, so "original tiff" sets both
                // UseOriginalFileName and switches off the PDF conversion.
                c.ProcessEachValidBarcode = options.Contains("each");
                c.UseOriginalFileName = options.Contains("original");
                c.ConvertImagesToPdf = !options.Contains("tiff");
            });
            // RemoveEmptyEntries turns an empty codes string into no barcodes at all, which is
            // what the no-barcode cases need.
            CustomBarcode[] barcodes = codes.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(code =>
            {
                // "F@1#" becomes "F@1" and then splits into text F and page 1; the # only picks
                // the QR_CODE type.
                string[] parts = code.TrimEnd('#').Split('@');
                return Code(parts[0], int.Parse(parts[1]), code.EndsWith("#") ? "QR_CODE" : "CODE_128");
            }).ToArray();
            // Queued marks the input as a multi-page TIFF because its name ends in .tif.
            QueueData qd = Queued(config, BlankTiff(Path.Combine(In, "stack.tif"), pages));
            ServiceJobTests.SplitBy(mode, qd, barcodes, pages);
            // Out entries come before Error entries, and each folder is sorted ordinally, so
            // "Undefined-1.pdf" precedes "Undefined.pdf" because '-' sorts before '.'.
            Assert.Equal(expected, string.Join("|", Outputs(Out).Concat(Outputs(Err).Select(o => "Error/" + o))));
        }

        /// <summary>With no barcode, the rule's whole result is the error document and its one result line.</summary>
        [Theory]
        [InlineData("gaps")]
        [InlineData("grouped")]
        [InlineData("sequence")]
        public void NoBarcodes_OnlyTheErrorDocumentsResultLine(string mode)
        {
            // The result CSV lives in the logger's directory and may already hold lines from
            // earlier tests.
            string csv = Path.Combine(Logger2.LogDirectory, UiProgressReporter.ResultCsvFileName);
            // Counting the existing lines first lets the assert below look only at lines this run
            // appended.
            int before = File.Exists(csv) ? File.ReadAllLines(csv).Length : 0;
            ServiceJobTests.SplitBy(mode, Queued(Config(Root), BlankTiff(Path.Combine(In, "stack.tif"), 2)), new CustomBarcode[0], 2);
            // Single fails both when the rule writes no line and when it writes more than one.
            Assert.Single(File.ReadAllLines(csv).Skip(before));
        }

        [Fact]
        public void PdfWithoutBarcode_GoesToErrorFolderUnderItsName()
        {
            // One page without codes, so the splitter finds nothing to split by.
            string file = PdfIn("scan.pdf", new string[0]);
            // RenameFilesInErrorFolder keeps the source's own name in the error folder instead of
            // a reason name.
            FileSplitter.SplitFileByBarcodes(Queued(Config(Root, c => c.RenameFilesInErrorFolder = true), file), new CustomBarcode[0]);
            Assert.Equal(new[] { "scan.pdf" }, Files(Err));
            // The source must be gone from In, so the document is moved rather than copied.
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void PdfWithOneBarcodeTwice_SecondCopyNumbered()
        {
            // Two blank pages, each given the same INV code below, so both outputs want the same
            // name.
            string file = PdfIn("scan.pdf", new string[0], new string[0]);
            FileSplitter.SplitFileByBarcodes(Queued(Config(Root), file), new[] { Code("INV", 1), Code("INV", 2) });
            // Files sorts ordinally, so INV-1.pdf comes before INV.pdf whatever order they were
            // written in.
            Assert.Equal(new[] { "INV-1.pdf", "INV.pdf" }, Files(Out));
            Assert.Empty(Files(Err));
        }

        /// <summary>The duplicate options of an existing output, in their order of precedence.</summary>
        [Theory]
        [InlineData("overwrite", "Out/A.pdf", false)]
        [InlineData("id", "Out/A-1.pdf", true)]
        [InlineData("error", "Error/ImageDocumentError.pdf", true)]
        [InlineData("append", "Out/A.pdf", true)]
        public void DuplicateOptions(string option, string expected, bool existingKept)
        {
            // Each case switches on exactly one option and sets the other three to false,
            // including TargetDuplicatesWithID, which Config turns on by default.
            ConfigurationData config = Config(Root, c =>
            {
                c.TargetDuplicatesWithID = option == "id";
                c.OverwriteTargetDuplicates = option == "overwrite";
                c.MoveDuplicatesFromTargetToError = option == "error";
                c.AppendPagesToExistingFile = option == "append";
            });
            // An existing A.pdf in Out makes the requested name a duplicate.
            File.WriteAllText(Path.Combine(Out, "A.pdf"), "old");
            // Only the path is assigned here, yet with "overwrite" the existing file is already
            // gone when the call returns.
            SplitCommandTableModel command = FileNameBuilder.AssignOutputPath(Queued(config, Path.Combine(In, "scan.pdf")), new SplitCommandTableModel("A", new List<int> { 1 }, false));
            // The produced path is normalised with GetFullPath because the configured folders end
            // in '/'.
            Assert.Equal(Path.Combine(Root, expected), Path.GetFullPath(command.FullOutputPath));
            Assert.Equal(existingKept, File.Exists(Path.Combine(Out, "A.pdf")));
        }

        /// <summary>Error names: the reason's name or the source's name, and the error folder's duplicate options.</summary>
        [Theory]
        [InlineData(false, "", "NoData.pdf")]
        [InlineData(true, "", "scan.pdf")]
        [InlineData(true, "id", "scan-1.pdf")]
        [InlineData(true, "overwrite", "scan.pdf")]
        public void ErrorNames(bool renameInErrorFolder, string duplicates, string expected)
        {
            // Without renaming, the name comes from the reason (NoData); with renaming, it comes
            // from the source (scan.pdf).
            ConfigurationData config = Config(Root, c =>
            {
                c.RenameFilesInErrorFolder = renameInErrorFolder;
                c.ErrorDuplicatesID = duplicates == "id";
                c.OverwriteErrorDups = duplicates == "overwrite";
            });
            // A same-named file in Error is made only for the cases that test a duplicate option.
            if (duplicates != "")
                File.WriteAllText(Path.Combine(Err, "scan.pdf"), "old");
            string path = FileNameBuilder.GetErrorOutputPath(Queued(config, Path.Combine(In, "scan.pdf")), ErrorReason.NoData, null);
            Assert.Equal(Path.Combine(Err, expected), Path.GetFullPath(path));
            // scan.pdf is left in place only with "id", which picks scan-1.pdf. "overwrite" clears
            // it, and the "" case never created it.
            Assert.Equal(duplicates == "id", File.Exists(Path.Combine(Err, "scan.pdf")));
        }

        /// <summary>A name with a path character (invalid characters kept), a subfolder leading out of the destination or a script's file name with folders sends the document to the error folder, and its error name stays inside it.</summary>
        [Theory]
        [InlineData("a/b", "", null, "ImageDocumentError.pdf")]
        [InlineData("..\\b", "", null, "ImageDocumentError.pdf")]
        [InlineData("A", "../outside", null, "ImageDocumentError.pdf")]
        [InlineData("A", "", "../../outside", "outside.pdf")]
        public void NamesLeavingTheDestination_GoToErrorFolder(string barcode, string subFolder, string fileName, string expected)
        {
            // The four cases cover a '/' in the barcode, "..\" in the barcode, a subfolder that
            // climbs out of Out, and a script file name with folders.
            SplitCommandTableModel command = FileNameBuilder.AssignOutputPath(Queued(Config(Root), Path.Combine(In, "scan.pdf")),
                new SplitCommandTableModel(barcode, new List<int> { 1 }, false) { OutputSubFolder = subFolder, FileNameWithExtension = fileName });
            Assert.True(command.IsErrorDocument);
            // Even the script-name case lands in Err under the last segment of its name only.
            Assert.Equal(Path.Combine(Err, expected), Path.GetFullPath(command.FullOutputPath));
            // "../outside" from Out would be Root/outside, and no such folder may be created.
            Assert.False(Directory.Exists(Path.Combine(Root, "outside")));
        }

        /// <summary>A replacement's page tokens count as the prefix and suffix do: by page when the document is separated by page.</summary>
        [Fact]
        public void Replacements_PageTokensFollowSeparationByPage()
        {
            // The replacement turns the barcode X into the page token, so the whole file name must
            // expand to a number.
            ConfigurationData config = Config(Root, c => c.FileNameReplacements.Add(new Replacement { Source = "X", Destination = "#DOCPAGENUMBER#" }));
            // The extra true argument asks for separation by page. The name is parsed as an int,
            // so any text left around the token fails the test.
            Func<int> name = () => int.Parse(Path.GetFileNameWithoutExtension(FileNameBuilder.AssignOutputPath(Queued(config, Path.Combine(In, "scan.pdf")), new SplitCommandTableModel("X", new List<int> { 1 }, false), true).FullOutputPath));
            int first = name();
            // A second call gives one more than the first, so the page count carries over from
            // call to call.
            Assert.Equal(first + 1, name());
        }

        [Fact]
        public void Replacements_RunInOrderOnEachOthersResult()
        {
            // Replacements apply in list order to the running result: "xA" becomes "xB" and then
            // "xC".
            ConfigurationData config = Config(Root, c => c.FileNameReplacements.AddRange(new[] { new Replacement { Source = "A", Destination = "B" }, new Replacement { Source = "B", Destination = "C" } }));
            SplitCommandTableModel command = FileNameBuilder.AssignOutputPath(Queued(config, Path.Combine(In, "scan.pdf")), new SplitCommandTableModel("xA", new List<int> { 1 }, false));
            Assert.Equal("xC.pdf", Path.GetFileName(command.FullOutputPath));
        }

        [Fact]
        public void Queue_ProbeAndIgnoredFilesNotQueued_OrderByLastWrite()
        {
            // All five files exist before watching starts; only the two PDFs may be queued.
            foreach (string name in new[] { "test.tmp", "check.tmp", "skip.ignore", "late.pdf", "early.pdf" })
                File.WriteAllText(Path.Combine(In, name), "x");
            // early.pdf is written after late.pdf but dated an hour back, so ordering follows last
            // write time, not creation order.
            File.SetLastWriteTime(Path.Combine(In, "early.pdf"), DateTime.Now.AddHours(-1));
            SplitDocuments service = Watch(Config(Root));
            // Rewriting the probe file after watching starts raises a watcher event that must not
            // queue it either.
            File.WriteAllText(Path.Combine(In, "test.tmp"), "x");
            // Gives the watcher's events time to arrive before the queue is read.
            System.Threading.Thread.Sleep(1500);
            Assert.Equal(new[] { "early.pdf", "late.pdf" }, Queue(service));
        }

        /// <summary>Temporary scanner and sync files are taken from the queue and left alone.</summary>
        [Theory]
        [InlineData("scan.pd~")]
        [InlineData("noextension")]
        [InlineData("a$syncovery.pdf")]
        [InlineData("temp_scan_data_1.pdf")]
        public void Queue_TemporaryFilesSkipped(string name)
        {
            // The file is written before Watch so the folder scan at start-up queues it.
            File.WriteAllText(Path.Combine(In, name), "x");
            SplitDocuments service = Watch(Config(Root));
            Assert.Equal(new[] { name }, Queue(service));
            // Watch stopped the queue timer, so one tick is run through reflection with null
            // sender and arguments.
            Call(service, "_splitDocumentsTimer_Elapsed", null, null);
            Assert.Empty(Queue(service));
            // The temporary file stays untouched in In, and nothing is moved to Error.
            Assert.Equal(new[] { name }, Files(In));
            Assert.Empty(Files(Err));
        }

        [Fact]
        public void Queue_ConfigurationWithoutWriteRightsSkipped_OthersWatched()
        {
            PdfIn("scan.pdf", new[] { "INV-1" });
            // A second root whose configuration is set up to be skipped.
            string other = NewRoot();
            // The first configuration's error folder does not exist, so it cannot be written; the
            // Root configuration must still be watched and queue scan.pdf.
            SplitDocuments service = Watch(Config(other, c => c.ErrorFolderPath = Path.Combine(other, "Missing") + "/"), Config(Root));
            Assert.Equal(new[] { "scan.pdf" }, Queue(service));
            // The second root is not removed by the test's own cleanup, so it is deleted here.
            Directory.Delete(other, true);
        }

        [Fact]
        public void Queue_FileWaitsForTheConfiguredDelay()
        {
            PdfIn("scan.pdf", new[] { "INV-1" });
            // With a start delay of 60, a tick right after queueing must leave the file waiting.
            SplitDocuments service = Watch(Config(Root, c => c.FileProcessStartTime = 60));
            Call(service, "_splitDocumentsTimer_Elapsed", null, null);
            Assert.Equal(new[] { "scan.pdf" }, Queue(service));
            // Nothing has been split yet, so Out stays empty.
            Assert.Empty(Files(Out));
        }

        /// <summary>The only branch of the time limit that ends without restarting the process: with no limit set, nothing is copied. (File_Timeout.pdf / File_Timeout_0.pdf are written just before DocumentFileOperations.RestartService ends the process, so they cannot be reached in the test host.)</summary>
        [Fact]
        public void TimeLimit_NotLimited_LeavesFileAlone()
        {
            string file = PdfIn("scan.pdf", new[] { "INV-1" });
            // The HangTimer carries the configuration and the document to the handler.
            HangTimer timer = new HangTimer { ConfigData = Config(Root, c => c.DoNotLimitProcessTime = true), OcrDocument = file };
            // A fresh SplitDocuments without Watch is enough, because the handler reads everything
            // from the timer argument.
            Call(new SplitDocuments(), "_isServiceHangedTimer_Elapsed", timer, null);
            Assert.Empty(Files(Err));
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void Licence_ImageFileRefusedByMonthlyPageLimit()
        {
            // A two-page TIFF with a real barcode drawn on page 1, which Process has to read
            // itself.
            string file = Tiff(Path.Combine(In, "stack.tif"), new[] { "A" }, new string[0]);
            Process(Config(Root), file);
            // The whole source goes to Error under its own name, and no split output is written.
            Assert.Equal(new[] { "stack.tif" }, Files(Err));
            Assert.Empty(Files(Out));
        }

        [Fact]
        public void Licence_ZugferdNotMovedWithoutTheFeature()
        {
            // The embedded factur-x.xml makes the PDF carry an invoice attachment.
            string file = Pdf(Path.Combine(In, "invoice.pdf"), new[] { new[] { "INV-1" } }, embeddedFile: "factur-x.xml");
            Process(Config(Root, c => c.MoveZugpferd = true), file);
            // Even with MoveZugpferd set, the document is split normally by its barcode.
            Assert.Equal(new[] { "INV-1.pdf" }, Files(Out));
        }
    }
}

using System;
using System.Collections.Generic;
using BarcodeOCR.Contracts.Models.Renaming;

namespace BarcodeOCR.Contracts.Configuration
{
    /// <summary>
    /// One configuration of the configuration file: the folders it watches and writes to, and the
    /// split and rename options. Read with XmlSerializer as a List of ConfigurationData.
    /// </summary>
    public class ConfigurationData
    {
        public ConfigurationData()
        {
            ConfigurationGuid = Guid.NewGuid();
            ConfigurationName = "";
            WatcherFolderPath = new List<string>();
            FileNameReplacements = new List<Replacement>();
            BarCodeType = "";
            FolderSeperatorBarcodeType = "";
            ReplaceText = "_";
            PrependText = "";
            AppendText = "";
            SplitIntoNStacksStackSize = 1;
        }

        public Guid ConfigurationGuid { get; set; }
        public string ConfigurationName { get; set; }
        public bool Disabled { get; set; }

        // Folders
        public List<string> WatcherFolderPath { get; set; }
        public string DestinationFolderPath { get; set; }
        public string ErrorFolderPath { get; set; }
        public string BackupFolderPath { get; set; }

        // Processing
        /// <summary>Delay in seconds between queuing a file and processing it.</summary>
        public int FileProcessStartTime { get; set; }
        public bool LongFileProcessing { get; set; }
        public bool DoNotLimitProcessTime { get; set; }
        public bool MoveZugpferd { get; set; }

        // Barcodes
        /// <summary>Comma-separated barcode format names to read; empty reads all.</summary>
        public string BarCodeType { get; set; }
        public bool DoNotSearchForBarcodes { get; set; }
        public string FolderSeperatorBarcodeType { get; set; }
        public bool ProcessEachValidBarcode { get; set; }

        // Split modes
        public bool DuplexDocumentSplit { get; set; }
        public bool SplitIntoNStacks { get; set; }
        public int SplitIntoNStacksStackSize { get; set; }
        public bool SplitSinglePages { get; set; }
        public bool AdvancedSplit { get; set; }
        public bool SkipBarcodePages { get; set; }
        public bool ForceIdenticalBarcodes { get; set; }
        public bool AcceptIdenticalBarCodes { get; set; }
        public bool NoSplitScanCompleteDocument { get; set; }

        // Output
        public bool ConvertImagesToPdf { get; set; }
        public string ConvertToPdfFormatVersion { get; set; }
        public bool AppendPagesToExistingFile { get; set; }

        // Renaming
        public bool UseOriginalFileName { get; set; }
        public List<Replacement> FileNameReplacements { get; set; }
        public bool Prepend { get; set; }
        public string PrependText { get; set; }
        public bool Append { get; set; }
        public string AppendText { get; set; }
        public bool ReplaceInvalidCharacters { get; set; }
        public string ReplaceText { get; set; }
        public bool RenameFilesInErrorFolder { get; set; }

        // Duplicates
        public bool OverwriteTargetDuplicates { get; set; }
        public bool TargetDuplicatesWithID { get; set; }
        public bool MoveDuplicatesFromTargetToError { get; set; }
        public bool OverwriteErrorDups { get; set; }
        public bool ErrorDuplicatesID { get; set; }

        // Scripts
        public bool UseSubfolderScript { get; set; }
        public string SubfolderScriptPath { get; set; }
        public bool LaunchPowerShellScript { get; set; }
        public string PowerShellScriptPath { get; set; }

        // PDF compression
        public bool CompressionChangeColor { get; set; }
        public int CompressionChangeColorLargerThan { get; set; }
        public int CompressionChangeColorTo { get; set; }
        public bool CompressionChangeGrey { get; set; }
        public int CompressionChangeGreyLargerThan { get; set; }
        public int CompressionChangeGreyTo { get; set; }
        public bool CompressionChangeBw { get; set; }
        public int CompressionChangeBwTo { get; set; }

        // Watermark
        public bool AddTextWatermark { get; set; }
        public string TextWatermarkContent { get; set; }

        // Signing
        public string PathToCertificate { get; set; }
        public string PassForCertificateEncrypted { get; set; }
        public string FileSigningHashProvider { get; set; }
        public string CertificateTimeStampingServer { get; set; }
        public string CertificateTimeStampingUsername { get; set; }
        public string CertificateTimeStampingPassword { get; set; }
        public string CertificateTimeStampingHash { get; set; }
    }
}

/*
 * Works out where each split page or document is written. AssignOutputPath builds a base name from
 * the barcode text, the source file name or a decoded file name. It then expands date, time, page,
 * hash and original-name tokens in the configured replacement, prepend and append masks, and can
 * swap listed characters for the configured replace text. The name is joined with the destination
 * folder and an optional subfolder; names that still hold invalid characters or separators, or
 * that resolve outside the destination, turn the page into an ImageDocumentError routed through
 * GetErrorOutputPath. Existing files are handled by deletion, a numeric suffix or a move to the
 * error folder, following the configuration flags, and the page model is changed in place and
 * returned.
 */
using BarcodeOCR.Contracts.Models;
using BarcodeOCR.Contracts.Models.Renaming;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace BarcodeSplitting
{
    internal static class FileNameBuilder
    {
        /// <summary>
        /// Class-wide NLog logger; the Debug and Trace calls below log each naming step.
        /// </summary>
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #region Methods

        #region Filename Composition Methods
        /// <summary>
        /// Replaces the date, time, page and file tokens in a rename mask.
        /// </summary>
        /// <param name="queue">The queued item.</param>
        /// <param name="renameMask">The name rename mask.</param>
        /// <param name="filePath">The path of the source file.</param>
        /// <param name="page">The page.</param>
        /// <param name="separateByPage">Whether the document is separated by page.</param>
        /// <returns>The name of file.</returns>    

        private static string GetReplacementName(QueueData queue, string renameMask, string filePath, SplitCommandTableModel page, bool separateByPage)
        {
            // String.Replace is ordinal and case-sensitive, so only upper-case tokens such as
            // #YEAR# are expanded; DateTime.Now is read again for each token.
            logger.Debug($"Get replaced renaming mask [{renameMask}]");
            renameMask = renameMask.Replace("#YEAR#", DateTime.Now.Year.ToString());
            // Month and day are zero-padded to two digits: March gives "03", while the 14th stays
            // "14".
            renameMask = renameMask.Replace("#MONTH#", (DateTime.Now.Month.ToString().Length == 1) ? "0" + DateTime.Now.Month : DateTime.Now.Month.ToString());
            renameMask = renameMask.Replace("#DAY#", (DateTime.Now.Day.ToString().Length == 1) ? "0" + DateTime.Now.Day : DateTime.Now.Day.ToString());
            // ToShortDateString follows the current culture and may contain '/' or other
            // separators, which ReplaceInvalidCharacters or the check in AssignOutputPath deal
            // with later.
            renameMask = renameMask.Replace("#DATE#", DateTime.Now.ToShortDateString());
            Thread.Sleep(200);
            // The page-number tokens come from IdFormatter and are computed only when the mask
            // holds them; separateByPage is passed straight through.
            if (renameMask.ToLower().Contains("#pagenumber#"))
                renameMask = renameMask.Replace("#PAGENUMBER#", IdFormatter.GetPageNumber(queue.ConfigData, separateByPage).ToString());
            if (renameMask.ToLower().Contains("#docpagenumber#"))
                renameMask = renameMask.Replace("#DOCPAGENUMBER#", IdFormatter.GetDocPageNumber(separateByPage).ToString());
            // #PAGECOUNT# is the number of page numbers on the page model, for example 3 for a
            // three-page document, and is removed entirely when no page is given.
            if (page != null)
                renameMask = renameMask.Replace("#PAGECOUNT#", page.PageNumbers.Count.ToString());
            else
                renameMask = renameMask.Replace("#PAGECOUNT#", "");
            // Milliseconds are not padded, so 7 ms yields "7"; a long time of 14:05:09 with 37 ms
            // becomes "140509-37", the exact form depending on the current culture.
            string secondString = "" + DateTime.Now.Millisecond;
            renameMask = renameMask.Replace("#TIME#", DateTime.Now.ToLongTimeString().Replace(":", "") + '-' + secondString);
            // The original-file-name token is the source name without its folder or extension.
            renameMask = renameMask.Replace("#ORIGINALFILENAME#", Path.GetFileNameWithoutExtension(filePath));

            // Hash replacement
            if (renameMask.ToLower().Contains("#hash#"))
            {
                // #HASH# is the MD5 of the whole source file as 32 lower-case hex digits; the file
                // is opened and read only when the token appears, and both the hash object and the
                // stream are disposed.
                using (var md5 = System.Security.Cryptography.MD5.Create())
                using (var stream = System.IO.File.OpenRead(filePath))
                {
                    var hash = md5.ComputeHash(stream);
                    renameMask = renameMask.Replace("#HASH#", BitConverter.ToString(hash).Replace("-", "").ToLower());
                }
            }

            logger.Debug($"Returning base name [{renameMask}]");
            return renameMask;
        }

        /// <summary>
        /// Applies the replacement rules to the filename.
        /// </summary>
        /// <param name="queue">The queued item.</param>
        /// <param name="outputFileName">The base name of the file.</param>
        /// <param name="page">The page.</param>
        /// <param name="separateByPage">Whether the document is separated by page.</param>
        internal static void ApplyFileNameReplacements(QueueData queue, ref string outputFileName, SplitCommandTableModel page, bool separateByPage)
        {
            // Rules run in configured order and each works on the output of the one before, so a
            // later Source can match text inserted by an earlier Destination.
            foreach (Replacement replacement in queue.ConfigData.FileNameReplacements)
            {
                if (outputFileName.Contains(replacement.Source))
                {
                    // The Destination is itself a mask, expanded against the source file on every
                    // match, and then every occurrence of Source is replaced by it.
                    string newName = GetReplacementName(queue, replacement.Destination, queue.FilePath, page, separateByPage);
                    outputFileName = outputFileName.Replace(replacement.Source, newName);
                }
            }
        }
        /// <summary>
        /// Replaces invalid characters with the configured replace text.
        /// </summary>
        /// <param name="queue">The queued item.</param>
        /// <param name="outputFileName">Name of the output file.</param>
        internal static void ReplaceInvalidCharacters(QueueData queue, ref string outputFileName)
        {
            logger.Debug("Processing Invalid Characters");
            // The name is rebuilt one character at a time; each listed character becomes the whole
            // ReplaceText, which may be longer or empty, so "A/B?" with "_" gives "A_B_".
            string newFileName = string.Empty;
            string tempString = outputFileName;
            for (int i = 0; i < tempString.Length; i += 1)
            {
                char c = tempString[i];
                // Besides characters Windows forbids in file names, the list also covers the
                // apostrophe, '!', '@' and parentheses; unlisted characters, such as control
                // characters, pass through unchanged.
                if (
                    c.Equals('\\') ||
                    c.Equals('/') ||
                    c.Equals(':') ||
                    c.Equals('*') ||
                    c.Equals('?') ||
                    c.Equals('\"') ||
                    c.Equals('\'') ||
                    c.Equals('<') ||
                    c.Equals('>') ||
                    c.Equals('|') ||
                    c.Equals('!') ||
                    c.Equals('@') ||
                    c.Equals('(') ||
                    c.Equals(')')
                    )
                    newFileName += queue.ConfigData.ReplaceText;
                else
                    newFileName += c;
            }

            // Written back through the ref parameter so the caller sees the cleaned name.
            outputFileName = newFileName;

        }

        /// <summary>
        /// Converts the capture result property to a name to use as part of the output file.
        /// </summary>
        /// <param name="queue">The queued item.</param>
        /// <param name="barcodeText">The capture result property.</param>
        /// <param name="page">The page.</param>
        /// <param name="separateByPage">Whether the document is separated by page.</param>
        /// <returns></returns>
        private static string ConvertCaptureResultPropertyToString(QueueData queue, string barcodeText, SplitCommandTableModel page, bool separateByPage)
        {
            logger.Debug($"Converting symbology result to file name [{barcodeText}]");
            // The base name is the source file name when UseOriginalFileName is set, otherwise the
            // captured barcode text.
            string outputFileName = queue.ConfigData.UseOriginalFileName ? Path.GetFileNameWithoutExtension(queue.FilePath) : barcodeText;
            // override with decoded file name
            if(!string.IsNullOrEmpty(page?.FileNameWithExtension))
            {
                // A file name decoded for the page takes precedence over both choices above,
                // extension included.
                Logger2.Write($"Decoding QR code {page.FileNameWithExtension}");
                logger.Trace($"Overwriting output file name with decoded QR filename - [{page.FileNameWithExtension}]");
                outputFileName = page.FileNameWithExtension;
            }

            // Order matters: replacements act only on the base name, prepend and append masks are
            // expanded and added afterward, and character replacement runs last so that text
            // produced by the masks is cleaned too.
            if (queue.ConfigData.FileNameReplacements.Count > 0)
                ApplyFileNameReplacements(queue, ref outputFileName, page, separateByPage);
            if (queue.ConfigData.Prepend)
                outputFileName = GetReplacementName(queue, queue.ConfigData.PrependText, queue.FilePath, page, separateByPage) + outputFileName;
            if (queue.ConfigData.Append)
                outputFileName = outputFileName + GetReplacementName(queue, queue.ConfigData.AppendText, queue.FilePath, page, separateByPage);
            if (queue.ConfigData.ReplaceInvalidCharacters)
                ReplaceInvalidCharacters(queue, ref outputFileName);

            logger.Trace($"Converted symbology result to output file name [{barcodeText}]");
            return outputFileName;
        }
        #endregion

        #region Renaming error methods
        /// <summary>
        /// Converts the error to a name to use as part of the output file.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <returns></returns>            
        internal static string GetErrorFolderName(ErrorReason error)
        {
            // Maps each known error reason to text of the same name; any other value yields
            // "Undefined".
            switch (error)
            {
                case ErrorReason.NoData:
                    return "NoData";
                case ErrorReason.NoMatch:
                    return "NoMatch";
                case ErrorReason.MatchTimeout:
                    return "MatchTimeout";
                case ErrorReason.NotSingleMatch:
                    return "NotSingleMatch";
                case ErrorReason.NonSpecificMatch:
                    return "NonSpecificMatch";
                case ErrorReason.SameAsLastValue:
                    return "SameAsLastValue";
                case ErrorReason.ImageDocumentError:
                    return "ImageDocumentError";
                default:
                    return "Undefined";
            }
        }

        /// <summary>
        /// Renames the file for error folders.
        /// </summary>
        /// <param name="queue">The queued item.</param>
        /// <param name="currentError">The current error.</param>
        /// <param name="page">The page.</param>
        /// <returns></returns>
        internal static string GetErrorOutputPath(QueueData queue, ErrorReason currentError, SplitCommandTableModel page)
        {
            logger.Debug($"Renaming {currentError} file");
            // The base is either the source file name or the error reason text; it then passes
            // through the same conversion as normal output, so UseOriginalFileName, a decoded page
            // file name, the masks and character replacement can all still change it, with
            // separateByPage always false.
            string fileToUse = queue.ConfigData.RenameFilesInErrorFolder ? Path.GetFileNameWithoutExtension(queue.FilePath) : GetErrorFolderName(currentError);
            fileToUse = ConvertCaptureResultPropertyToString(queue, fileToUse, page, false);
            // The extension always comes from the source file.
            fileToUse = fileToUse + Path.GetExtension(queue.FilePath);
            // Only the file name part is used, so a name holding folders or a rooted path stays
            // inside the error folder.
            string retVal = Path.Combine(queue.ConfigData.ErrorFolderPath, Path.GetFileName(fileToUse));

            // For an existing file, OverwriteErrorDups deletes it and reuses the path; otherwise
            // ErrorDuplicatesID picks a numbered name; with neither flag set the existing path is
            // returned unchanged.
            if (File.Exists(retVal))
            {
                if (queue.ConfigData.OverwriteErrorDups)
                {
                    if (File.Exists(retVal))
                    {
                        File.Delete(retVal);
                    }
                    return retVal;
                }
                if (queue.ConfigData.ErrorDuplicatesID)
                    return GetTargetMaskOrIncrementFileName(queue.FilePath, retVal);
            }
            logger.Trace($"RenameFileForErrorFolders - {retVal}");
            return retVal;
        }
        #endregion

        /// <summary>
        /// Gets the target name.
        /// </summary>
        /// <param name="currentFilePath">The current file path.</param>
        /// <param name="targetFilePath">Name of the target file.</param>
        /// <returns></returns>
        private static string GetTargetMaskOrIncrementFileName(string currentFilePath, string targetFilePath)
        {
            // The extension is taken from the source file rather than the target path, while the
            // folder comes from the target.
            string extension = Path.GetExtension(currentFilePath);
            string retVal;
            string fileName = Path.GetFileNameWithoutExtension(targetFilePath);
            bool check = true;

            // temp increment
            int counter = 1;

            // An existing target gets a trailing '-' before numbering; a missing target is
            // returned unchanged unless its name already ends with '-', in which case it is
            // numbered as well.
            if (File.Exists(targetFilePath))
            {
                if (!fileName.EndsWith("-"))
                    fileName += "-";

            } 
            else
            {
                if (!fileName.EndsWith("-"))
                    return targetFilePath;
            }

            // Counting starts at 1 and stops at the first free name: with Invoice.pdf and
            // Invoice-1.pdf present, the result is Invoice-2.pdf.
            do
            {
                retVal = Path.Combine(Path.GetDirectoryName(targetFilePath), fileName + counter + extension);

                if (File.Exists(retVal))
                    counter++;
                else
                    check = false;
            }
            while (check);

            logger.Debug("Matching result [" + retVal + "]");
            Logger2.Write($"File is not existing. New file name is: {retVal}");
            return retVal;
        }

        /// <summary>
        /// Uses the default image file extension.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        internal static bool IsSupportedExtension(string filename)
        {

            // Null or empty names throw instead of returning false.
            if (String.IsNullOrEmpty(filename))
                throw new ArgumentException("Value cannot be null or empty.", "filename");
            // ToUpper makes the match case-insensitive, so photo.Jpeg counts; .pdf and names
            // without an extension return false.
            switch (Path.GetExtension(filename).ToUpper())
            {
                case ".BMP":
                    return true;
                case ".GIF":
                    return true;
                case ".JPG":
                    return true;
                case ".PNG":
                    return true;
                case ".TIF":
                    return true;
                case ".TIFF":
                    return true;
                case ".JPEG":
                    return true;
                default:
                    return false;
            }

        }
        /// <summary>
        /// Uses the PDF extension.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        internal static bool IsMultiPageExtension(string filename)
        {
            if (String.IsNullOrEmpty(filename))
                throw new ArgumentException("Value cannot be null or empty.", "filename");
            // Only PDF counts as multi-page here, in any letter case; TIFF returns false.
            string ext = Path.GetExtension(filename).ToUpper();

            //these extensions will be processed
            switch (ext)
            {
                case ".PDF":
                    return true;
                default:
                    return false;
            }
        }

        #endregion

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // An empty base folder means the current directory; both paths are made full, which
            // also resolves ".." segments.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // The trailing separator keeps a sibling such as C:\OutputOld from passing as inside
            // C:\Output.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            // The comparison is ordinal and ignores case.
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        internal static SplitCommandTableModel AssignOutputPath(QueueData queue, SplitCommandTableModel page, bool separateByPage = false)
        {
            logger.Debug($"Calculating [{page}]");

            // Pages already flagged as errors skip normal naming and go straight to the error
            // folder.
            if (page.IsErrorDocument)
            {
                page.FullOutputPath = GetErrorOutputPath(queue, page.ErrorReason, page);

                return page;
            }

            var outputFileName = ConvertCaptureResultPropertyToString(queue, page.BarcodeText, page, separateByPage);

            // Names from the capture or the masks can still hold path-invalid characters when
            // ReplaceInvalidCharacters is off or its list misses one; such a name, or one holding a
            // folder separator, sends the page to the error folder as ImageDocumentError instead of
            // throwing in Path.Combine or leaving the destination.
            if (outputFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || Path.GetFileName(outputFileName) != outputFileName)
            {
                page.ErrorReason = ErrorReason.ImageDocumentError;
                page.IsErrorDocument = true;
                page.FullOutputPath = GetErrorOutputPath(queue, page.ErrorReason, page);

                return page;
            }

            string targetFileName;

            // Without a subfolder the name goes directly into the destination folder with the
            // source file's extension.
            if (string.IsNullOrEmpty(page.OutputSubFolder))
            {
                targetFileName = Path.Combine(queue.ConfigData.DestinationFolderPath, $"{outputFileName}{Path.GetExtension(queue.FilePath)}");
            }
            else
            {
                // A subfolder may contain separators or "..", so the combined path is checked
                // against the destination before any folder is created.
                targetFileName = Path.Combine(queue.ConfigData.DestinationFolderPath, page.OutputSubFolder);

                targetFileName = Path.Combine(targetFileName, $"{outputFileName}{Path.GetExtension(queue.FilePath)}");

                if (!IsInsideFolder(queue.ConfigData.DestinationFolderPath, targetFileName))
                {
                    page.ErrorReason = ErrorReason.ImageDocumentError;
                    page.IsErrorDocument = true;
                    page.FullOutputPath = GetErrorOutputPath(queue, page.ErrorReason, page);

                    return page;
                }

                // Missing subfolders, including nested ones, are created here.
                if (!Directory.Exists(Path.GetDirectoryName(targetFileName)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(targetFileName));
                }
            }

            // Duplicate rules are checked in a fixed order and the first set flag wins: overwrite,
            // numbered name, move to the error folder, then append.
            if (File.Exists(targetFileName))
            {
                Logger2.Write($"Found a duplicate of {targetFileName}");
                logger.Trace("Matching remaining logic options");

                if (queue.ConfigData.OverwriteTargetDuplicates)
                {
                    if (File.Exists(targetFileName))
                    {
                        // The existing file is deleted now, when the path is assigned, not when
                        // the page is written.
                        File.Delete(targetFileName);
                    }

                    page.FullOutputPath = targetFileName;

                    return page;
                }

                if (queue.ConfigData.TargetDuplicatesWithID)
                {
                    page.FullOutputPath = GetTargetMaskOrIncrementFileName(queue.FilePath, targetFileName);

                    return page;
                }

                if (queue.ConfigData.MoveDuplicatesFromTargetToError)
                {
                    page.ErrorReason = ErrorReason.ImageDocumentError;
                    page.IsErrorDocument = true;
                    page.FullOutputPath = GetErrorOutputPath(queue, page.ErrorReason, page);

                    return page;
                }

                // Appending keeps the existing path; with no duplicate flag set, the code falls
                // through and returns the same existing path.
                if (queue.ConfigData.AppendPagesToExistingFile)
                {
                    page.FullOutputPath = targetFileName;
                    return page;
                }
            }

            // Reached when no duplicate exists or no duplicate flag applied.
            page.FullOutputPath = targetFileName;
            logger.Trace($"Calculated output name was [{page}] and [{targetFileName}]");
            return page;
        }
    }
}

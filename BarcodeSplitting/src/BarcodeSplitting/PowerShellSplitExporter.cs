/*
 * Builds a document object describing one split output (paths, configuration, page range,
 * recognized text and barcodes per page) and passes it as a single named parameter to a configured
 * PowerShell script run in a fresh runspace. Both script entry points call FillDocument first,
 * then open a runspace, invoke the script path as a command, and close the runspace.
 * RunSubfolderScript reads hashtables returned by the script and writes the subfolder and file
 * name back onto the split command. RunPowerShellScript discards the script output and rethrows
 * failures after logging them.
 */
using BarcodeOCR.Contracts.Models;
using BarcodeOCR.Contracts.Models.Renaming;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace BarcodeSplitting
{
	internal static class PowerShellSplitExporter
	{
		/// <summary>
		/// Holds the page being filled so MatchesPageNumber can serve as the SingleOrDefault
		/// predicate; the loop in FillDocument changes PageNumber each pass, and the predicate
		/// reads the current value when it runs.
		/// </summary>
		private sealed class PageNumberCapture
		{
			public int PageNumber;

			internal bool MatchesPageNumber(KeyValuePair<int, string> entry)
			{
				return entry.Key == PageNumber;
			}
		}

		/// <summary>
		/// Results go back through splitCommand. When the script is disabled or missing, or
		/// anything throws, OutputSubFolder ends up empty and nothing is rethrown.
		/// </summary>
		internal static void RunSubfolderScript(QueueData queueData, CustomBarcode[] barcodes, ref SplitCommandTableModel splitCommand)
		{
			try
			{
				Logger2.Write(StringTable.ReadString(54892));
				// The script runs only if the setting is on and the file exists at the configured
				// path.
				if (!queueData.ConfigData.UseSubfolderScript || !File.Exists(queueData.ConfigData.SubfolderScriptPath))
				{
					Logger2.Write(StringTable.ReadString(55030));
					splitCommand.OutputSubFolder = "";
					return;
				}
				ProcessLog.WriteInfo(queueData.ConfigData, StringTable.ReadString(55222));
				Logger2.Write(StringTable.ReadString(55315));
				BarcodeOCR.PowerShellModels.Document document = new BarcodeOCR.PowerShellModels.Document();
				// The document is filled before the script runs, so its Subfolder carries
				// splitCommand's OutputSubFolder as it was before this call.
				PowerShellSplitExporter.FillDocument(ref document, barcodes, splitCommand, queueData);
				Runspace runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
				runspace.Open();
				Pipeline pipeline = runspace.CreatePipeline();
				Command command = new Command(queueData.ConfigData.SubfolderScriptPath);
				// The script must accept a parameter with this name; the same name is used in
				// RunPowerShellScript.
				CommandParameter parameter = new CommandParameter(StringTable.ReadString(55461), document);
				command.Parameters.Add(parameter);
				pipeline.Commands.Add(command);
				Logger2.Write(StringTable.ReadString(55486));
				System.Collections.ObjectModel.Collection<PSObject> collection;
				try
				{
					collection = pipeline.Invoke();
				}
				finally
				{
					// The runspace is closed whether or not the script throws.
					runspace.Close();
				}
				// If no output carries a matching key, both values stay empty and
				// FileNameWithExtension is still overwritten with an empty string.
				var subFolder = "";
				var fileName = "";
				// Each output's BaseObject is cast to Hashtable, so any other output type throws
				// and lands in the catch below. If several outputs set the same key, the last one
				// read wins.
				foreach (var result in collection)
				{
					foreach (DictionaryEntry entry in (System.Collections.Hashtable)result.BaseObject)
					{
						var key = (string)entry.Key;
						var value = entry.Value.ToString();
						Logger2.Write(StringTable.ReadString(55575) + key + StringTable.ReadString(55642) + value);
						if (key == StringTable.ReadString(55651))
						{
							subFolder = value;
						}
						if (key == StringTable.ReadString(55680))
						{
							fileName = value;
						}
					}
				}
				Logger2.Write(StringTable.ReadString(55699));
				splitCommand.FileNameWithExtension = fileName;
				splitCommand.OutputSubFolder = subFolder;
				ProcessLog.WriteInfo(queueData.ConfigData, StringTable.ReadString(55792) + subFolder);
				ProcessLog.WriteInfo(queueData.ConfigData, StringTable.ReadString(55865) + fileName);
			}
			catch (Exception ex)
			{
				// A failure inside the result loop leaves FileNameWithExtension unchanged, because
				// only OutputSubFolder is reset here.
				Logger2.Write(StringTable.ReadString(55936) + ex);
				ProcessLog.WriteError(queueData.ConfigData, "", StringTable.ReadString(56061) + ex.Message);
				splitCommand.OutputSubFolder = "";
			}
		}

		/// <summary>
		/// Takes splitCommand without ref and reads nothing back. The script runs only when both
		/// the feature flag and the configuration allow it.
		/// </summary>
		internal static void RunPowerShellScript(QueueData queueData, CustomBarcode[] barcodes, SplitCommandTableModel splitCommand)
		{
			try
			{
				Logger2.Write(StringTable.ReadString(56144));
				if (!FeatureFlags.IsEnabled(StringTable.ReadString(30897)))
				{
					Logger2.Write(StringTable.ReadString(56237));
					return;
				}
				if (!queueData.ConfigData.LaunchPowerShellScript || !File.Exists(queueData.ConfigData.PowerShellScriptPath))
				{
					Logger2.Write(StringTable.ReadString(56381));
					return;
				}
				ProcessLog.WriteInfo(queueData.ConfigData, StringTable.ReadString(56519));
				Logger2.Write(StringTable.ReadString(56580));
				BarcodeOCR.PowerShellModels.Document document = new BarcodeOCR.PowerShellModels.Document();
				PowerShellSplitExporter.FillDocument(ref document, barcodes, splitCommand, queueData);
				Runspace runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
				runspace.Open();
				Pipeline pipeline = runspace.CreatePipeline();
				Command command = new Command(queueData.ConfigData.PowerShellScriptPath);
				CommandParameter parameter = new CommandParameter(StringTable.ReadString(55461), document);
				command.Parameters.Add(parameter);
				pipeline.Commands.Add(command);
				Logger2.Write(StringTable.ReadString(55486));
				try
				{
					// The pipeline output is ignored; only success or an exception matters.
					pipeline.Invoke();
				}
				finally
				{
					runspace.Close();
				}
				ProcessLog.WriteInfo(queueData.ConfigData, StringTable.ReadString(56681));
			}
			catch (Exception ex)
			{
				Logger2.Write(StringTable.ReadString(56750) + ex);
				// Unlike RunSubfolderScript, the failure reaches the caller.
				throw;
			}
		}

		/// <summary>
		/// Exceptions are logged with their message only and are not rethrown, so the caller can
		/// get a partly filled document. For example, an empty PageNumbers makes Min() throw before
		/// Pages is assigned.
		/// </summary>
		internal static void FillDocument(ref BarcodeOCR.PowerShellModels.Document document, CustomBarcode[] barcodes, SplitCommandTableModel splitCommand, QueueData queueData)
		{
			try
			{
				Logger2.Write(StringTable.ReadString(56831));
				document.BackupFilePath = queueData.FullBackupPath;
				document.Subfolder = splitCommand.OutputSubFolder;
				document.ProcessingStartTime = queueData.FileProcessStartTime;
				document.ConfigurationGuid = queueData.ConfigData.ConfigurationGuid.ToString();
				document.ConfigurationName = queueData.ConfigData.ConfigurationName;
				document.DestinationFilePath = splitCommand.FullOutputPath;
				// PageNumbers is counted including removed pages, so 5 page numbers with 2 removed
				// gives 3.
				document.NumberOfPages = splitCommand.PageNumbers.Count - splitCommand.CountOfRemovedPages;
				document.NumberOfRemovedPages = splitCommand.CountOfRemovedPages;
				document.SourceFilePath = queueData.FilePath;
				document.ConfigurationFilePath = Logger2.ConfigurationFolder + StringTable.ReadString(56890);
				document.UsedBarcode = splitCommand.BarcodeText;
				document.ErrorReason = splitCommand.ErrorReason.ToString();
				// Result is true when the error flag mapped to 1 or 0 equals the configured
				// constant.
				document.Result = (splitCommand.IsErrorDocument ? 1 : 0) == NumericConstants.GetValue(8901);
				document.StartPage = splitCommand.PageNumbers.Min();
				document.EndPage = splitCommand.PageNumbers.Max();
				document.Pages = new List<BarcodeOCR.PowerShellModels.Page>();
				Logger2.Write(StringTable.ReadString(56927) + document.StartPage + StringTable.ReadString(52656) + document.EndPage + StringTable.ReadString(18652));
				PageNumberCapture capture = new PageNumberCapture();
				capture.PageNumber = splitCommand.PageNumbers.Min();
				// The loop walks from the lowest to the highest page number, so pages lying
				// between listed numbers are emitted too, not only those in PageNumbers. Max() is
				// evaluated again on every pass.
				while (capture.PageNumber <= splitCommand.PageNumbers.Max())
				{
					Logger2.Write(StringTable.ReadString(57012) + capture.PageNumber + StringTable.ReadString(18652));
					Logger2.Write(StringTable.ReadString(57075) + (queueData.RecognizedTextOnPages != null ? queueData.RecognizedTextOnPages.Count : 0) + StringTable.ReadString(18652));
					BarcodeOCR.PowerShellModels.Page page = new BarcodeOCR.PowerShellModels.Page();
					page.Number = capture.PageNumber;
					if (queueData.RecognizedTextOnPages != null && queueData.RecognizedTextOnPages.ContainsKey(capture.PageNumber))
					{
						Logger2.Write(StringTable.ReadString(57148) + capture.PageNumber);
						// ContainsKey has already confirmed a match, and dictionary keys are
						// unique, so SingleOrDefault finds exactly one entry here.
						page.RecognizedText = Enumerable.SingleOrDefault(queueData.RecognizedTextOnPages, new Func<KeyValuePair<int, string>, bool>(capture.MatchesPageNumber)).Value;
					}
					else
					{
						page.RecognizedText = "";
					}
					if (queueData.RecognitionResultsTotal != null)
					{
						// Every barcode recognized in the whole file is scanned for each page, and
						// only those on the current page are copied.
						foreach (CustomBarcode barcode in queueData.RecognitionResultsTotal)
						{
							if (barcode.Page == capture.PageNumber)
							{
								BarcodeOCR.PowerShellModels.Barcode psBarcode = new BarcodeOCR.PowerShellModels.Barcode
								{
									Text = barcode.BarcodeString,
									Type = barcode.SourceInformation.TypeString,
									X = barcode.SourceInformation.Left,
									Y = barcode.SourceInformation.Top
								};
								page.Barcodes.Add(psBarcode);
							}
						}
					}
					document.Pages.Add(page);
					// The step comes from a configured constant, so whether every page in the
					// range is visited depends on that value.
					capture.PageNumber += NumericConstants.GetValue(8929);
				}
			}
			catch (Exception ex)
			{
				Logger2.Write(StringTable.ReadString(57223) + ex.Message);
			}
		}
	}
}

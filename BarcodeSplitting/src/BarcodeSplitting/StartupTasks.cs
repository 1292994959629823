/*
 * RunStartup runs the service's startup sequence in a fixed order. It initialises the process log
 * and checks the license. If the license check fails, it logs an error and returns. If it passes,
 * it writes a diagnostics report of license, environment and hardware details to a file and
 * repeats those details at trace level through NLog. It then checks the monthly page limit and
 * trial expiry, validates network folders on first start, and starts the configuration-driven
 * folder watchers and service pipe. AppConfig.ConfigDataList is the shared state: it is assigned
 * from GetConfigurationDataList before any SplitDocuments instance is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Forms;
using NLog;
using BarcodeOCR.Contracts.Configuration;
using BarcodeOCR.Core;

namespace BarcodeSplitting
{
    /// <summary>
    /// Holds only static members, so no instance is ever needed; all state lives in the static
    /// Logger and in the static classes it calls.
    /// </summary>
    internal class StartupTasks
    {

        /// <summary>
        /// A reference to the <see cref="Logger"/> for this class.
        /// </summary>
        internal static Logger Logger = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Writes one fixed warning text from the string table through the class logger.
        /// </summary>
        internal static void LogWarning()
        {
            Logger.Warn(StringTable.ReadString(8715));
        }


        /// <summary>
        /// Each step depends on the ones before it, so moving a call changes what runs on failure.
        /// </summary>
        internal static void RunStartup()
        {
            // A nonzero constant means true; the flag is set before ProcessLog.Initialize is
            // called.
            ProcessLog.IsMsi = NumericConstants.ReadInt(2688) != 0;
            ProcessLog.Initialize();
            Logger.Info(StringTable.ReadString(8766));

            // The argument is a nonzero test on a numeric constant. A false result takes the else
            // branch, which returns before the page limit, configuration and watcher steps.
            if (FeatureFlags.CheckLicense(NumericConstants.ReadInt(2692) != 0))
            {
                Logger.Info(StringTable.ReadString(8825));
                StringWriter stringWriter = new StringWriter();
                try
                {
                    // Starts at a constant so the report still has a value if the count below
                    // throws an IOException.
                    int tempFiles = NumericConstants.ReadInt(2696);
                    try
                    {
                        // Count forces the whole enumeration, using the pattern and search option
                        // read from the tables.
                        tempFiles = Directory.EnumerateFiles(Path.GetTempPath(), StringTable.ReadString(8894), (SearchOption)NumericConstants.ReadInt(2700)).Count();
                        // Creating, writing and deleting a temp file probes whether the temp
                        // directory is usable. Path.GetTempFileName throws an IOException when it
                        // cannot create a file, which lands in the catch below.
                        string tempFile = Path.GetTempFileName();
                        File.WriteAllText(tempFile, StringTable.ReadString(8897));
                        File.Delete(tempFile);
                        // Warnings are logged only when the count reaches the threshold constant.
                        // The IOException path logs the same two texts and also records them as
                        // errors.
                        if (tempFiles >= NumericConstants.ReadInt(2704))
                        {
                            ProcessLog.LogMessage(null, StringTable.ReadString(8906));
                            ProcessLog.LogMessage(null, StringTable.ReadString(9048));
                        }
                    }
                    catch (IOException)
                    {
                        ProcessLog.LogMessage(null, StringTable.ReadString(8906));
                        ProcessLog.LogMessage(null, StringTable.ReadString(9048));
                        ProcessLog.LogError(null, StringTable.ReadString(8906), "");
                        ProcessLog.LogError(null, StringTable.ReadString(9048), "");
                    }

                    // The report is collected in memory and reaches disk only at the WriteAllText
                    // call further down. Any exception that is not an IOException and not inside
                    // the WMI block skips both the file and the license copy, and the empty catch
                    // hides it.
                    stringWriter.WriteLine(StringTable.ReadString(9190));
                    stringWriter.WriteLine(StringTable.ReadString(9229) + Application.ProductVersion);
                    stringWriter.WriteLine(StringTable.ReadString(9272));

                    stringWriter.WriteLine(StringTable.ReadString(9313) + FeatureFlags.IsTrial.ToString());
                    stringWriter.WriteLine(StringTable.ReadString(9356) + FeatureFlags.IsExpired.ToString());
                    stringWriter.WriteLine(StringTable.ReadString(9399) + FeatureFlags.IsRunning.ToString());

                    stringWriter.WriteLine(StringTable.ReadString(9442) + FeatureFlags.RemainingTrialDays);
                    stringWriter.WriteLine(StringTable.ReadString(9485) + FeatureFlags.Edition);
                    stringWriter.WriteLine(StringTable.ReadString(9190));

                    stringWriter.WriteLine(StringTable.ReadString(9528));
                    stringWriter.WriteLine(StringTable.ReadString(9190));

                    stringWriter.WriteLine(StringTable.ReadString(9569) + FeatureFlags.Company);
                    stringWriter.WriteLine(StringTable.ReadString(9612) + FeatureFlags.SerialNumber);
                    stringWriter.WriteLine(StringTable.ReadString(9655) + FeatureFlags.MaintenaceUntil);
                    stringWriter.WriteLine(StringTable.ReadString(9698) + FeatureFlags.PagesPerMonths);

                    stringWriter.WriteLine(StringTable.ReadString(9190));

                    stringWriter.WriteLine(StringTable.ReadString(9741));
                    stringWriter.WriteLine(StringTable.ReadString(9190));

                    stringWriter.WriteLine(StringTable.ReadString(9782) + Environment.MachineName);
                    stringWriter.WriteLine(StringTable.ReadString(9825) + Environment.UserName);
                    stringWriter.WriteLine(StringTable.ReadString(9868) + Environment.OSVersion);
                    stringWriter.WriteLine(StringTable.ReadString(9911) + Environment.Is64BitOperatingSystem.ToString());
                    stringWriter.WriteLine(StringTable.ReadString(9954) + Logger2.CheckHardDisk().ToString());
                    stringWriter.WriteLine(StringTable.ReadString(9997) + Environment.UserDomainName.ToString());

                    stringWriter.WriteLine(StringTable.ReadString(10040) + tempFiles);

                    stringWriter.WriteLine(StringTable.ReadString(10083) + SystemInfo.GetEthernetMacs());

                    stringWriter.WriteLine(StringTable.ReadString(10126) + BuildInfo.CoresCount);

                    // The core total starts from a constant, and each result of the first WMI
                    // query adds its property value. int.Parse throws on a non-numeric value; the
                    // inner catch then drops the core line and all processor lines, but the rest
                    // of the report is still written.
                    int numberOfCores = NumericConstants.ReadInt(2708);

                    try
                    {
                        foreach (System.Management.ManagementBaseObject item in new System.Management.ManagementObjectSearcher(StringTable.ReadString(10169)).Get())
                        {
                            numberOfCores += int.Parse(item[StringTable.ReadString(10228)].ToString());
                        }
                        stringWriter.WriteLine(StringTable.ReadString(10255) + numberOfCores);


                        // A second WMI query adds one report line per returned object, each
                        // showing one property value.
                        foreach (System.Management.ManagementBaseObject mo in new System.Management.ManagementObjectSearcher(StringTable.ReadString(10298)).Get())
                        {
                            stringWriter.WriteLine(StringTable.ReadString(10367) + mo[StringTable.ReadString(10410)]);
                        }
                    }
                    catch (Exception) { }

                    stringWriter.WriteLine(StringTable.ReadString(9190));

                    // The path is a plain concatenation of LogDirectory and a table string, so any
                    // separator has to come from one of those two parts.
                    File.WriteAllText(Logger2.LogDirectory + 
                        StringTable.ReadString(10461), stringWriter.ToString());
                    // Runs only after the report file was written without an exception.
                    DocumentFileOperations.CopyLicenseFileAndDependeciesFile();
                }
                catch (Exception ex)
                {
                }

                // Has its own try, so a failure while building the report file does not stop this
                // trace output. Unlike the file, it also logs HardDiskSerialNumber.
                try
                {
                    Logger.Debug(StringTable.ReadString(10492) + Application.ProductVersion);
                    Logger.Trace(StringTable.ReadString(10537) + FeatureFlags.IsTrial.ToString());
                    Logger.Trace(StringTable.ReadString(10582) + FeatureFlags.IsExpired.ToString());
                    Logger.Trace(StringTable.ReadString(10627) + FeatureFlags.IsRunning.ToString());
                    Logger.Trace(StringTable.ReadString(10672) + FeatureFlags.RemainingTrialDays);
                    Logger.Trace(StringTable.ReadString(10717) + FeatureFlags.Edition);
                    Logger.Trace(StringTable.ReadString(10762) + FeatureFlags.SerialNumber);
                    Logger.Trace(StringTable.ReadString(10807) + FeatureFlags.HardDiskSerialNumber.ToString());
                    Logger.Trace(StringTable.ReadString(10852) + FeatureFlags.Company);
                    Logger.Trace(StringTable.ReadString(10897) + FeatureFlags.MaintenaceUntil);
                    Logger.Trace(StringTable.ReadString(10942) + FeatureFlags.PagesPerMonths);

                    Logger.Trace(StringTable.ReadString(10987) + Environment.MachineName);
                    Logger.Trace(StringTable.ReadString(11032) + Environment.UserDomainName.ToString());
                    Logger.Trace(StringTable.ReadString(11077) + Environment.UserName);
                    Logger.Trace(StringTable.ReadString(11122) + Environment.OSVersion);
                    Logger.Trace(StringTable.ReadString(11167) + Environment.Is64BitOperatingSystem.ToString());
                    Logger.Trace(StringTable.ReadString(11212) + Logger2.CheckHardDisk().ToString());
                    Logger.Trace(StringTable.ReadString(11257) + SystemInfo.GetEthernetMacs());
                    Logger.Trace(StringTable.ReadString(11302) + BuildInfo.CoresCount);

                    // This count starts from its own constant rather than reusing the total
                    // computed for the file.
                    int numberOfCores = NumericConstants.ReadInt(2712);

                    try
                    {
                        foreach (System.Management.ManagementBaseObject item in new System.Management.ManagementObjectSearcher(StringTable.ReadString(10169)).Get())
                            numberOfCores += int.Parse(item[StringTable.ReadString(10228)].ToString());
                        Logger.Trace(StringTable.ReadString(11347) + numberOfCores);

                        foreach (System.Management.ManagementBaseObject mo in new System.Management.ManagementObjectSearcher(StringTable.ReadString(10298)).Get())
                        {
                            Logger.Trace(StringTable.ReadString(11392) + mo[StringTable.ReadString(10410)]);
                        }

                    }
                    catch (Exception) { }
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                // In the unlicensed case, the serial number is read from the config file and an
                // error is logged. Returning here skips every later startup step.
                Logger2.ReadSerialNumberFromConfigFile(StringTable.ReadString(11437));
                ProcessLog.LogError(null, null, StringTable.ReadString(11486));
                return;
            }

            // Runs only when the license check passed.
            MonthlyPageLimiter.Check();

            // The edition is lower-cased before comparison, and expiry is checked only for the
            // edition matching the table string. Application.Exit returns to this method, so the
            // steps below still run in this call.
            if (FeatureFlags.Edition.ToLower() == StringTable.ReadString(11541) && ShutdownPolicy.IsTrialExpired())
            {
                ProcessLog.LogError(null, "", StringTable.ReadString(11550));
                Application.Exit();
            }

            // ProcessLog.Initialize is called a second time here, after the license and expiry
            // steps.
            ProcessLog.Initialize();
            ProcessLog.LogMessage(null, StringTable.ReadString(11661));
            // The result is logged immediately, and on first start only, configuration is loaded
            // and network folders are validated before watching begins.
            bool isFirstStart = DocumentFileOperations.IsFirstStart(NumericConstants.ReadInt(2716) != 0);
            Logger2.LogFormatMessage(StringTable.ReadString(11716) + isFirstStart.ToString());

            if (isFirstStart)
            {
                // GetConfigurationDataList throws an ApplicationException when the list is null or
                // too short. Nothing in RunStartup catches it, so it propagates to the caller.
                AppConfig.ConfigDataList = GetConfigurationDataList();
                // When validation fails, three errors are logged, the thread sleeps for a constant
                // delay, and Environment.Exit ends the whole process with a code read from the
                // constants.
                bool isValidConfig = new SplitDocuments().ValidateIfAllNetworkFoldersStillExist(NumericConstants.ReadInt(2720) != 0);

                if (!isValidConfig)
                {
                    ProcessLog.LogError(null, "", StringTable.ReadString(11819));
                    ProcessLog.LogError(null, "", StringTable.ReadString(11908));
                    ProcessLog.LogError(null, "", StringTable.ReadString(11989));
                    Logger2.LogFormatMessage(StringTable.ReadString(12062));
                    System.Threading.Thread.Sleep(NumericConstants.ReadInt(2724));
                    Logger2.LogFormatMessage(StringTable.ReadString(12252));
                    // If network does not exist at start up the exit the process.
                    Environment.Exit(NumericConstants.ReadInt(2728));
                }
            }

            // Both the first-start path and the normal path continue here.
            Logger2.LogFormatMessage(StringTable.ReadString(12371));

            // Start monitoring configuration file
            StartWatchingConfigFile();
            // Service status is checked and document operations initialised only after the
            // watchers and pipe have been set up.
            HardwareInfo.CheckServiceStatus();
            DocumentFileOperations.Initialize();
            Logger2.LogFormatMessage(StringTable.ReadString(12438));
        }


        /// <summary>
        /// Gets the configuration data list.
        /// </summary>
        /// <returns>The <see cref="T:List{ConfigurationData}"/> for the configurations read from the underlying configuration file.</returns>
        private static List<ConfigurationData> GetConfigurationDataList()
        {
            // A new AppConfig is created on each call, so every call rereads the configurations.
            AppConfig appConfig = new AppConfig();
            List<ConfigurationData> configurationData = appConfig.GetConfigurations();

            // A null list and a count at or below the constant both throw, so callers never
            // receive an empty list.
            if (configurationData == null || configurationData.Count <= NumericConstants.ReadInt(2732))
            {
                throw new ApplicationException(StringTable.ReadString(12471));
            }

            return configurationData;
        }


        /// <summary>
        /// Starts watching config file for changes
        /// </summary>
        private static void StartWatchingConfigFile()
        {
            try
            {
                // On first start this is the second load of the list. An exception here is caught
                // by the outer catch and logged by message alone, and no watcher or pipe is set
                // up.
                AppConfig.ConfigDataList = GetConfigurationDataList();
                ProcessLog.LogMessage(null, AppConfig.ConfigDataList.Count + StringTable.ReadString(12560));
                // The same SplitDocuments instance sets up the folder watchers and is handed to
                // the service pipe.
                SplitDocuments splitDocuments = new SplitDocuments();
                splitDocuments.InitSplitDirectoriesFsw();
                BarcodeOCR.Core.Status.ServicePipe.Open(splitDocuments);

                foreach (ConfigurationData configData in AppConfig.ConfigDataList)
                {
                    // directoryPath is updated before each write and delete so the catch can
                    // report which folder failed. A failure skips the remaining writes and deletes
                    // for that entry, and the loop moves on to the next entry.
                    string directoryPath = "";

                    try
                    {
                        // A probe file is written with fixed content into the destination folder,
                        // the error folder and each watcher folder in turn.
                        directoryPath = configData.DestinationFolderPath;
                        File.WriteAllText(directoryPath + StringTable.ReadString(12631), StringTable.ReadString(12650));
                        directoryPath = configData.ErrorFolderPath;
                        File.WriteAllText(directoryPath + StringTable.ReadString(12631), StringTable.ReadString(12650));
                        foreach (string watcherFolderPath in configData.WatcherFolderPath)
                        {
                            directoryPath = watcherFolderPath;
                            File.WriteAllText(directoryPath + StringTable.ReadString(12631), StringTable.ReadString(12650));
                        }

                        // The probe files are then deleted in the same order they were written.
                        directoryPath = configData.DestinationFolderPath;
                        File.Delete(configData.DestinationFolderPath + StringTable.ReadString(12631));
                        directoryPath = configData.ErrorFolderPath;
                        File.Delete(configData.ErrorFolderPath + StringTable.ReadString(12631));
                        foreach (string watcherFolderPath in configData.WatcherFolderPath)
                        {
                            directoryPath = watcherFolderPath;
                            File.Delete(directoryPath + StringTable.ReadString(12631));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the folder path is logged; the exception itself is not included.
                        ProcessLog.LogError(null, string.Empty, StringTable.ReadString(12689) + directoryPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from loading the configuration, setting up the watchers or
                // opening the pipe, and logs only the exception message.
                ProcessLog.LogError(null, string.Empty, ex.Message);
            }
        }
    }
}

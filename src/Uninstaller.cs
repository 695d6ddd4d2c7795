/*
 * Removes the networking suite from a machine in separate steps. Services are stopped, deleted or
 * reconfigured through sc.exe, and driver packages are found by original INF name and removed
 * through PnpUtil. App packages go through AppxUtil, a network filter through netcfg, and folders
 * and registry entries are deleted directly. Each public method is a step the caller picks and
 * orders; they share only static paths and name lists, and the class keeps no instance state.
 * resetSettings, DisableKillerSoftware and EnableKillerSoftware reuse the same service calls to
 * reset or toggle the software without removing it.
 */
using KillerDCHUUninstaller.PnpUtil;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management.Automation.Runspaces;
using System.Collections.ObjectModel;
using System.Management.Automation;

namespace KillerDCHUUninstaller
{
    class Uninstaller
    {
        /// <summary>
        /// Paths are built under sysnative so that a 32-bit process on 64-bit Windows runs the
        /// native sc.exe and netcfg.exe and reaches the real drivers folder.
        /// </summary>
        static string sysnativeRoot =
            Path.GetFullPath(string.Format("{0}\\{1}",
            Environment.GetEnvironmentVariable("WINDIR"),
            "sysnative"));

        static string system32Root =
            Path.GetFullPath(string.Format("{0}\\{1}",
            Environment.GetEnvironmentVariable("WINDIR"),
            "system32"));

        static string sc_exe =
            Path.GetFullPath(string.Format("{0}\\sc.exe",
            sysnativeRoot));

        static string netcfg_exe =
            Path.GetFullPath(string.Format("{0}\\netcfg.exe",
            sysnativeRoot));

        static string driversFolder =
            Path.GetFullPath(string.Format("{0}\\drivers",
            sysnativeRoot));

        static string programFilesFolder = getProgramFilesDirectory();

        static string programDataFolder =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        static string KillerDirectory =
            Path.GetFullPath(string.Format("{0}\\CalviVel\\Killer",
            driversFolder));

        static string KillerProgramFilesDirectory =
            Path.GetFullPath(string.Format("{0}\\Killer Networking\\Killer Control Center",
            programFilesFolder));

        static string KillerProgramDataDirectory =
            Path.GetFullPath(string.Format("{0}\\CalviVel\\Killer",
            programDataFolder));

        /// <summary>
        /// resetSettings deletes the FirstRun value under this key while the service is stopped.
        /// </summary>
        static string firstRunRegistryLocation = @"SYSTEM\CurrentControlSet\Services\Killer Network Service\ServiceCFG";

        /// <summary>
        /// Each entry gets its own sc call, so case variants of one name cause repeated calls for
        /// what may be the same service.
        /// </summary>
        static string[] knsNames = new string[]
        {
            "Killer Network Service",
            "Killer Network Service x64",
            "killer network service",
            "killer network service x64"
        };

        static string[] rfeNames = new string[]
        {
            "rfecosvc",
            "kfecosvc"
        };

        static string[] supplementalServiceNames = new string[]
        {
            "xTendSoftAPService",
            "xTendUtilityService",
            "xtendsoftapservice",
            "xtendutilityservice",

            "KNDBWMService",
            "KillerSmartphoneSleepService",
            "Killer Analytics Service",
            "KillerSmartConnectService",
            "Killer WiFi Optimization Service",
            "KAPSService",
            "Killer Analystics Service",
            "KNDBWM"
        };

        static string KBEXndisDriverName = "kbex_ndislwf";

        /// <summary>
        /// CleanReg looks under each root listed here for the subkeys in registryKeysToDelete and
        /// for the value-name fragments in registryKeysToDeleteRegValues.
        /// </summary>
        static string[] registryKeysToDeleteRoot = new string[]
        {
            @"SOFTWARE\CalviVel"
        };

        static string[] kbexregistryKeystoDelete = new string[]
        {
            @"SYSTEM\CurrentControlSet\Services\KBEXLwf"
        };

        static string[] registryKeysToDelete = new string[]
        {
            "SAP",
            "KAPS",
            "Green"
        };

        static string[] registryKeysToDeleteRegValues = new string[]
        {
            "KillerHWConfig"
        };

        /// <summary>
        /// These are matched as substrings of value names under the SharedDLLs key, whose value
        /// names are file paths, so any path ending in speedtest.exe matches.
        /// </summary>
        static string[] registryValuesToDelete = new string[]
        {
            "KillerNetworkService.exe",
            "speedtest.exe",
            "SpeedTestDLL.dll"
        };

        static string[] registryValuesToDeleteRootKey = new string[]
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs"
        };

        /// <summary>
        /// SpecialFolder.ProgramFiles gives the x86 folder to a 32-bit process on 64-bit Windows,
        /// so ProgramW6432 is read there to get the 64-bit folder; every other case uses the
        /// special folder.
        /// </summary>
        static string getProgramFilesDirectory()
        {
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                return Environment.GetEnvironmentVariable("ProgramW6432");
            }
            return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        }

        static string getProgramDataDirectory()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        /// <summary>
        /// Returns RemoveDriver's report text for the named INF; removeComponent and
        /// removeBetaComponent work the same way.
        /// </summary>
        public string removeExtension()
        {
            Log.LogMessage(string.Format("{{Uninstaller}} Removing extension"));
            return RemoveDriver("killernetworkextension.inf");
        }

        public string removeComponent()
        {
            Log.LogMessage(string.Format("{{Uninstaller}} Removing component"));
            return RemoveDriver("killernetworkcomponent.inf");
        }

        public string removeBetaComponent()
        {
            Log.LogMessage(string.Format("{{Uninstaller}} Removing Beta component"));
            return RemoveDriver("killernetworkbetacomponent.inf");
        }

        /// <summary>
        /// sc results are only logged, so a missing service or a failed stop does not end the loop.
        /// </summary>
        public void stopKNS()
        {
            foreach (string _serviceName in knsNames)
            {
                Log.LogMessage(string.Format("{{Uninstaller}} Stopping KNS: {0}", _serviceName));
                scProcessor(_serviceName, "stop");
            }
        }

        /// <summary>
        /// sc delete on a running service only marks it for deletion, so running stopKNS first lets
        /// the removal take effect at once.
        /// </summary>
        public void removeKNS()
        {
            foreach (string _serviceName in knsNames)
            {
                Log.LogMessage(string.Format("{{Uninstaller}} Removing KNS: {0}", _serviceName));
                scProcessor(_serviceName, "delete");
            }
        }

        public void stopRFE()
        {
            foreach (string _serviceName in rfeNames)
            {
                Log.LogMessage(string.Format("{{Uninstaller}} Stopping RFE: {0}", _serviceName));
                scProcessor(_serviceName, "stop");
            }
        }

        public void removeRFE()
        {
            foreach (string _serviceName in rfeNames)
            {
                Log.LogMessage(string.Format("{{Uninstaller}} Removing RFE: {0}", _serviceName));
                scProcessor(_serviceName, "delete");
            }
        }

        public void stopSupplemental()
        {
            foreach (string _serviceName in supplementalServiceNames)
            {
                Log.LogMessage(string.Format("{{Uninstaller}} Stopping Supplemental Service: {0}", _serviceName));
                scProcessor(_serviceName, "stop");
            }
        }

        public void removeSupplemental()
        {
            foreach (string _serviceName in supplementalServiceNames)
            {
                Log.LogMessage(string.Format("{{Uninstaller}} Removing Supplemental Service: {0}", _serviceName));
                scProcessor(_serviceName, "delete");
            }
        }

        /// <summary>
        /// Handles two package identities in turn. Outcomes are only logged and nothing is
        /// returned, so a failed removal does not stop the next package.
        /// </summary>
        public void removeAppx()
        {
            var appxUtil = new AppxUtil();

            string[] appxIdentitiesToUninstall =
            {
                "CalviVel.KillerControlCenter",
                "CalviVel.KillerControlCenterBeta"
            };

            foreach (string _identity in appxIdentitiesToUninstall)
            {
               // The lookup for this identity runs first; the collection read next is what gets
               // removed, and an empty one skips to the next identity.
               appxUtil.DetectAppxByName(_identity);

                // Check to see if package with the name we are looking for exists
                Collection<IAppx> appxs = appxUtil.GetAppxs();
                if(appxs.Count == 0)
                {
                    Log.LogMessage("{Uninstaller} No instance of the app (" + _identity + ") was found.");
                    continue;
                }

                foreach (IAppx appx in appxs)
                {
                    Log.LogMessage("{Uninstaller} Removing Appx: " + appx.PackageFullName);
                    var removed = appxUtil.RemoveAppx(appx);
                    Log.LogMessage("{Uninstaller} Removal of \"" + appx.PackageFullName + "\" was " + (removed ? "successful" : "unsuccessful"));

                }
            }
        }

        /// <summary>
        /// Deletes the whole folder tree recursively. A missing folder is skipped without a log
        /// line, and any deletion error, such as a file in use, is logged and swallowed, leaving
        /// behind whatever had not yet been deleted.
        /// </summary>
        public void removeFiles()
        {
            if (Directory.Exists(KillerDirectory))
            {
                try
                {
                    Directory.Delete(KillerDirectory, true);
                    Log.LogMessage(string.Format("{{Uninstaller}} Deleted Killer Directory"));
                }
                catch (Exception e)
                {
                    Log.LogMessage(string.Format("{{Uninstaller}} An error occured while deleting the Killer Directory: [Error= {0} ]",
                        e.Message
                    ));
                }
            }
        }

        /// <summary>
        /// Same pattern as removeFiles, for the 64-bit Program Files folder chosen by
        /// getProgramFilesDirectory.
        /// </summary>
        public void removeProgramFiles()
        {
            if (Directory.Exists(KillerProgramFilesDirectory))
            {
                try
                {
                    Directory.Delete(KillerProgramFilesDirectory, true);
                    Log.LogMessage(string.Format("{{Uninstaller}} Deleted Killer Program Files"));
                }
                catch (Exception e)
                {
                    Log.LogMessage(string.Format("{{Uninstaller}} An error occured while deleting the Killer Program Files: [Error= {0} ]",
                        e.Message
                    ));
                }
            }
        }

        /// <summary>
        /// Same pattern, for the folder under common application data; resetSettings also deletes a
        /// config file inside it.
        /// </summary>
        public void removeProgramDataFiles()
        {
            if (Directory.Exists(KillerProgramDataDirectory))
            {
                try
                {
                    Directory.Delete(KillerProgramDataDirectory, true);
                    Log.LogMessage(string.Format("{{Uninstaller}} Deleted Killer Program Data files"));
                }
                catch (Exception e)
                {
                    Log.LogMessage(string.Format("{{Uninstaller}} An error occured while deleting the Killer Program Data Files: [Error= {0} ]",
                        e.Message
                    ));
                }
            }
        }

        /// <summary>
        /// Uninstalls the filter component with netcfg -u and then deletes its service key.
        /// netcfg's output is read to the end only to wait for it; the text and exit code are not
        /// checked, so the registry step runs whatever the outcome.
        /// </summary>
        public void removeKBEX()
        {
            Process p = new Process();
            p.StartInfo.FileName = netcfg_exe;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.WorkingDirectory = sysnativeRoot;
            Log.LogMessage("{Uninstaller} Attempting to remove KBEX xTend NDIS Filter driver");

            p.StartInfo.Arguments = string.Format("-u {0}",
                    KBEXndisDriverName);


            p.Start();

            while (!p.StandardOutput.EndOfStream)
            {
                p.StandardOutput.ReadLine();
            }

            Log.LogMessage("{Uninstaller} Attempting to remove KBEX xTend NDIS Filter driver registry information");
            using (RegistryKey subkey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\", true))
            {
                // Opened read-only just to test that the key exists, then closed before
                // DeleteSubKeyTree removes it together with all its subkeys.
                RegistryKey kbexKey = subkey.OpenSubKey("KBEXLwf");
                if (kbexKey != null)
                {
                    kbexKey.Close();
                    subkey.DeleteSubKeyTree("KBEXLwf");
                    Log.LogMessage("{Uninstaller} KBEX xTend NDIS Filter driver registry information removed");
                }
                else
                {
                    Log.LogMessage("{Uninstaller} KBEX xTend NDIS Filter driver registry information not present");
                }
            }
        }

        /// <summary>
        /// Returns CleanReg's list of removed entries, which is empty when nothing matched.
        /// </summary>
        public string CleanRegistry()
        {
            Log.LogMessage(string.Format("{{Uninstaller}} Cleaning Registry"));
            return CleanReg();
        }

        /// <summary>
        /// A fresh pnputil enumeration is taken on each call. Every driver listed under the name is
        /// acted on, and the result holds one line for each. "General Error" is returned only for
        /// an empty list.
        /// </summary>
        private string RemoveDriver(string _driverName)
        {
            // The list is taken once here and is not re-enumerated between the removals in the
            // loop below.
            var pnpUtil = new PnpUtil.PnpUtil();
            IDictionary<string, IList<IDriver>> _drivers = pnpUtil.DriversByOriginalFileName();

            // The lookup ignores case because the dictionary uses OrdinalIgnoreCase. A name that
            // is not found returns this message rather than General Error.
            if (!_drivers.ContainsKey(_driverName))
            {
                Console.WriteLine("Could not locate a driver with the original file name " + _driverName);
                Log.LogMessage(string.Format("{{Uninstaller}} Could not locate a driver with the original file name: {0}", _driverName));
                return "Could not locate a driver with the original file name " + _driverName;
            }

            Console.WriteLine("Found " + _drivers[_driverName].Count + " drivers with the original file name " + _driverName + ", removing.");
            Log.LogMessage(string.Format("{{Uninstaller}} Found {0} drivers with the original file name {1}, removing",
                _drivers[_driverName].Count,
                _driverName)
            );

            string result = "";
            foreach (IDriver _driver in _drivers[_driverName])
            {
                // A failure is recorded and the loop goes on, so one package that fails does not
                // block the others; the report lists each outcome in order.
                if (!pnpUtil.RemoveDriver(_driver))
                {
                    Console.WriteLine("Remove of the driver: \r\n\tPublishedName: " + _driver.PublishedName + "\r\n\tOriginal Filename: " + _driver.OriginalName + "\r\n\tVersion Number: " + _driver.DriverVersion + "\r\nFAILED.");
                    Log.LogMessage("{Uninstaller} Remove of the driver: \r\n\tPublishedName: " + _driver.PublishedName + "\r\n\tOriginal Filename: " + _driver.OriginalName + "\r\n\tVersion Number: " + _driver.DriverVersion + "\r\nFAILED.");
                    result += "Remove of the driver: \r\n\tPublishedName: " + _driver.PublishedName + "\r\n\tOriginal Filename: " + _driver.OriginalName + "\r\n\tVersion Number: " + _driver.DriverVersion + "\r\nFAILED.\r\n";
                    continue;
                }
                Console.WriteLine("Removed the driver: \r\n\tPublishedName: " + _driver.PublishedName + "\r\n\tOriginal Filename: " + _driver.OriginalName + "\r\n\tVersion Number: " + _driver.DriverVersion);
                Log.LogMessage("{Uninstaller} Removed the driver: \r\n\tPublishedName: " + _driver.PublishedName + "\r\n\tOriginal Filename: " + _driver.OriginalName + "\r\n\tVersion Number: " + _driver.DriverVersion);
                result += "Removed the driver: \r\n\tPublishedName: " + _driver.PublishedName + "\r\n\tOriginal Filename: " + _driver.OriginalName + "\r\n\tVersion Number: " + _driver.DriverVersion + "\r\n";
            }
            if (result != "")
            {
                return result;
            }
            Console.WriteLine("General Error.");
            Log.LogMessage("{Uninstaller} General Error");
            return "General Error";
        }

        /// <summary>
        /// Opens the 64-bit registry view explicitly so a 32-bit process reaches the native
        /// SOFTWARE key rather than its WOW6432Node copy. Under each root it deletes values whose
        /// names contain a listed fragment, then whole subkeys by exact name, and then runs the
        /// same value pass under SharedDLLs. Each report line names the fragment that matched, not
        /// the full value name, so deleting a value called KillerHWConfigOld is reported as
        /// ...\KillerHWConfig.
        /// </summary>
        private string CleanReg()
        {
            string cleanedKeys = "";
            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            foreach(string path in registryKeysToDeleteRoot)
            {
                Log.LogMessage("{Uninstaller} Cleaning from root: " + path);
                // A missing root opens as null and is skipped. The writable flag is needed for
                // DeleteValue and DeleteSubKeyTree.
                using (RegistryKey pathKey = hklm.OpenSubKey(path, true))
                {
                    if(pathKey != null)
                    {
                        foreach(string s in registryKeysToDeleteRegValues)
                        {
                            // Value names are reread for each fragment, so values already deleted
                            // for one fragment are not tried again for the next.
                            var valueNames = pathKey.GetValueNames();
                            foreach (string keyValue in valueNames)
                            {
                                // string.Contains compares ordinally and with case, so a value
                                // name with different casing is left in place.
                                if(keyValue.Contains(s))
                                {
                                    pathKey.DeleteValue(keyValue);
                                    cleanedKeys = cleanedKeys + 
                                        "     VALUE: HKLM\\" + path + "\\" + s + Environment.NewLine;
                                    Log.LogMessage("{Uninstaller} Cleaned Value: HKLM\\" + path + "\\" + s);
                                }
                            }
                        }
                        foreach (string s in registryKeysToDelete)
                        {
                            // Opened only to test that the subkey exists, and closed before
                            // DeleteSubKeyTree removes it with all its subkeys.
                            RegistryKey subKey = pathKey.OpenSubKey(s, true);
                            if(subKey != null)
                            {
                                subKey.Close();
                                pathKey.DeleteSubKeyTree(s);
                                cleanedKeys = cleanedKeys + 
                                    "     KEY: HKLM\\" + path + "\\" + s + Environment.NewLine;
                                Log.LogMessage("{Uninstaller} Cleaned Key: HKLM\\" + path + "\\" + s);
                            }
                        }
                    }
                }
            }
            foreach (string path in registryValuesToDeleteRootKey)
            {
                Log.LogMessage("{Uninstaller} Cleaning from root: " + path);
                using (RegistryKey pathKey = hklm.OpenSubKey(path, true))
                {
                    if(pathKey != null)
                    {
                        foreach(string s in registryValuesToDelete)
                        {
                            var names = pathKey.GetValueNames();
                            foreach (string valueName in names)
                            {
                                if(valueName.Contains(s))
                                {
                                    pathKey.DeleteValue(valueName);
                                    cleanedKeys = cleanedKeys + 
                                        "     VALUE: HKLM\\" + path + "\\" + s + Environment.NewLine;
                                    Log.LogMessage("{Uninstaller} Cleaned Value: HKLM\\" + path + "\\" + s);
                                }
                            }
                        }
                    }
                }
            }
            Log.LogMessage("{Uninstaller} Cleaned the following keys: " + cleanedKeys);
            return cleanedKeys;
        }

        /// <summary>
        /// Stops the service under every name, removes the FirstRun value and the user config file,
        /// then starts the service again under every name. The stop comes first so that both are
        /// removed while the service is not running.
        /// </summary>
        public void resetSettings()
        {
            Log.LogMessage("{SettingsReset} Settings Reset intiated.");

            foreach (string _serviceName in knsNames)
            {
                scProcessor(_serviceName, "stop");
            }
            Log.LogMessage("{SettingsReset}:  Stopped Killer Network Service to delete the user config file and initiate a CustomizeInstallFirstRun re-run.");

            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            Log.LogMessage("{SettingsReset} Cleaning from root: " + firstRunRegistryLocation);
            using (RegistryKey pathKey = hklm.OpenSubKey(firstRunRegistryLocation, true))
            {
                if (pathKey != null)
                {
                    try
                    {
                        // DeleteValue throws when the value is absent, and the catch reports that
                        // as not found; any other error raised here gets the same message.
                        pathKey.DeleteValue("FirstRun");
                        Log.LogMessage("{SettingsReset} Cleaned Value: HKLM\\" + firstRunRegistryLocation + "\\FirstRun");
                    }
                    catch (Exception)
                    {
                        Log.LogMessage("{SettingsReset} FirstRun registry value not found.");
                    }
                }
            }

            try
            {
                // A missing configuration folder is only logged. Errors not caught here, such as
                // access denied, leave the method before the service is restarted.
                File.Delete(KillerProgramDataDirectory + @"\ConfigurationFiles\user.xml");
                Log.LogMessage("{SettingsReset}:  User.xml removed.");
            }
            catch (FileNotFoundException)
            {
                Log.LogMessage("{SettingsReset}:  User.xml not found.");
            }
            catch (DirectoryNotFoundException)
            {
                Log.LogMessage("{SettingsReset}:  Killer Configuration folder not found.");
            }

            foreach (string _serviceName in knsNames)
            {
                scProcessor(_serviceName, "start");
            }
            Log.LogMessage("{SettingsReset}:  Service Restarted to initiate a CustomizeInstallFirstRun re-run.");
        }

        /// <summary>
        /// Stops the service, asks sc to set its start type to disabled, and stops the services in
        /// rfeNames without changing their start type.
        /// </summary>
        public void DisableKillerSoftware()
        {
            foreach (string _serviceName in knsNames)
            {
                scProcessor(_serviceName, "stop");
            }
            foreach (string _serviceName in knsNames)
            {
                scProcessor(_serviceName, "config", "start=disabled");
            }
            foreach (string _serviceName in rfeNames)
            {
                scProcessor(_serviceName, "stop");
            }
        }

        /// <summary>
        /// Mirror of DisableKillerSoftware for knsNames only: the start type is set to auto first,
        /// then the service is started. The services in rfeNames are not touched.
        /// </summary>
        public void EnableKillerSoftware()
        {
            foreach (string _serviceName in knsNames)
            {
                scProcessor(_serviceName, "config", "start=auto");
            }
            foreach (string _serviceName in knsNames)
            {
                scProcessor(_serviceName, "start");
            }
        }

        /// <summary>
        /// Runs sc with the action, the quoted service name and any extra text, so config, Killer
        /// Network Service and start=auto give: config "Killer Network Service" start=auto. An
        /// empty extra leaves a trailing space. The first output line showing a stop state, a
        /// delete success or a config-change success returns true at once and leaves the rest
        /// unread. Otherwise each line is logged and false comes back once the output ends. Every
        /// caller in this class ignores the result, so it only shapes the log.
        /// </summary>
        private bool scProcessor(string _serviceName, string _action, string _additionalParams = "")
        {
            Process p = new Process();
            p.StartInfo.FileName = sc_exe;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.WorkingDirectory = sysnativeRoot;
            Log.LogMessage("{Uninstaller} Attempting to " + _action + " " + _serviceName + " " + _additionalParams);

            p.StartInfo.Arguments = string.Format("{0} \"{1}\" {2}",
                    _action,
                    _serviceName,
                    _additionalParams);
            

            p.Start();
            while (!p.StandardOutput.EndOfStream)
            {
                string line = p.StandardOutput.ReadLine();
                if (line.Contains("STOP_PENDING") || line.Contains("STOPPED") || line.Contains("[SC] DeleteService SUCCESS"))
                {
                    // A delete success shares this branch, so it is also logged as a stop.
                    Log.LogMessage("{Uninstaller} " + _serviceName + " was successfully stopped");
                    return true;
                }
                else if (line.Contains("[SC] ChangeServiceConfig SUCCESS"))
                {
                    Log.LogMessage("{Uninstaller} " + _serviceName + " was successfully reconfigured");
                    return true;
                }
                Log.LogMessage("{DEBUG} Output: \n"+line);
            }
            Log.LogMessage("{Uninstaller} Unable to " + _action + " " + _serviceName + " " + _additionalParams);
            return false;
        }
    }
}

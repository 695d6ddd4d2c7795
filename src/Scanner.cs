/*
 * Detects pieces of an earlier Killer install that may still be on the machine. It asks
 * MsiUninstaller for matching uninstall entries in the registry, runs sc.exe to look for named
 * services, checks for a driver folder, and asks PnpUtil for driver packages keyed by their
 * original .inf file name. Each check stands alone: it logs, returns a bool, and can be called in
 * any order. checkForExtension and checkForComponent also set ExtensionPresent and
 * ComponentPresent; within this class those flags are only ever set to true, never cleared. All
 * paths are built once, from WINDIR and the sysnative alias, when the class is first used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using KillerDCHUUninstaller.PnpUtil;

namespace KillerDCHUUninstaller
{
    class Scanner
	{
        /// <summary>
        /// Returns the matching display names, each followed by "\n", or an empty string when
        /// nothing qualifies.
        /// </summary>
        public String checkForPreviousInstalls() {
            MsiUninstaller mu = new MsiUninstaller();
            Log.LogMessage(String.Format("{{Scanner}} Checking for previous installs"));
            String result = mu.ScanForUninstalls();
            Log.LogMessage(String.Format("{{Scanner}} Found these installs: {0}", result));
            return result;
        }

        // Scanning variables
        private static String sysnativeRoot = Path.GetFullPath(
           String.Format("{0}\\{1}", Environment.GetEnvironmentVariable("WINDIR"), "sysnative"));
        /// <summary>
        /// The sysnative alias lets a 32-bit process on 64-bit Windows reach the real System32
        /// instead of the redirected SysWOW64; sc_exe and driversFolder below are built on that
        /// alias.
        /// </summary>
        private static String system32Root = Path.GetFullPath(
            String.Format("{0}\\{1}", Environment.GetEnvironmentVariable("WINDIR"), "system32"));
        private static String sc_exe = Path.GetFullPath(
            String.Format("{0}\\sc.exe", sysnativeRoot));
        private static String driversFolder = Path.GetFullPath(
            String.Format("{0}\\drivers", sysnativeRoot));


        // names for KillerNetworkExtension and KillerPEService
        private static string[] knsNames =
        {
            "Killer Network Service",
            "Killer Network Service x64"
        };

        // Names for rivet components
        private static string[] rfeNames =
        {
            "rfecosvc"
        };

        // Names for xTend supplemental service as well as
        // Killer Double Shot service
        private static string[] supplementalServicesNames =
        {
            "xTendSoftAPService",
            "xTendUtilityService",
            "xtendsoftapservice",
            "xtendutilityservice",
            "KNDBWMService",
            "KillerSmartphoneSleepService",
            "Killer Analytics Service",
            "KillerSmartConnectService"
        };

        /// <summary>
        /// Set to true by checkForExtension and checkForComponent when they succeed; a failed check
        /// leaves the earlier value unchanged.
        /// </summary>
        public bool ExtensionPresent { get; set; }
        public bool ComponentPresent { get; set; }

        public bool checkForExtension() {
            Log.LogMessage(String.Format("{{Scanner}} Searching for KillerNetworkExtension.inf"));

            // The lookup uses the file name exactly as written here, with no lowercasing.
            if (LookForDriver("KillerNetworkExtension.inf"))
            {
                Log.LogMessage(String.Format("{{Scanner}} Found extension"));
                ExtensionPresent = true;
                return true;
            }
            Log.LogMessage(String.Format("{{Scanner}} Unable to find extension"));
            return false;
        }

        /// <summary>
        /// Tries the release component first and then the beta component; the first one found sets
        /// ComponentPresent and ends the search.
        /// </summary>
        public bool checkForComponent()
		{
            Log.LogMessage(String.Format("{{Scanner}} Searching for KillerNetworkComponent.inf"));
            if (LookForDriver("KillerNetworkComponent.inf")) {
                ComponentPresent = true;
                Log.LogMessage(String.Format("{{Scanner}} Found component"));
                return true;
            }

            Log.LogMessage(String.Format("{{Scanner}} Searching for KillerNetworkComponent.inf"));
            if (LookForDriver("KillerNetworkBetaComponent.inf"))
            {
                ComponentPresent = true;
                Log.LogMessage(String.Format("{{Scanner}} Found component"));
                return true;
            }

            Log.LogMessage(String.Format("{{Scanner}} Unable to find component"));
            return false;
		}

        /// <summary>
        /// Stops at the first name whose sc.exe query matches, so the order of knsNames decides
        /// which name is logged.
        /// </summary>
        public bool checkForKNService() {
            Log.LogMessage(String.Format("{{Scanner}} Checking for KNServices"));
            foreach (String name in knsNames) {
                Log.LogMessage(String.Format("{{Scanner}} Looking for {0}", name));
                if (scQuery(name)) {
                    Log.LogMessage(String.Format("{{Scanner}} Found {0}", name));
                    return true;
                }
            }
            Log.LogMessage(String.Format("{{Scanner}} Unable to find any of the following KNServices: {0}", String.Join(", ", knsNames)));
            return false;
        }

        public bool checkForRFEService() {
            Log.LogMessage(String.Format("{{Scanner}} Checking for a RFE services"));
            foreach (String name in rfeNames)
            {
                Log.LogMessage(String.Format("{{Scanner}} Looking for {0}", name));
                if (scQuery(name))
                {
                    Log.LogMessage(String.Format("{{Scanner}} Found {0}", name));
                    return true;
                }
            }
            Log.LogMessage(String.Format("{{Scanner}} Unable to find any of the follwing RFE services: {0}", String.Join(", ", rfeNames)));
            return false;
        }

        public bool checkForSupplementalServices() {
            Log.LogMessage(String.Format("{{Scanner}} Checking for supplemental services"));
            foreach (String name in supplementalServicesNames)
            {
                Log.LogMessage(String.Format("{{Scanner}} Looking for {0}", name));
                if (scQuery(name))
                {
                    Log.LogMessage(String.Format("{{Scanner}} Found {0}", name));
                    return true;
                }
            }
            Log.LogMessage(String.Format("{{Scanner}} Unable to find any of the following supplemental services: {0}", String.Join(", ", supplementalServicesNames)));
            return false;
        }

        /// <summary>
        /// The folder is resolved under drivers through the sysnative alias, so a 32-bit process
        /// sees the native drivers folder.
        /// </summary>
        public bool checkForRivetDir() {
            Log.LogMessage(String.Format("{{Scanner}} Checking for {0}\\CalviVel\\Killer",driversFolder));
            if (System.IO.Directory.Exists(String.Format("{0}\\CalviVel\\Killer", driversFolder))) {
                Log.LogMessage(String.Format("{{Scanner}} Directory exists"));
                return true;
            }
            Log.LogMessage(String.Format("{{Scanner}} Directory does not exist"));
            return false;
        }

        /// <param name="refreshDrivers">Specifies whether or not to refresh PnpUtil's cache of information before querrying it. Useful when getting an updated view of the software driver store.</param>
        public bool checkForBlockingDriver(
            bool refreshDrivers = false)
        {
            // The dictionary lookup below uses this name in lower case,
            // "killernetworkextension.inf".
            const string targetFile = "KillerNetworkExtension.inf";
            PnpUtil.PnpUtil app = new PnpUtil.PnpUtil();
            // Without a refresh, PnpUtil answers from its existing information, so a driver added
            // or removed since then may not be reflected.
            if (refreshDrivers)
            {
                app.ReDetectDrivers();
            }

            Log.LogMessage("{Scanner} Checking for blocking driver.");
            IDictionary<string,IList<IDriver>> drivers = app.DriversByOriginalFileName();
            if (drivers.ContainsKey(targetFile.ToLower()))
            {
                foreach (IDriver driver in drivers[targetFile.ToLower()])
                {
                    // A driver counts as blocking only if its signer name contains
                    // BLOCKING_DRIVER_VER; the first match among the drivers sharing this file
                    // name ends the search.
                    if (driver.SignerName.Contains(BlockDriverManager.BLOCKING_DRIVER_VER))
                    {
                        Log.LogMessage("{Scanner} Blocking driver was found.");
                        return true;
                    }
                }
            }

            Log.LogMessage("{Scanner} Blocking driver NOT found.");
            return false;
        }

        /// <summary>
        /// Runs "sc.exe query &lt;name&gt;", reads its standard output line by line, and returns
        /// true as soon as a line contains "SERVICE_NAME: " followed by any name from the group
        /// this service belongs to. The check is a substring test, so querying "Killer Network
        /// Service x64" and getting back "SERVICE_NAME: Killer Network Service x64" already matches
        /// on the shorter group entry "Killer Network Service".
        /// </summary>
        private Boolean scQuery(String _serviceName) {
            Process p = new Process();
            p.StartInfo.FileName = sc_exe;

            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            // Redirecting output requires UseShellExecute to be false. Standard error is
            // redirected but never read, so sc.exe's error text stays out of the parsed lines.
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            // Sets it so that sc.exe looks in the "native" System32 folder instead of
            // SysWoW64 which it would normally run from.
            p.StartInfo.WorkingDirectory = sysnativeRoot;

            Log.LogMessage(string.Format("{{Scanner}} Looking for service: {0}", _serviceName));
            // The group is chosen from the name, ignoring case: "rfecosvc" contains "cosvc" and
            // takes this branch, with the name left unquoted; names containing "killer network
            // service" take the next branch; everything else is treated as supplemental.
            if (_serviceName.ToLower().Contains("cosvc")) {
                p.StartInfo.Arguments = String.Format(
                    "query {0}", _serviceName);
                p.Start();
                while (!p.StandardOutput.EndOfStream)
                {
                    String line = p.StandardOutput.ReadLine();
                    foreach (String stillAround in rfeNames)
                    {
                        if (line.Contains("SERVICE_NAME: " + stillAround))
                        {
                            Log.LogMessage(String.Format("{{Scanner}} Found serivce: {0} from {1}", stillAround, line));
                            return true;
                        }
                    }
                }
            }
            else if(_serviceName.ToLower().Contains("killer network service")) {
                // The quotes keep a name such as "Killer Network Service" as one argument; without
                // them sc.exe would get "Killer", "Network" and "Service" as separate arguments.
                p.StartInfo.Arguments = String.Format(
                    "query \"{0}\"", _serviceName);
                p.Start();
                while (!p.StandardOutput.EndOfStream)
                {
                    String line = p.StandardOutput.ReadLine();
                    foreach (String stillAround in knsNames)
                    {
                        if (line.Contains("SERVICE_NAME: " + stillAround))
                        {
                            Log.LogMessage("{Scanner} Found service: " + stillAround + " from: " + line);
                            return true;
                        }
                    }
                }
            }
            else
            {
                // Quoted too, since some supplemental names contain spaces.
                p.StartInfo.Arguments = String.Format(
                    "query \"{0}\"", _serviceName);
                p.Start();
                // The loop ends when sc.exe closes its output, which happens when it exits;
                // returning early leaves the rest of the output unread.
                while (!p.StandardOutput.EndOfStream)
                {
                    String line = p.StandardOutput.ReadLine();
                    foreach (String stillAround in supplementalServicesNames)
                    {
                        if (line.Contains("SERVICE_NAME: " + stillAround))
                        {
                            Log.LogMessage(String.Format("{{Scanner}} Found serivce: {0} from {1}", stillAround, line));
                            return true;
                        }
                    }
                }
            }
            // Reached when no output line matched, which covers sc.exe reporting that the service
            // does not exist as well as an output that matches none of the group's names.
            Log.LogMessage("{Scanner} Unable to find service: " + _serviceName);
            return false;
        }

        /// <summary>
        /// Each call creates a new PnpUtil and looks up the exact key without calling
        /// ReDetectDrivers, so the result depends on how PnpUtil stores its file-name keys.
        /// </summary>
        private Boolean LookForDriver(String _driverName)
        {
            PnpUtil.PnpUtil app = new PnpUtil.PnpUtil();

            Log.LogMessage("{Scanner} Looking for drivers by name.");
            if (app.DriversByOriginalFileName().ContainsKey(_driverName))
            {
                Log.LogMessage("{Scanner} Driver " + _driverName + " was found.");
                return true;
            }
            
            Log.LogMessage("{Scanner} Driver " + _driverName + " was NOT found.");
            return false;
        }
	}
}

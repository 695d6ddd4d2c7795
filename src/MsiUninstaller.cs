using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace KillerDCHUUninstaller
{
    /// <summary>
    /// Finds installed products whose uninstall entries match known display names and are below a
    /// version limit, and runs their uninstallers silently.
    /// </summary>
    class MsiUninstaller
    {
        /// <summary>
        /// Matching is by substring, so each entry also matches longer display names that contain
        /// it. The lists are copied and sorted before use; order has no effect on which products
        /// match.
        /// </summary>
        private static String[] DISPLAY_NAMES_TO_CHECK = {
            "Qualcomm Atheros 11AC Drivers",
            "Qualcomm Atheros Bandwidth Control Filter Driver",
            "Qualcomm Atheros Killer E220x Drivers",
            "Qualcomm Atheros Killer Network Manager",
            "Qualcomm Atheros Killer Wireless-N Drivers",
            "Killer Wireless-AC Drivers",          // Legacy
            "Killer Wireless-AC 1535 Drivers",     // Legacy
            "Killer Bandwidth Control Filter Driver",
            "Killer E220x Drivers",                // Legacy
            "Killer E240x Drivers",                // Legacy
            "Killer Ethernet Drivers",             // Legacy
            "Killer Network Manager",
            "Killer Wireless-N Drivers",           // Legacy
            // Names used in Software Driver suite products
            "Killer Software Driver Suite",
            // Missed legacy names
            "Killer Ethernet Performance",
            "Killer Performance",
            "Killer Wireless Driver"
        };

        // Stuff for DLLImport
        [DllImport("kernel32.dll",
            EntryPoint = "FreeConsole",
            SetLastError = true,
            CharSet = CharSet.Auto,
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool FreeConsole();
        [DllImport("kernel32.dll",
            EntryPoint = "AllocConsole",
            SetLastError = true,
            CharSet = CharSet.Auto,
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool AllocConsole();

        // Attempts to find the program.
        [STAThread]
        public String ScanForUninstalls()
        {
            // No FreeConsole() b.c it messes stdout if Visual Studio is
            // being used.
            String result = "";
            // Only one registry view is scanned: the 32-bit view on a 32-bit OS, the 64-bit view
            // otherwise. 32-bit entries on a 64-bit OS are not part of this scan.
            if (!Environment.Is64BitOperatingSystem)
            {
                Console.WriteLine("32");
                Log.LogMessage(String.Format("{{MsiUninstaller}} Searching x86 registry"));
                result += ScanForUninstalls(RegistryView.Registry32);
            }
            else
            {
                Console.WriteLine("64");
                Log.LogMessage(String.Format("{{MsiUninstaller}} Searching x64 registry"));
                result += ScanForUninstalls(RegistryView.Registry64);
            }

            // The result holds one matching display name per line, and is empty when nothing
            // matched.
            Log.LogMessage(String.Format("{{MsiUninstaller}} Found these installs: {0}", result));
            return result;
        }

        private static String IS_INSTALLED_REGISTRY_BASE =
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private static String IS_INSTALLED_DISPLAY_NAME =
            "DisplayName";
        private static String IS_INSTALLED_DISPLAY_VERSION =
            "DisplayVersion";
        /// <summary>
        /// Compared as a version number, so "2.4.9" counts as below "2.5.0" and "10.0" does not.
        /// Only entries whose version reads as a number below this value are reported or removed.
        /// </summary>
        private static String IS_INSTALLED_DISPLAY_VERSION_MAXIMUM = 
            "2.5.0";
        private static String IS_INSTALLED_UNINSTALL =
            "UninstallString";
        /// <summary>
        /// Runs two passes: the native-bitness uninstall entries through their own uninstaller with
        /// MSI quiet switches, then the 32-bit entries through CMD with a "/silent" switch.
        /// </summary>
        public void removeInstalls()
        {
            // No FreeConsole() b.c it messes stdout if Visual Studio is
            // being used.

            Console.WriteLine("VERSION 2.0");
            // The view chosen here matches the one ScanForUninstalls reads, so the first pass
            // removes what the scan reported.
            if (!Environment.Is64BitOperatingSystem)
            {
                Console.WriteLine("32");
                Log.LogMessage(String.Format("{{MsiUninstaller}} Uninstalling via x86 registry"));
                UninstallWith(RegistryView.Registry32, false);
            }
            else {
                Console.WriteLine("64");
                Log.LogMessage(String.Format("{{MsiUninstaller}} Uninstalling via x64 registry"));
                UninstallWith(RegistryView.Registry64, false);
            }
            Log.LogMessage(String.Format("{{MsiUninstaller}} Removing Legacy-Legacy installer suite"));

            // Wait for anything to finish installing.
            Thread.Sleep(4000);
            // The second pass always reads the 32-bit view, so on a 32-bit OS the same entries are
            // visited twice. Entries removed in the first pass should no longer be listed by then.
            UninstallWith(RegistryView.Registry32, true);
        }

        /// <summary>
        /// When removeSuite is false, the uninstall string is split into an executable and its
        /// arguments. When it is true, the whole string is passed to CMD with "/silent" appended.
        /// Each uninstaller runs to completion before the next key is examined.
        /// </summary>
        private void UninstallWith(RegistryView view, 
            Boolean removeSuite)
        {
            List<String> toSearch = new List<string>(DISPLAY_NAMES_TO_CHECK);
            toSearch.Sort();
            Log.LogMessage(String.Format("{{MsiUninstaller}} Uninstalling: {0}, Removing suite: {1}", String.Join(", ", toSearch), removeSuite));

            // Iterate through ALL our keys.
            RegistryKey localKey = RegistryKey.OpenBaseKey(
                RegistryHive.LocalMachine, view);
            // The path is relative to HKLM in the chosen view. Opening it needs only read access,
            // because the uninstallers do the removal themselves.
            localKey = localKey.OpenSubKey(
                IS_INSTALLED_REGISTRY_BASE);

            foreach (String subKeyName in localKey.GetSubKeyNames())
            {
                RegistryKey installKey = localKey.OpenSubKey(
                    subKeyName);
                Log.LogMessage(String.Format("{{MsiUninstaller}} Looking at Key: {0} with Value: {1}", subKeyName, installKey));
                if (installKey
                    .GetValueNames()
                    .Contains(
                        IS_INSTALLED_DISPLAY_NAME))
                {
                    // Sanity check...
                    Log.LogMessage(String.Format("{{MsiUninstaller}} Value matches desired name"));

                    // Get the key value so we can match against it
                    String displayName = installKey
                        .GetValue(IS_INSTALLED_DISPLAY_NAME)
                        .ToString();
                    if (installKey
                        .GetValueNames()
                        .Contains(
                            IS_INSTALLED_DISPLAY_VERSION))
                    {
                        // Sanity check...
                        Log.LogMessage(String.Format("{{MsiUninstaller}} Value matches desired version"));

                        // Get the key value so we can match against it
                        String displayVersionString = installKey
                            .GetValue(IS_INSTALLED_DISPLAY_VERSION)
                            .ToString();

                        // A key qualifies only when it has both DisplayName and DisplayVersion,
                        // the name contains a listed name, and the version reads as a version
                        // number below the maximum.
                        Version displayVersion;
                        if (toSearch.Any(l => displayName.Contains(l)) &&
                            Version.TryParse(displayVersionString, out displayVersion) &&
                            displayVersion < new Version(IS_INSTALLED_DISPLAY_VERSION_MAXIMUM))
                        {
                            Console.WriteLine(
                                "Detected \"{0}\" is installed. Cleanup will be performed",
                                displayName);
                            Log.LogMessage(String.Format("{{MsiUninstaller}} Detected that \"{0}\" is installed. Now removing it.", displayName));
                            // Get the uninstall string..
                            String uninstallString = Convert.ToString(installKey
                                .GetValue(IS_INSTALLED_UNINSTALL));
                            if (uninstallString == "")
                            {
                                Log.LogMessage(String.Format("{{MsiUninstaller}} \"{0}\" has no uninstall string, so it is not removed.", displayName));
                                continue;
                            }

                            // Fire the individual uninstallers to remove only the
                            // most egregious programs.
                            Process uninstallProcess =
                                new Process();

                            // Start the child process.
                            ProcessStartInfo subRunner =
                                new ProcessStartInfo();
                            // "runas" needs UseShellExecute true to request elevation. With shell
                            // execute on, output cannot be redirected, which is why redirection is
                            // left off.
                            subRunner.Verb = "runas";
                            subRunner.UseShellExecute = true;
                            subRunner.RedirectStandardOutput = false;
                            // FileName and Arguments are still empty here, so this prints an empty
                            // line.
                            Console.WriteLine(subRunner.FileName + subRunner.Arguments);

                            if (removeSuite == false)
                            {
                                // The executable is the first space-separated token, or the quoted
                                // path when the string starts with a quote, and the rest are its
                                // arguments, e.g. "MsiExec.exe /X{...}" becomes FileName
                                // "MsiExec.exe" and Arguments "/X{...} /qn REBOOT=ReallySuppress".
                                String[] uninstaller = uninstallString.StartsWith("\"")
                                    ? uninstallString.Substring(1).Split(new[] { '"' }, 2)
                                    : uninstallString.Split(new[] { ' ' }, 2);
                                subRunner.FileName = uninstaller[0];
                                // /qn runs the MSI with no UI, and REBOOT=ReallySuppress stops it
                                // from restarting the machine part-way through the cleanup.
                                subRunner.Arguments = (uninstaller.Length > 1 ? uninstaller[1].Trim() + " " : "") + "/qn REBOOT=ReallySuppress";
                            }
                            else
                            {
                                subRunner.FileName = "CMD.exe";
                                // The whole command line is wrapped in quotes after /c, so CMD
                                // runs it as one command together with the /silent switch.
                                subRunner.Arguments = "/c \"" + uninstallString + " /silent \"";
                            }

                            uninstallProcess.StartInfo = subRunner;
                            uninstallProcess.Start();
                            if (removeSuite == false)
                            {
                                // WaitForInputIdle is skipped for CMD, which has no message loop
                                // to wait on.
                                uninstallProcess.WaitForInputIdle();
                            }
                            // Block the thread until child process returns.
                            uninstallProcess.WaitForExit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read-only counterpart of UninstallWith: it uses the same matching rules and returns the
        /// matched display names, one per line, instead of running anything.
        /// </summary>
        private String ScanForUninstalls(RegistryView view)
        {
            // Iterate through ALL our keys.
            RegistryKey localKey = RegistryKey.OpenBaseKey(
                RegistryHive.LocalMachine, view);
            String result = "";
            List<String> toSearch = new List<string>(DISPLAY_NAMES_TO_CHECK);
            toSearch.Sort();
            Log.LogMessage(String.Format("{{MsiUninstaller}} Scanning: {0}", String.Join(", ", toSearch)));

            localKey = localKey.OpenSubKey(
                IS_INSTALLED_REGISTRY_BASE);

            foreach (String subKeyName in localKey.GetSubKeyNames())
            {
                RegistryKey installKey = localKey.OpenSubKey(
                    subKeyName);
                Log.LogMessage(String.Format("{{MsiUninstaller}} Looking at Key: {0} with Value: {1}", subKeyName, installKey));
                if (installKey
                    .GetValueNames()
                    .Contains(
                        IS_INSTALLED_DISPLAY_NAME))
                {
                    // Sanity check...
                    Log.LogMessage(String.Format("{{MsiUninstaller}} Value matches desired name"));

                    // Get the key value so we can match against it
                    String displayName = installKey
                        .GetValue(IS_INSTALLED_DISPLAY_NAME)
                        .ToString();
                    if(installKey
                        .GetValueNames()
                        .Contains(
                            IS_INSTALLED_DISPLAY_VERSION))
                    {
                        // Sanity check...
                        Log.LogMessage(String.Format("{{MsiUninstaller}} Value matches desired version"));

                        // Get the key value so we can match against it
                        String displayVersionString = installKey
                            .GetValue(IS_INSTALLED_DISPLAY_VERSION)
                            .ToString();

                        Version displayVersion;
                        if (toSearch.Any(l => displayName.Contains(l)) &&
                            Version.TryParse(displayVersionString, out displayVersion) &&
                            displayVersion < new Version(IS_INSTALLED_DISPLAY_VERSION_MAXIMUM))
                        {
                            Console.WriteLine(
                                "Detected \"{0}\" is installed.",
                                displayName);
                            Log.LogMessage(String.Format("{{MsiUninstaller}} Detected that \"{0}\" is installed", displayName));
                            // Each name ends with "\n", so the result is empty when nothing
                            // matched and otherwise ends with a newline.
                            result += displayName + "\n";
                        }
                    }
                }
                else {
                    Log.LogMessage(String.Format("{{MsiUninstaller}} Value does not match desired name"));
                }
            }

            return result;
        }
    }
}

/*
 * Installs and removes a blocking network driver through the shared PnpUtil wrapper. To install,
 * the embedded INF and catalog bytes are written into the current directory, the INF path is
 * passed to the wrapper, and the temporary files are deleted. Removal looks the driver up by its
 * original file name and removes the first installed copy whose signer name contains the version
 * marker.
 */
using KillerDCHUUninstaller.PnpUtil;
using System;
using System.Collections.Generic;
using System.IO;

namespace KillerDCHUUninstaller
{
    /// <summary>
    /// A class to entirely handle the
    /// blocking driver offline.
    /// </summary>
    class BlockDriverManager
    {
        const string DRIVER_NAME = "KillerNetworkExtension.inf";
        const string CERT_NAME = "killernetworkextension.cat";

        /// <summary>
        /// Matched as a substring of each driver's SignerName in removeBlockDriver, so any signer
        /// name containing "99" counts as a match.
        /// </summary>
        internal const string BLOCKING_DRIVER_VER = "99";
        private PnpUtil.PnpUtil ourPnP;

        /// <summary>
        /// Constructor
        /// </summary>
        public BlockDriverManager()
        {
            ourPnP = new PnpUtil.PnpUtil();
        }

        /// <summary>
        /// Installs the generic driver
        /// </summary>
        /// <returns>true if the install was successful, false otherwise</returns>
        public bool installBlockDriver()
        {
            // The files go into the process's current directory, not the executable's folder;
            // existing files with the same names are overwritten.
            string workingDirectory = Directory.GetCurrentDirectory();
            string infpath = string.Format("{0}\\{1}",workingDirectory,DRIVER_NAME);

            Log.LogMessage("{BlockManager} Pulling the inf and cat files out of the assembly.");
            File.WriteAllBytes(infpath, Properties.Resources.KillerNetworkExtension_INF);
            File.WriteAllBytes(string.Format("{0}\\{1}",workingDirectory,CERT_NAME), Properties.Resources.killernetworkextension_CAT);

            // If a file write or the install throws, the deletions below are skipped and the
            // extracted files stay on disk.
            bool result = ourPnP.InstallDriver(infpath);

            if (result)
            {
                Log.LogMessage("{BlockManager} The generic driver was successfully installed.");
            }
            else
            {
                Log.LogMessage("{BlockManager} While attempting to install the generic driver, there was an error during the install process.");
            }

            Log.LogMessage("{BlockManager} Deleting the temporary inf and cat files.");
            // These are relative names, so they resolve against the current directory, the same
            // folder the files were written to unless it changed in between.
            File.Delete(DRIVER_NAME);
            File.Delete(CERT_NAME);

            return result;
        }

        /// <summary>
        /// removes the generic driver from the system
        /// </summary>
        /// <returns>true if the driver was removed, false otherwise</returns>
        public bool removeBlockDriver()
        {
            Log.LogMessage("{BlockManager} Searching for generic driver.");

            IDictionary<string, IList<IDriver>> driverList = ourPnP.DriversByOriginalFileName();

            // The lookup lowercases the name, "KillerNetworkExtension.inf" becoming
            // "killernetworkextension.inf", so it finds the driver only if
            // DriversByOriginalFileName keys its dictionary in lowercase.
            if (!driverList.ContainsKey(DRIVER_NAME.ToLower()))
            {
                Log.LogMessage("{BlockManager} While attempting to remove the generic driver, it was unable to be found.");
                return false;
            }

            // Returns on the first driver carrying the marker, whether its removal succeeds or
            // fails, so later copies are never tried; if none carries it, the method falls through
            // to false.
            foreach (IDriver d in driverList[DRIVER_NAME.ToLower()])
            {
                if (d.SignerName.Contains(BLOCKING_DRIVER_VER))
                {
                    if(ourPnP.RemoveDriver(d))
                    {
                        Log.LogMessage("{BlockManager} The generic driver was removed successfully.");
                        return true;
                    }
                    else
                    {
                        Log.LogMessage("{BlockManager} When attempting to remove the generic driver, there was an error during it's uninstall.");
                        return false;
                    }
                }
            }

            return false;
        }
    }
}

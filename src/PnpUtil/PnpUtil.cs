/*
 * Wraps the pnputil tool to list, remove and add driver packages in the Windows driver store.
 * Construction runs an enumeration at once and keeps its raw text in pnpUtilDetectOutput. Drivers
 * and DriversByOriginalFileName parse that stored text again on each read, so the list changes
 * only after ReDetectDrivers. RemoveDriver and InstallDriver each start their own pnputil process
 * and share RunProcess, which collects output asynchronously, waits with a timeout and logs what
 * came back. The stored enumeration is not refreshed after a removal or install.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace KillerDCHUUninstaller.PnpUtil
{
    class PnpUtil
    {
        /// <summary>
        /// Plain holder filled by BuildDriver; its setters let the object initializer set every
        /// field from one parsed block.
        /// </summary>
        private class Driver : IDriver
        {
            public string ClassGuid { get; set; }
            public string ClassName { get; set; }
            public string DriverVersion { get; set; }
            public string OriginalName { get; set; }
            public string ProviderName { get; set; }
            public string PublishedName { get; set; }
            public string SignerName { get; set; }
        }

        /// <summary>
        /// Raw text of the last enumeration that finished in time. It starts empty, so parsing
        /// before a successful enumeration yields no drivers.
        /// </summary>
        string pnpUtilDetectOutput = "";
        /// <summary>
        /// The sysnative alias lets a 32-bit process on 64-bit Windows reach the native System32
        /// folder rather than the redirected SysWOW64 one, so the native pnputil is launched.
        /// </summary>
        static string sysnativeRoot =
            Path.GetFullPath(string.Format("{0}\\{1}",
            Environment.GetEnvironmentVariable("WINDIR"),
            "sysnative"));

        static string pnputil_exe =
            Path.GetFullPath(string.Format("{0}\\pnputil.exe",
            sysnativeRoot));

        static string cmd_exe =
            Path.GetFullPath(string.Format("{0}\\cmd.exe",
            sysnativeRoot));

        public PnpUtil()
        {
            ReDetectDrivers();
        }

        /// <summary>
        /// The return value comes from the exit code alone, and is false when pnputil did not start
        /// or did not exit in time. RunProcess's check of the output only affects what is logged.
        /// </summary>
        public bool RemoveDriver(IDriver d)
        {
            Log.LogMessage("{Pnp} Attempting to remove driver: " + d.PublishedName);
            // Each call builds a new Process because RunProcess attaches its event handlers with
            // +=, and those would pile up on a reused instance.
            Process p = new Process();
            p.StartInfo.FileName = pnputil_exe;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.Arguments = string.Format("-f -d {0} -u", d.PublishedName);
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.WorkingDirectory = sysnativeRoot;

            try
            {
                if (RunProcess(p, "REMOVAL", 10000))
                {
                    Log.LogMessage("{Pnp} Driver removal was a success");
                }
                else
                {
                    Log.LogMessage("{Pnp} Driver removal was a failure");
                }
            }
            catch (Exception e)
            {
                Log.LogMessage("{Pnp} Error occured while removing driver: " + d.PublishedName + " [Error= " + e.Message + " ]");
                return false;
            }
            if (!p.HasExited)
            {
                return false;
            }
            Log.LogMessage("{Pnp} Exited with code: #" +
                    p.ExitCode);

            return p.ExitCode == 0;
        }

        /// <summary>
        /// As with RemoveDriver, success is decided only by exit code 0 of an exited process.
        /// </summary>
        public bool InstallDriver(string driverPath)
        {
            Log.LogMessage("{Pnp} Attempting to install driver from: " + driverPath);
            Process p = new Process();
            p.StartInfo.FileName = pnputil_exe;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            // Quoting the path keeps a folder with spaces as one argument. With /install, pnputil
            // also installs the package on matching devices.
            p.StartInfo.Arguments = string.Format("/add-driver \"{0}\" /install", driverPath);
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.WorkingDirectory = sysnativeRoot;

            try
            {
                if (RunProcess(p, "INSTALL", 10000))
                {
                    Log.LogMessage("{Pnp} Driver install was a success");
                }
                else
                {
                    Log.LogMessage("{Pnp} Driver install was a failure");
                }
            }
            catch (Exception e)
            {
                Log.LogMessage("{Pnp} Error occured while installing driver from: " + driverPath + " [Error= " + e.Message + "]");
                return false;
            }
            if (!p.HasExited)
            {
                return false;
            }
            Log.LogMessage("{Pnp} Exited [code= " + 
                        p.ExitCode + 
                        "]");

            return p.ExitCode == 0;
        }

        public void ReDetectDrivers()
        {
            Process p = new Process();
            p.StartInfo.FileName = pnputil_exe;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            // pnputil prints a header and then one blank-line-separated block per driver package,
            // and ParsePnpUtilOutput relies on that layout.
            p.StartInfo.Arguments = "/enum-drivers";
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;

            // The output is stored only when enumeration finishes within the timeout. Otherwise
            // the previous output, empty before the first, is kept.
            RunProcess(p, "DETECT");
        }

        /// <summary>
        /// Collects stdout and stderr line by line through the asynchronous events, where a null
        /// line marks end of stream and sets that stream's handle. Success needs the process to
        /// exit and both streams to close, and each of the three waits may take up to timeout. With
        /// the default of 10000 ms, a call can therefore last about 30 s before it reports a
        /// timeout. For DETECT the text becomes the new enumeration; other types need the uninstall
        /// message in stdout to return true.
        /// </summary>
        private bool RunProcess(Process p, string procType, int timeout = 10000)
        {
            StringBuilder output = new StringBuilder();
            StringBuilder error = new StringBuilder();

            AutoResetEvent outputWaitHandle = new AutoResetEvent(false);
            AutoResetEvent errorWaitHandle = new AutoResetEvent(false);

            p.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                {
                    outputWaitHandle.Set();
                }
                else
                {
                    // AppendLine ends each line with Environment.NewLine, so a blank line in
                    // pnputil's output becomes the double newline that ParsePnpUtilOutput splits
                    // on.
                    output.AppendLine(e.Data);
                }
            };

            p.ErrorDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                {
                    errorWaitHandle.Set();
                }
                else
                {
                    error.AppendLine(e.Data);
                }
            };

            // Handlers are attached before Start, and the asynchronous reads begin after it, as
            // Process requires.
            p.Start();

            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            if (p.WaitForExit(timeout) &&
                outputWaitHandle.WaitOne(timeout) &&
                errorWaitHandle.WaitOne(timeout))
            {
                String o = output.ToString();
                if (procType.Equals("DETECT"))
                {
                    pnpUtilDetectOutput = o;
                    return true;
                }

                else
                {
                    if (o.Contains("Driver package uninstalled"))
                    {
                        return true;
                    }
                }
                Log.LogMessage(string.Format("{{Pnp}} Unexpected behavior during process[type= {0}] -- Unexpected Return", procType));
                Log.LogMessage("\t" + o);
                Log.LogMessage("\t" + error.ToString());
                return false;
            }
            else
            {
                Log.LogMessage(string.Format("{{Pnp}} Unexpected behavior during process[type= {0}] -- Timed Out", procType));
                return false;
            }
        }

        /// <summary>
        /// Reparses the stored text on every read, so each access returns new Driver objects.
        /// </summary>
        public IEnumerable<IDriver> Drivers
        {
            get
            {
                return ParsePnpUtilOutput(pnpUtilDetectOutput);
            }
        }

        /// <summary>
        /// Groups drivers by OriginalName with case-insensitive keys, so entries for mouhid.inf and
        /// MOUHID.INF share one list. Several store packages made from the same INF, such as two
        /// versions of it, end up together under one key.
        /// </summary>
        public IDictionary<string, IList<IDriver>> DriversByOriginalFileName()
        {
            var dict = new Dictionary<string, IList<IDriver>>(StringComparer.OrdinalIgnoreCase);
            foreach (var driver in Drivers)
            {
                // Keys.Contains goes through the dictionary's own key lookup, so the ignore-case
                // comparer applies here as well.
                if (dict.Keys.Contains(driver.OriginalName))
                {
                    dict[driver.OriginalName].Add(driver);
                }
                else
                {
                    dict.Add(driver.OriginalName, new List<IDriver> { driver });
                }
            }

            return dict;
        }

        #region Pnp Output

        /// <summary>
        /// Block 0 is pnputil's header and is skipped; each later block becomes one driver. Empty
        /// input gives no blocks and an empty list.
        /// </summary>
        private IEnumerable<IDriver> ParsePnpUtilOutput(string input)
        {
            string[] blocks = input.Split(new[] { Environment.NewLine + Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            var ret = new List<IDriver>();

            for (int i = 1; i < blocks.Length; i++)
            {
                ret.Add(BuildDriver(blocks[i]));
            }
            return ret;
        }

        private static IDriver BuildDriver(string input)
        {
            string[] lines = input.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            var d = new Driver()
            {
                ClassGuid = ExtractValue(lines[4]),
                ClassName = ExtractValue(lines[3]),
                DriverVersion = ExtractValue(lines[5]),
                OriginalName = ExtractValue(lines[1]),
                ProviderName = ExtractValue(lines[2]),
                PublishedName = ExtractValue(lines[0]),
                SignerName = ExtractValue(lines[6]),
            };
            return d;
        }

        private static string ExtractValue(string s)
        {
            // Splits at colons and keeps the second piece, trimmed, so "Published Name:
            // oem61.inf" gives "oem61.inf". A value that itself contains a colon keeps only the
            // text before that colon, and a line without any colon throws.
            return s.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
        }
        #endregion
    }
}

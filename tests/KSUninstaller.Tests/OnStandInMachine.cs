using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KillerDCHUUninstaller.Tests
{
    /// <summary>
    /// Each test runs on an empty stand-in machine in a temporary folder, made anew for each run
    /// and laid out as start.sh lays out ./machine. WINDIR, MONO_REGISTRY_PATH and PATH point at it before the program's
    /// classes read them. The Program Files and ProgramData folders are the ones Mono gives the
    /// program; they are removed after each test.
    /// </summary>
    public abstract class OnStandInMachine : IDisposable
    {
        protected const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        protected const string Services = @"SYSTEM\CurrentControlSet\Services";
        protected const string KillerService = "Killer Network Service";
        /// <summary>
        /// A fixed folder under the temp path, deleted and made again at the start of each run.
        /// </summary>
        protected static readonly string Root = Path.Combine(Path.GetTempPath(), "ksuninstaller-tests");
        protected static readonly string Sysnative = Path.Combine(Root, "Windows", "sysnative");
        protected static readonly string DriverStore = Path.Combine(Sysnative, "DriverStore.txt");
        protected static readonly string WindowsApps = Path.Combine(Root, "Program Files", "WindowsApps");
        /// <summary>
        /// These lie outside Root, so the instance constructor doesn't reset them; Dispose deletes
        /// their parent folders instead.
        /// </summary>
        protected static readonly string KillerProgramFiles = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Killer Networking\\Killer Control Center");
        protected static readonly string KillerProgramData = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\CalviVel\\Killer");

        static OnStandInMachine()
        {
            // Leftovers of an earlier run must go first: File.Copy without an overwrite argument
            // throws when the target file exists.
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
            string system32 = Path.Combine(Root, "Windows", "system32");
            Directory.CreateDirectory(system32);
            Directory.CreateDirectory(Sysnative);
            foreach (string tool in new[] { "pnputil", "sc", "netcfg", "MsiExec" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tool + ".exe"), Path.Combine(Sysnative, tool + ".exe"));
            }
            // The shell script is copied under the .exe name and made executable by chmod, so the
            // shell can run it in place of msiexec; system32 is put first on PATH below.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MsiExec.sh"), Path.Combine(system32, "MsiExec.exe"));
            Process.Start("chmod", "+x \"" + Path.Combine(system32, "MsiExec.exe") + "\"").WaitForExit();
            Environment.SetEnvironmentVariable("WINDIR", Path.Combine(Root, "Windows"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("PATH", system32 + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            // Called only after WINDIR, MONO_REGISTRY_PATH and PATH are set.
            Log.StartLog();
        }

        protected OnStandInMachine()
        {
            foreach (string folder in new[] { Path.Combine(Root, "registry"), Path.Combine(Sysnative, "drivers"), WindowsApps })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(DriverStore, "");
            // Made on disk as start.sh makes them: Mono's registry keeps the handle that the
            // program leaves open on Uninstall, and would not make the folder again.
            foreach (string key in new[] { Uninstall, Services })
            {
                // For example, Uninstall becomes
                // registry/LocalMachine/software/microsoft/windows/currentversion/uninstall.
                Directory.CreateDirectory(Path.Combine(Root, "registry", "LocalMachine", key.ToLowerInvariant().Replace('\\', '/')));
            }
        }

        public void Dispose()
        {
            foreach (string folder in new[] { KillerProgramFiles, KillerProgramData })
            {
                // The parent of each is deleted, for example the Killer Networking folder above
                // Killer Control Center, so sibling folders under it go too.
                if (Directory.Exists(Path.GetDirectoryName(folder)))
                {
                    Directory.Delete(Path.GetDirectoryName(folder), true);
                }
            }
        }

        /// <summary>
        /// Names and values alternate in pairs: even indexes are names and odd ones values.
        /// CreateSubKey makes any missing keys along the path, and an int stays an int, which is
        /// what the tests compare against.
        /// </summary>
        protected static void SetValues(string key, params object[] namesAndValues)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    k.SetValue((string)namesAndValues[i], namesAndValues[i + 1]);
                }
            }
        }

        /// <summary>
        /// Gives null whether the key or the value is missing.
        /// </summary>
        protected static object GetValue(string key, string name)
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
            {
                return k == null ? null : k.GetValue(name);
            }
        }

        /// <summary>
        /// The key must exist.
        /// </summary>
        protected static string[] SubKeys(string key)
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
            {
                return k.GetSubKeyNames();
            }
        }

        /// <summary>
        /// Product codes are new each time: the program leaves the keys it reads open, and Mono's
        /// registry keeps an open key as it was when another process deletes it.
        /// </summary>
        protected static string AddProduct(string displayName, string displayVersion)
        {
            string code = Guid.NewGuid().ToString("B");
            SetValues(Uninstall + "\\" + code, "DisplayName", displayName, "DisplayVersion", displayVersion, "UninstallString", "MsiExec.exe /X" + code);
            return code;
        }

        protected static void AddService(string name, int start, bool running)
        {
            SetValues(Services + "\\" + name, "Start", start, "Running", running ? 1 : 0);
        }

        protected static void AddDriver(string publishedName, string originalName, string signerName)
        {
            File.AppendAllText(DriverStore, string.Join("\n",
                "Published Name: " + publishedName,
                "Original Name: " + originalName,
                "Provider Name: Test Provider",
                "Class Name: Net",
                "Class GUID: {4d36e972-e325-11ce-bfc1-08002be10318}",
                "Driver Version: 01/01/2019 1.0.0.0",
                "Signer Name: " + signerName) + "\n\n");
        }

        protected static string[] DriversLeft()
        {
            // One line for each package left, for example "Published Name: oem15.inf".
            return Array.FindAll(File.ReadAllLines(DriverStore), line => line.StartsWith("Published Name"));
        }

        protected static string[] AppsLeft()
        {
            // Folder names only, which are the package full names.
            return Array.ConvertAll(Directory.GetDirectories(WindowsApps), Path.GetFileName);
        }
    }
}

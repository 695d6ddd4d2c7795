using System;
using System.IO;
using Xunit;

namespace KillerDCHUUninstaller.Tests
{
    /// <summary>
    /// One test a job, calling the program's classes as the window's handlers do.
    /// </summary>
    public class JobTests : OnStandInMachine
    {
        /// <summary>
        /// Under sysnative\drivers, which the base constructor remakes empty for each test, so this
        /// folder is absent until LeaveAnInstall makes it.
        /// </summary>
        static readonly string RivetFolder = Path.Combine(Sysnative, "drivers", "CalviVel", "Killer");

        /// <summary>
        /// Leaves what the suite leaves behind, beside an unrelated product, driver package,
        /// service, registry value and app package.
        /// </summary>
        static void LeaveAnInstall()
        {
            // The same product at two versions: the remove test expects only 1.1.60 to go and
            // 10.0.1 to stay, and the scan to name the product once.
            AddProduct("Killer Performance Suite", "1.1.60");
            AddProduct("Killer Performance Suite", "10.0.1");
            AddProduct("Other App", "1.0");
            // The blocking driver is told apart by its signer, as
            // StartUp_FindsTheBlockingDriverByItsSigner checks.
            AddDriver("oem12.inf", "KillerNetworkExtension.inf", "Block 99 Signer");
            AddDriver("oem13.inf", "KillerNetworkComponent.inf", "Microsoft Windows Hardware Compatibility Publisher");
            // A second package with the same original name: the remove test expects oem13 and
            // oem16 both gone.
            AddDriver("oem16.inf", "KillerNetworkComponent.inf", "Microsoft Windows Hardware Compatibility Publisher");
            AddDriver("oem14.inf", "killernetworkbetacomponent.inf", "Microsoft Windows Hardware Compatibility Publisher");
            // Unrelated package that the remove test expects to be the only one left in the driver
            // store.
            AddDriver("oem15.inf", "mouhid.inf", "Microsoft Windows Hardware Compatibility Publisher");
            AddService(KillerService, 2, true);
            AddService("rfecosvc", 2, true);
            AddService("xTendUtilityService", 2, true);
            // Start 1 and not running, unlike the others; removeKBEX is expected to delete it all
            // the same.
            AddService("KBEXLwf", 1, false);
            AddService("UnrelatedService", 2, true);
            SetValues(@"SOFTWARE\CalviVel", "KillerHWConfig_1", "x", "Keep", "y");
            SetValues(@"SOFTWARE\CalviVel\SAP", "A", "b");
            SetValues(@"SOFTWARE\CalviVel\Other", "A", "b");
            // SharedDLLs value names are full paths; only the one under Killer Networking is
            // expected to go.
            SetValues(@"SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs", @"C:\Program Files\Killer Networking\KillerNetworkService.exe", 1, @"C:\Other\other.dll", 1);
            Directory.CreateDirectory(RivetFolder);
            Directory.CreateDirectory(KillerProgramFiles);
            Directory.CreateDirectory(KillerProgramData);
            Directory.CreateDirectory(Path.Combine(WindowsApps, "CalviVel.KillerControlCenter_1.0.0.0_x64__abcd1234"));
            Directory.CreateDirectory(Path.Combine(WindowsApps, "CalviVel.KillerControlCenterBeta_1.1.0.0_x64__abcd1234"));
            Directory.CreateDirectory(Path.Combine(WindowsApps, "Other.App_1.0.0.0_x64__wxyz5678"));
        }

        /// <summary>
        /// The order of this array doesn't matter to the tests, which only ask whether any entry is
        /// true or false.
        /// </summary>
        static bool[] ScanChecks(Scanner scan)
        {
            return new[]
            {
                scan.checkForExtension(), scan.checkForComponent(), scan.checkForBlockingDriver(false),
                scan.checkForKNService(), scan.checkForRFEService(), scan.checkForSupplementalServices(),
                scan.checkForRivetDir()
            };
        }

        [Theory]
        [InlineData("Block 99 Signer", true)]
        [InlineData("Microsoft Windows Hardware Compatibility Publisher", false)]
        [InlineData(null, false)]
        public void StartUp_FindsTheBlockingDriverByItsSigner(string signerName, bool found)
        {
            // The null row leaves the driver store empty, so the check sees no package at all.
            if (signerName != null)
            {
                // Lower-case original name: only the signer decides whether the check finds the
                // package.
                AddDriver("oem12.inf", "killernetworkextension.inf", signerName);
            }

            Assert.Equal(found, new Scanner().checkForBlockingDriver(false));
        }

        [Fact]
        public void Scan_FindsWhatIsLeftAndNothingOnAnEmptyMachine()
        {
            var scan = new Scanner();
            Assert.Equal("", scan.checkForPreviousInstalls());
            Assert.DoesNotContain(true, ScanChecks(scan));

            LeaveAnInstall();

            // The same Scanner made before seeding now finds everything, so it reads the machine
            // on each call rather than when it is constructed.
            Assert.Equal("Killer Performance Suite\n", scan.checkForPreviousInstalls());
            Assert.DoesNotContain(false, ScanChecks(scan));
        }

        [Fact]
        public void Remove_TakesAwayWhatTheSuiteLeftAndKeepsTheRest()
        {
            LeaveAnInstall();
            var uninstaller = new Uninstaller();

            new MsiUninstaller().removeInstalls();
            uninstaller.removeComponent();
            uninstaller.removeBetaComponent();
            uninstaller.removeExtension();
            // Services are stopped before their keys are deleted.
            uninstaller.stopKNS();
            uninstaller.stopRFE();
            uninstaller.stopSupplemental();
            uninstaller.removeKNS();
            uninstaller.removeRFE();
            uninstaller.removeSupplemental();
            uninstaller.removeKBEX();
            uninstaller.removeFiles();
            uninstaller.removeProgramFiles();
            uninstaller.removeProgramDataFiles();
            string cleaned = uninstaller.CleanRegistry();
            uninstaller.removeAppx();

            // Builds "name version" for each product key left, for example "Other App 1.0"; the
            // array is sorted because GetSubKeyNames gives no set order.
            string[] productsLeft = Array.ConvertAll(SubKeys(Uninstall), code => GetValue(Uninstall + "\\" + code, "DisplayName") + " " + GetValue(Uninstall + "\\" + code, "DisplayVersion"));
            Array.Sort(productsLeft);
            Assert.Equal(new[] { "Killer Performance Suite 10.0.1", "Other App 1.0" }, productsLeft);
            Assert.Equal(new[] { "Published Name: oem15.inf" }, DriversLeft());
            Assert.Equal(new[] { "unrelatedservice" }, SubKeys(Services));
            Assert.False(Directory.Exists(RivetFolder) || Directory.Exists(KillerProgramFiles) || Directory.Exists(KillerProgramData));
            // Each report line names the matched pattern (KillerHWConfig, not KillerHWConfig_1) or
            // the file name of the SharedDLLs entry, and ends with Environment.NewLine; the Other
            // key and other.dll are not reported.
            Assert.Equal(
                "     VALUE: HKLM\\SOFTWARE\\CalviVel\\KillerHWConfig" + Environment.NewLine +
                "     KEY: HKLM\\SOFTWARE\\CalviVel\\SAP" + Environment.NewLine +
                "     VALUE: HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\SharedDLLs\\KillerNetworkService.exe" + Environment.NewLine,
                cleaned);
            Assert.Null(GetValue(@"SOFTWARE\CalviVel", "KillerHWConfig_1"));
            Assert.Equal("y", GetValue(@"SOFTWARE\CalviVel", "Keep"));
            Assert.Equal(new[] { "other" }, SubKeys(@"SOFTWARE\CalviVel"));
            Assert.Equal(1, GetValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs", @"C:\Other\other.dll"));
            Assert.Equal(new[] { "Other.App_1.0.0.0_x64__wxyz5678" }, AppsLeft());

            // Nothing is found afterwards even though version 10.0.1 is still listed, since it
            // lies above the version ceiling that RuleTests checks.
            var scan = new Scanner();
            Assert.Equal("", scan.checkForPreviousInstalls());
            Assert.DoesNotContain(true, ScanChecks(scan));
        }

        [Fact]
        public void Disable_StopsTheServiceAndTheFilteringEngineAndDisablesTheService()
        {
            AddService(KillerService, 2, true);
            AddService("rfecosvc", 2, true);

            new Uninstaller().DisableKillerSoftware();

            Assert.Equal(4, GetValue(Services + "\\" + KillerService, "Start"));
            Assert.Equal(0, GetValue(Services + "\\" + KillerService, "Running"));
            // The filtering engine is stopped but keeps Start 2; only the Killer service is set to
            // 4, disabled.
            Assert.Equal(2, GetValue(Services + "\\rfecosvc", "Start"));
            Assert.Equal(0, GetValue(Services + "\\rfecosvc", "Running"));
        }

        [Fact]
        public void Enable_SetsTheServiceToAutoAndStartsIt()
        {
            // Begins disabled and stopped, so the test checks both the config change and the
            // start.
            AddService(KillerService, 4, false);

            new Uninstaller().EnableKillerSoftware();

            Assert.Equal(2, GetValue(Services + "\\" + KillerService, "Start"));
            Assert.Equal(1, GetValue(Services + "\\" + KillerService, "Running"));
        }

        [Fact]
        public void Reset_ClearsFirstRunAndTheUserFileAndLeavesTheServiceRunning()
        {
            AddService(KillerService, 2, true);
            // Other stands beside FirstRun, to show that only FirstRun is deleted.
            SetValues(Services + "\\" + KillerService + "\\ServiceCFG", "FirstRun", 1, "Other", 2);
            string userFile = Path.Combine(KillerProgramData, "ConfigurationFiles", "user.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(userFile));
            File.WriteAllText(userFile, "<settings/>");

            new Uninstaller().resetSettings();

            Assert.Null(GetValue(Services + "\\" + KillerService + "\\ServiceCFG", "FirstRun"));
            Assert.Equal(2, GetValue(Services + "\\" + KillerService + "\\ServiceCFG", "Other"));
            Assert.False(File.Exists(userFile));
            // The service is running at the end, whatever it does in between.
            Assert.Equal(1, GetValue(Services + "\\" + KillerService, "Running"));
        }
    }
}

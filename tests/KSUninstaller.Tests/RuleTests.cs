using System.Diagnostics;
using System.IO;
using Xunit;

namespace KillerDCHUUninstaller.Tests
{
    /// <summary>
    /// The rules, branches and error paths the jobs rest on.
    /// </summary>
    public class RuleTests : OnStandInMachine
    {
        [Fact]
        public void Installs_AreListedOnlyBelowTheVersionCeilingAndWhenTheNameHoldsAListedName()
        {
            AddProduct("Killer Performance Suite 2", "2.4.9");
            AddProduct("Killer Performance Suite 2", "2.5.0");
            AddProduct("Killer Ethernet", "1.0");
            SetValues(Uninstall + "\\NoVersion", "DisplayName", "Killer Network Manager");

            // Only the 2.4.9 entry is expected, so the ceiling lies above 2.4.9 and at or below
            // 2.5.0; "Killer Ethernet" and the entry without a version are left out.
            Assert.Equal("Killer Performance Suite 2\n", new Scanner().checkForPreviousInstalls());
        }

        [Fact]
        public void RemoveInstalls_RunsQuotedAndBareUninstallersAndSkipsAnEntryWithNone()
        {
            string quoted = AddProduct("Killer Ethernet Performance", "1.0");
            string bare = AddProduct("Killer Wireless Driver", "1.0");
            string quotedUninstaller = Path.Combine(Root, "Program Files", "Killer Suite", "uninstall.exe");
            string bareUninstaller = Path.Combine(Root, "uninstall.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(quotedUninstaller));
            File.WriteAllText(quotedUninstaller, "#!/bin/sh\nexec \"$WINDIR/system32/MsiExec.exe\" \"$@\"\n");
            File.WriteAllText(bareUninstaller, "#!/bin/sh\nexec \"$WINDIR/system32/MsiExec.exe\" /X" + bare + " \"$@\"\n");
            Process.Start("chmod", "+x \"" + quotedUninstaller + "\" \"" + bareUninstaller + "\"").WaitForExit();
            // The path holds spaces, so the quotes are what set it apart from its arguments.
            SetValues(Uninstall + "\\" + quoted, "UninstallString", "\"" + quotedUninstaller + "\" /X" + quoted);
            SetValues(Uninstall + "\\" + bare, "UninstallString", bareUninstaller);
            // No UninstallString at all; this entry is expected to stay.
            SetValues(Uninstall + "\\NoUninstaller", "DisplayName", "Killer Network Manager", "DisplayVersion", "1.0");

            new MsiUninstaller().removeInstalls();

            // Both entries that have an uninstaller are gone, and the key name left comes back in
            // lower case.
            Assert.Equal(new[] { "nouninstaller" }, SubKeys(Uninstall));
        }

        [Fact]
        public void RemoveBlockDriver_FailsWhenPnputilDoesNotStart()
        {
            AddDriver("oem12.inf", "KillerNetworkExtension.inf", "Block 99 Signer");
            var manager = new BlockDriverManager();
            string pnputil = Path.Combine(Sysnative, "pnputil.exe");
            // Restored in finally, because the static setup copies the tools only once per run.
            File.Move(pnputil, pnputil + ".away");
            try
            {
                Assert.False(manager.removeBlockDriver());
            }
            finally
            {
                File.Move(pnputil + ".away", pnputil);
            }
        }

        [Theory]
        [InlineData("rfecosvc", false, true, false)]
        [InlineData("Killer Network Service x64", true, false, false)]
        [InlineData("Killer Analytics Service", false, false, true)]
        public void Services_AreFoundByTheCheckOfTheirOwnGroup(string service, bool kns, bool rfe, bool supplemental)
        {
            AddService(service, 2, true);
            var scan = new Scanner();

            Assert.Equal(new[] { kns, rfe, supplemental }, new[] { scan.checkForKNService(), scan.checkForRFEService(), scan.checkForSupplementalServices() });
        }

        [Fact]
        public void CleanRegistry_ReportsNothingWhenItsRootsAreAbsent()
        {
            // Nothing was seeded, so neither the CalviVel key nor SharedDLLs exists.
            Assert.Equal("", new Uninstaller().CleanRegistry());
        }

        [Fact]
        public void RemoveExtension_RemovesTheListedPackageAndReportsOneThatIsNotThere()
        {
            AddDriver("oem12.inf", "KillerNetworkExtension.inf", "Block 99 Signer");
            AddDriver("oem15.inf", "mouhid.inf", "Microsoft Windows Hardware Compatibility Publisher");
            var uninstaller = new Uninstaller();

            Assert.StartsWith("Removed the driver", uninstaller.removeExtension());
            Assert.Equal(new[] { "Published Name: oem15.inf" }, DriversLeft());
            // On the second call the package is already gone; the message gives the original name
            // in lower case.
            Assert.Equal("Could not locate a driver with the original file name killernetworkextension.inf", uninstaller.removeExtension());
        }

        [Fact]
        public void RemoveAppx_RemovesTheSecondIdentityWhenTheFirstIsAbsentAndLeavesOthers()
        {
            // Only the Beta identity is present, and removeAppx still removes it.
            Directory.CreateDirectory(Path.Combine(WindowsApps, "CalviVel.KillerControlCenterBeta_1.1.0.0_x64__abcd1234"));
            Directory.CreateDirectory(Path.Combine(WindowsApps, "Other.App_1.0.0.0_x64__wxyz5678"));

            new Uninstaller().removeAppx();

            Assert.Equal(new[] { "Other.App_1.0.0.0_x64__wxyz5678" }, AppsLeft());
        }
    }
}

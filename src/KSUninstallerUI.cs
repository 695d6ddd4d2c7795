/*
 * Main window of the uninstaller. Scan, Remove, Disable and Enable share one pattern: switch the
 * progress bar to marquee, disable the action buttons with ToggleButtons, write a heading, then do
 * the work on a BackgroundWorker. The worker reports each line through DelegateOutputAddText,
 * which marshals onto the UI thread with Invoke, and at the end toggles the buttons back and stops
 * the marquee. The log is opened in the constructor before any action can write to it and is
 * closed by the Exit button. Reset runs synchronously on the UI thread after a confirmation
 * dialog.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace KillerDCHUUninstaller
{
    public partial class KSUninstallerUI : Form
    {
        /// <summary>
        /// Set by the constructor and Scan from the scanner result, to true after Disable and to
        /// false after Enable.
        /// </summary>
        bool isBlockingInstalled = false;
        /// <summary>
        /// Set to true on the UI thread once the removal sequence has finished.
        /// </summary>
        bool hasRemoved;


        public KSUninstallerUI()
        {
            InitializeComponent();

            // The designer sets Marquee; switching to Continuous here keeps the bar idle until an
            // action starts, and the animation speed applies only while Marquee is active.
            progressBar.Style = ProgressBarStyle.Continuous;
            progressBar.MarqueeAnimationSpeed = 60;
            // Must precede any Log.LogMessage call, because LogMessage writes through the static
            // writer and buffer that StartLog creates.
            Log.StartLog();

            Scanner scanner = new Scanner();
            isBlockingInstalled = scanner.checkForBlockingDriver(false);
        }

        /// <summary>
        /// Event handler for Scan button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Scan_Click(object sender, EventArgs e)
        {
            // Only Scan resets the bar's value before starting.
            progressBar.Value = 0;
            Delegate_progressBarVisible(true);
            // ToggleButtons inverts the current state instead of setting it, so this call must be
            // paired with the one at the end of the worker; Exit and Reset are not toggled and
            // stay clickable while work runs.
            ToggleButtons();

            AddText("---Scanning for installed Killer Software components---", false);
            // An empty text with newline true appends only Environment.NewLine, so the worker's
            // first report starts on a fresh line.
            AddText("", true);

            Scanner scan = new Scanner();

            BackgroundWorker bw = new BackgroundWorker();

            // The bulk of the heavy lifting happens 
            // in the DoWork event handler. The target here 
            // is the DoWork event handler on a background thread.
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(
            delegate (object bwSender, DoWorkEventArgs args)
            {
                // Runs on the worker thread, so every report goes through DelegateOutputAddText;
                // the embedded "\n" plus the prepended newline leave a line break after each
                // entry.
                DelegateOutputAddText("Installs present: \n", true);
                Log.LogMessage("Checking for any installs.");

                string install;
                install = scan.checkForPreviousInstalls();
                // The scanner's empty string means nothing was found; any other value, null
                // included, takes the else branch and is printed as found installs.
                if (install == "")
                {
                    DelegateOutputAddText("     No previous installs found\n", true);
                    Log.LogMessage("No installs found.");
                }
                else
                {
                    DelegateOutputAddText(install, true);
                    Log.LogMessage("Found the following installs: " + install);
                }

                if (scan.checkForExtension())
                {
                    DelegateOutputAddText("Killer Network Extension driver found.\n", true);
                    Log.LogMessage("Found the Killer Network Extension Driver.");
                }

                if (scan.checkForComponent())
                {
                    DelegateOutputAddText("Killer Network Component driver found.\n", true);
                    Log.LogMessage("Found the Killer Network Component Driver.");
                }

                if (scan.checkForBlockingDriver(false))
                {
                    // Set directly from the worker thread, whereas Disable and Enable set this
                    // flag inside Invoke on the UI thread.
                    isBlockingInstalled = true;
                    DelegateOutputAddText("Blocking Network driver found.\n", true);
                    Log.LogMessage("The Blocking driver was found.");
                }
                else
                {
                    isBlockingInstalled = false;
                }

                if (scan.checkForKNService())
                {
                    DelegateOutputAddText("Killer Network Service found.\n", true);
                    Log.LogMessage("Found the Killer Network Serivce.");
                }

                if (scan.checkForRFEService())
                {
                    DelegateOutputAddText("Rivet Filtering Engine found.\n", true);
                    Log.LogMessage("Found Rivet Filtering Engine.");
                }

                if (scan.checkForSupplementalServices())
                {
                    DelegateOutputAddText("Supplemental Services found.\n", true);
                    Log.LogMessage("Found Supplemental Services.");
                }

                if (scan.checkForRivetDir())
                {
                    DelegateOutputAddText("Rivet Folder in System32\\Drivers found.\n", true);
                    Log.LogMessage("Found the Rivet Folder in System32\\Drivers");
                }

                DelegateOutputAddText("---Scan Complete.---\n\n", true);
                Log.LogMessage("Finished scanning.");

                //Requires invoke otherwise we get a Cross-thread operation not valid exception
                this.Invoke((MethodInvoker)delegate { ToggleButtons(); });

                Delegate_progressBarVisible(false);
                return;
            });
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Event handler for Remove button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Remove_Click(object sender, EventArgs e)
        {
            Delegate_progressBarVisible(true);
            ToggleButtons();

            AddText("---Removing installed Killer Software components---", false);
            AddText("\n", true);

            Uninstaller KillerUninstaller = new Uninstaller();
            MsiUninstaller MSIUninstaller = new MsiUninstaller();
            Scanner scan = new Scanner();
            BackgroundWorker bw = new BackgroundWorker();

            // The bulk of the heavy lifting happens 
            // in the DoWork event handler. The target here 
            // is the DoWork event handler on a background thread.
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(
            delegate (object bwSender, DoWorkEventArgs args)
            {
                Log.LogMessage("*Starting normal uninstall process.*");
                DelegateOutputAddText("Calling any present Killer Uninstaller.\n", true);

                Log.LogMessage("Looking for any present uninstallers.");
                string uninstalls = scan.checkForPreviousInstalls();
                // The result here changes only the messages; removeInstalls and every later step
                // run whether or not installs were found.
                if (uninstalls == "")
                {
                    DelegateOutputAddText("     No previous installs found\n", true);
                    Log.LogMessage("No previous installs were found. Aborting uninstall.");
                }
                else
                {
                    DelegateOutputAddText("Uninstalling: \n     " + uninstalls + "\n", true);
                    Log.LogMessage("Uninstalling the following: " + uninstalls);
                }
                MSIUninstaller.removeInstalls();
                // The fixed pauses block only the worker thread, so the window stays responsive;
                // across the sequence they add up to six 5000 ms waits plus two 1000 ms waits, 32
                // seconds in all.
                System.Threading.Thread.Sleep(5000);

                DelegateOutputAddText("Checking and cleaning any left over files.\n", true);
                Log.LogMessage("Cleaning up anything leftover from uninstalls.");
                // Order of the sequence: component and extension drivers, then the three services
                // are stopped before any is removed, then KBEX, folders, registry keys and the
                // app. Each success message is written unconditionally right after its call,
                // without checking any result.
                KillerUninstaller.removeComponent();
                DelegateOutputAddText("Killer Network Component driver removed.\n", true);
                Log.LogMessage("Killer Network Component driver removed.");
                System.Threading.Thread.Sleep(5000);
                // Reports the same text as removeComponent above, so the output shows the
                // component message twice.
                KillerUninstaller.removeBetaComponent();
                DelegateOutputAddText("Killer Network Component driver removed.\n", true);
                Log.LogMessage("Killer Network Component driver removed.");
                System.Threading.Thread.Sleep(5000);
                KillerUninstaller.removeExtension();
                DelegateOutputAddText("Killer Network Extension driver removed.\n", true);
                Log.LogMessage("Killer Network Extension driver removed.");
                KillerUninstaller.stopKNS();
                DelegateOutputAddText("Killer Network Service stopped.\n", true);
                Log.LogMessage("Killer Network Service stopped.");
                System.Threading.Thread.Sleep(5000);
                KillerUninstaller.stopRFE();
                DelegateOutputAddText("Rivet Filtering Engine stopped.\n", true);
                Log.LogMessage("Rivet Filtering Engine stopped.");
                System.Threading.Thread.Sleep(5000);
                KillerUninstaller.stopSupplemental();
                DelegateOutputAddText("Supplemental Services stopped.\n", true);
                Log.LogMessage("Supplemental Services stopped.");
                KillerUninstaller.removeKNS();
                DelegateOutputAddText("Killer Network Service removed.\n", true);
                Log.LogMessage("KNS removed.");
                System.Threading.Thread.Sleep(5000);
                KillerUninstaller.removeRFE();
                DelegateOutputAddText("Rivet Filtering Engine removed.\n", true);
                Log.LogMessage("RFE removed.");
                KillerUninstaller.removeSupplemental();
                DelegateOutputAddText("Supplemental Services removed.\n", true);
                Log.LogMessage("Supplemental Services removed.");
                System.Threading.Thread.Sleep(1000);
                KillerUninstaller.removeKBEX();
                DelegateOutputAddText("xTend NDIS Filter (KBEX) removed.\n", true);
                Log.LogMessage("xTend NDIS Filter (KBEX) removed.");
                System.Threading.Thread.Sleep(1000);
                KillerUninstaller.removeFiles();
                DelegateOutputAddText("Rivet Folder in System32\\Drivers deleted.\n", true);
                Log.LogMessage("Rivet System32\\Drivers removed.");
                KillerUninstaller.removeProgramFiles();
                DelegateOutputAddText("Killer Control Center in Program Files\\Killer Networking deleted.\n", true);
                Log.LogMessage("Killer Control Center in \"Program Files\\Killer Networking deleted\".");
                KillerUninstaller.removeProgramDataFiles();
                DelegateOutputAddText("Killer configuration files in ProgramData\\Killer deleted.\n", true);
                Log.LogMessage("Killer configuration files in ProgramData\\Killer deleted.\".");
                DelegateOutputAddText("Removed registry keys:\n", true);
                // The returned text is written to the window and the log as it is.
                string regResult = KillerUninstaller.CleanRegistry();
                DelegateOutputAddText(regResult, true);
                Log.LogMessage("Removed registry keys: " + regResult + ".");
                KillerUninstaller.removeAppx();
                DelegateOutputAddText("Removed any instance of the Killer Netowrking App.\n", true);
                Log.LogMessage("Removed any instance of the Killer Netowrking App.");
                DelegateOutputAddText("---Removal Complete.---\n", true);
                Log.LogMessage("Drivers successfully removed. User notified. Log saved.");
                DelegateOutputAddText("***REBOOT REQUIRED***\n", true);

                //Requires invoke otherwise we get a Cross-thread operation not valid exception
                this.Invoke((MethodInvoker)delegate { hasRemoved = true; ToggleButtons(); });

                Delegate_progressBarVisible(false);
                return;
            });
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Event handler for disable button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Disable_Click(object sender, EventArgs e)
        {
            Delegate_progressBarVisible(true);
            ToggleButtons();

            AddText("---Disabling Killer Software (Service and KCC)---", false);
            AddText("\n", true);

            Uninstaller KillerUninstaller = new Uninstaller();
            BackgroundWorker bw = new BackgroundWorker();

            // The bulk of the heavy lifting happens 
            // in the DoWork event handler. The target here 
            // is the DoWork event handler on a background thread.
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(
            delegate (object bwSender, DoWorkEventArgs args)
            {
                Log.LogMessage("*Starting Disablement of Killer Software.*");
                // Success marks the blocking state as installed, and Enable below clears it, so
                // the flag follows the last of the two actions that finished.
                KillerUninstaller.DisableKillerSoftware();
                //Requires invoke otherwise we get a Cross-thread operation not valid exception
                this.Invoke((MethodInvoker)delegate { isBlockingInstalled = true; ToggleButtons(); });
                Delegate_progressBarVisible(false);
                return;
            });
            bw.RunWorkerAsync();
        } 
        
        /// <summary>
        /// Event handler for Enable button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Enable_Click(object sender, EventArgs e)
        {
            Delegate_progressBarVisible(true);
            ToggleButtons();

            AddText("---Enabling Killer Software (Service and KCC)---", false);
            AddText("\n", true);

            Uninstaller KillerUninstaller = new Uninstaller();
            BackgroundWorker bw = new BackgroundWorker();

            // The bulk of the heavy lifting happens 
            // in the DoWork event handler. The target here 
            // is the DoWork event handler on a background thread.
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(
            delegate (object bwSender, DoWorkEventArgs args)
            {
                Log.LogMessage("*Starting Killer Software Enablement.*");
                KillerUninstaller.EnableKillerSoftware();
                //Requires invoke otherwise we get a Cross-thread operation not valid exception
                this.Invoke((MethodInvoker)delegate { isBlockingInstalled = false; ToggleButtons(); });
                Delegate_progressBarVisible(false);
                return;
            });
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Invoked by the button events to toggle the action buttons.
        /// </summary>
        private void ToggleButtons()
        {
            // Each of the four action buttons flips, so an odd number of calls leaves them in the
            // opposite state from before the action.
            Scan.Enabled = !Scan.Enabled;
            Remove.Enabled = !Remove.Enabled;
            Disable.Enabled = !Disable.Enabled;
            Enable.Enabled = !Enable.Enabled;
        }
        
        /// <summary>
        /// Event handler for Exit button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exitButton_Click(object sender, EventArgs e)
        {
            // StopLog writes any buffered text, then flushes and closes the file before the
            // application exits.
            Log.StopLog();
            Application.Exit();
        }

        /// <summary>
        /// Used to toggle style of ProgressBar
        /// </summary>
        /// <param name="_visible">true = Marquee, false = cont</param>
        private void Delegate_progressBarVisible(bool _visible)
        {
            // Invoke blocks until the UI thread runs the delegate, so this works from the worker;
            // called on the UI thread it runs the delegate in place.
            this.Invoke((MethodInvoker)delegate
            {
                if (_visible)
                {
                    progressBar.Style = ProgressBarStyle.Marquee;
                }
                else
                {
                    progressBar.Style = ProgressBarStyle.Continuous;
                }
            });
        }

        /// <summary>
        /// A wrapper to invoke AddText() on correct Thread
        /// </summary>
        /// <param name="_string"></param>
        /// <param name="_newline"></param>
        private void DelegateOutputAddText(string _string, bool _newline = true)
        {
            // Because Invoke is synchronous, the worker waits for each line to be appended, which
            // keeps the output in call order.
            this.Invoke((MethodInvoker)delegate
            {
                AddText(_string, _newline);
            });
        }

        /// <summary>
        /// Used to write to the output text field. Has been updated to work
        /// more when appending text from within a background thread.
        /// </summary>
        /// <param name="_text"></param>
        /// <param name="_newline"></param>
        public void AddText(string _text, bool _newline = false)
        {
            // The newline is prepended, not appended: AddText("a") then AddText("b", true) yields
            // "a", Environment.NewLine, "b".
            if (_newline)
            {
                outputBox.AppendText(string.Format("{0}{1}", Environment.NewLine, _text));
            }
            else
            {
                outputBox.AppendText(string.Format("{0}", _text));
            }
        }

        /// <summary>
        /// Event handler for the tool tip popup.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BlockingToolTip_Popup(object sender, PopupEventArgs e)
        {
        }
        /// <summary>
        /// Event Handler for Reset button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void resetSettingsButton_Click(object sender, EventArgs e)
        {
            // Runs entirely on the UI thread without the progress bar or button toggle, so the
            // window does not respond until resetSettings returns.
            DialogResult confirmResult = MessageBox.Show("This will reset all your Killer related bandwidth and \napplication specific settings.\n*NOTE: Applies to Windows 10 1803+ releases only.",
                               "Are you sure you want to continue?",
                               MessageBoxButtons.YesNo);

            if (confirmResult == DialogResult.Yes)
            {
                Uninstaller KillerUninstaller = new Uninstaller();
                KillerUninstaller.resetSettings();

                // Called from the UI thread, where Invoke runs AddText immediately.
                DelegateOutputAddText("---Killer User Settings reset---\n", true);
                Log.LogMessage("CustomizeInstallFirstRun.exe run to reset settings per user confirmation.");
            }
        }
    }

}

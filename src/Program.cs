using System;
using System.Windows.Forms;

namespace KillerDCHUUninstaller
{
    static class KSUninstaller
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both settings must be applied before the form below creates any window.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new KSUninstallerUI());
        }
    }
}

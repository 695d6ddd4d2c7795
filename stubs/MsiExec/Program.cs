// Stand-in for Windows Installer's MsiExec.exe. "/X{product code}" (beside /qn and
// REBOOT=ReallySuppress) removes that product: its entry under
// HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall of the stand-in registry. An unknown
// product exits 1605, as Windows Installer does. The program starts it through the shell and waits
// for its window to be idle, so it stays up a moment, as msiexec's window does. Under Mono the
// shell runs it through MsiExec.sh beside it.
using System;
using System.Threading;
using Microsoft.Win32;

static class MsiExecStandIn
{
    static int Main(string[] args)
    {
        if (args.Length == 0 || !args[0].StartsWith("/X", StringComparison.OrdinalIgnoreCase))
        {
            Console.WriteLine("Usage: MsiExec /X{product code} [/qn] [REBOOT=ReallySuppress]");
            return 1639;
        }
        string productCode = args[0].Substring(2);
        int exitCode = 0;
        using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", true))
        {
            using (RegistryKey product = uninstall.OpenSubKey(productCode))
            {
                exitCode = product == null ? 1605 : 0;
            }
            if (exitCode == 0)
            {
                uninstall.DeleteSubKeyTree(productCode);
            }
        }
        Thread.Sleep(1000);
        return exitCode;
    }
}

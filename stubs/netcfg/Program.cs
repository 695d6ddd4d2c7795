// Plain stand-in for Windows' netcfg.exe, the network configuration tool. The stand-in machine
// has no network stack to configure, so "-u <component id>" only says that it removes the
// component; the program deletes the component's service key itself.
using System;

static class NetcfgStandIn
{
    static int Main(string[] args)
    {
        if (args.Length == 2 && args[0] == "-u")
        {
            Console.WriteLine("Trying to remove {0} ...", args[1]);
            Console.WriteLine("{0} was removed.", args[1]);
            return 0;
        }
        Console.WriteLine("Usage: netcfg -u <component id>");
        return 1;
    }
}

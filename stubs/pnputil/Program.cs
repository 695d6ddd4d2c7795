// Stand-in for Windows' pnputil.exe. The stand-in machine's driver store is one text file,
// %WINDIR%\sysnative\DriverStore.txt: a block a driver package, of the seven lines pnputil prints
// (Published Name, Original Name, Provider Name, Class Name, Class GUID, Driver Version, Signer
// Name, each "Name: value"), blocks apart by a blank line. It answers the two forms the program
// sends: /enum-drivers, and -d <published name> (beside -f and -u).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

static class PnpUtilStandIn
{
    static int Main(string[] args)
    {
        string store = Path.Combine(Environment.GetEnvironmentVariable("WINDIR"), "sysnative", "DriverStore.txt");
        var packages = new List<List<string>>();
        var package = new List<string>();
        foreach (string line in File.ReadAllLines(store).Concat(new[] { "" }))
        {
            if (line.Trim().Length > 0)
            {
                package.Add(line.Trim());
            }
            else if (package.Count > 0)
            {
                packages.Add(package);
                package = new List<string>();
            }
        }

        if (args.Contains("/enum-drivers"))
        {
            Console.WriteLine("Microsoft PnP Utility");
            Console.WriteLine();
            foreach (string line in packages.SelectMany(p => p.Concat(new[] { "" })))
            {
                Console.WriteLine(line);
            }
            return 0;
        }

        int d = Array.IndexOf(args, "-d");
        if (d < 0 || d + 1 == args.Length)
        {
            Console.WriteLine("Usage: pnputil /enum-drivers | -d <published name> [-f] [-u]");
            return 1;
        }
        string publishedName = args[d + 1];
        List<string> removed = packages.FirstOrDefault(p =>
            string.Equals(p[0].Substring(p[0].IndexOf(':') + 1).Trim(), publishedName, StringComparison.OrdinalIgnoreCase));
        if (removed == null)
        {
            Console.WriteLine("Driver package {0} is not in the driver store.", publishedName);
            return 2;
        }
        packages.Remove(removed);
        File.WriteAllLines(store, packages.SelectMany(p => p.Concat(new[] { "" })));
        Console.WriteLine("Driver package uninstalled.");
        Console.WriteLine("Driver package deleted successfully.");
        return 0;
    }
}

// Stand-in for Windows' sc.exe, the service control manager's command line. Services are the keys
// under HKLM\SYSTEM\CurrentControlSet\Services of the stand-in registry, with Start (2 auto,
// 3 demand, 4 disabled); whether one runs is kept in this stand-in's own value Running (1 runs) of
// the same key. Mono's registry matches key names without regard to case, as Windows does. It
// answers the forms the program sends: query, stop, start and delete <name>, and
// config <name> start=auto|demand|disabled.
using System;
using Microsoft.Win32;

static class ScStandIn
{
    static int Main(string[] args)
    {
        string action = args[0].ToLowerInvariant(), name = args[1];
        using (RegistryKey services = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services", true))
        using (RegistryKey service = services.OpenSubKey(name, true))
        {
            if (service == null)
            {
                return Fail("OpenService", 1060, "The specified service does not exist as an installed service.");
            }
            bool running = (int)service.GetValue("Running", 0) == 1;
            switch (action)
            {
                case "query":
                    PrintState(name, running ? "4  RUNNING" : "1  STOPPED");
                    return 0;
                case "stop":
                    if (!running)
                    {
                        return Fail("ControlService", 1062, "The service has not been started.");
                    }
                    service.SetValue("Running", 0);
                    PrintState(name, "3  STOP_PENDING");
                    return 0;
                case "start":
                    if ((int)service.GetValue("Start", 3) == 4)
                    {
                        return Fail("StartService", 1058, "The service cannot be started, either because it is disabled or because it has no enabled devices associated with it.");
                    }
                    service.SetValue("Running", 1);
                    PrintState(name, "2  START_PENDING");
                    return 0;
                case "delete":
                    service.Close();
                    services.DeleteSubKeyTree(name);
                    Console.WriteLine("[SC] DeleteService SUCCESS");
                    return 0;
                case "config":
                    string type = args.Length > 2 && args[2].StartsWith("start=") ? args[2].Substring(6) : "";
                    int start = Array.IndexOf(new[] { "auto", "demand", "disabled" }, type.ToLowerInvariant());
                    if (start < 0)
                    {
                        Console.WriteLine("Usage: sc config <name> start=auto|demand|disabled");
                        return 87;
                    }
                    service.SetValue("Start", start + 2);
                    Console.WriteLine("[SC] ChangeServiceConfig SUCCESS");
                    return 0;
                default:
                    Console.WriteLine("Usage: sc query|stop|start|delete|config <name>");
                    return 87;
            }
        }
    }

    static void PrintState(string name, string state)
    {
        Console.WriteLine("SERVICE_NAME: {0}", name);
        Console.WriteLine("        STATE              : {0}", state);
    }

    static int Fail(string call, int code, string message)
    {
        Console.WriteLine("[SC] {0} FAILED {1}:", call, code);
        Console.WriteLine();
        Console.WriteLine(message);
        return code;
    }
}

// Stand-in for Windows PowerShell's System.Management.Automation, which has no runnable build for
// net48 under Mono. It holds only the members the program calls, and runs the two app-package
// cmdlets the program sends on the stand-in machine's package store: the subfolders of
// "Program Files\WindowsApps" beside %WINDIR%, each named by its package full name
// Name_Version_Architecture_ResourceId_PublisherId.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private string command;
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly List<object> arguments = new List<object>();

        public PSDataStreams Streams { get; } = new PSDataStreams();

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddCommand(string cmdlet)
        {
            // Each call replaces the command, where the real AddCommand adds one more command to
            // the pipeline; only the last one runs here.
            command = cmdlet;
            return this;
        }

        public PowerShell AddParameter(string name, object value)
        {
            parameters[name] = value;
            return this;
        }

        public PowerShell AddArgument(object value)
        {
            arguments.Add(value);
            return this;
        }

        public Collection<PSObject> Invoke()
        {
            var results = new Collection<PSObject>();
            string store = Path.GetFullPath(Path.Combine(Environment.GetEnvironmentVariable("WINDIR"), "..", "Program Files", "WindowsApps"));
            if (command == "Get-AppxPackage")
            {
                object name;
                bool byName = parameters.TryGetValue("Name", out name);
                foreach (string folder in Directory.GetDirectories(store))
                {
                    string[] id = Path.GetFileName(folder).Split('_');
                    // Name is compared whole without regard to case, where the real
                    // Get-AppxPackage -Name also takes wildcards.
                    if (id.Length != 5 || (byName && !string.Equals(id[0], (string)name, StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                    var package = new PSObject();
                    package.Properties.Add(new PSPropertyInfo("PackageFullName", Path.GetFileName(folder)));
                    package.Properties.Add(new PSPropertyInfo("Name", id[0]));
                    package.Properties.Add(new PSPropertyInfo("Version", id[1]));
                    package.Properties.Add(new PSPropertyInfo("PublisherId", id[4]));
                    package.Properties.Add(new PSPropertyInfo("PackageFamilyName", id[0] + "_" + id[4]));
                    package.Properties.Add(new PSPropertyInfo("InstallLocation", folder));
                    results.Add(package);
                }
            }
            else if (command == "Remove-AppxPackage")
            {
                string folder = Path.Combine(store, (string)arguments[0]);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                else
                {
                    // The record carries nothing, where a real ErrorRecord holds the exception and
                    // its target.
                    Streams.Error.Add(new ErrorRecord());
                }
            }
            else
            {
                // Any other command throws here, where the real PowerShell would run it.
                throw new NotSupportedException(command + " is not a cmdlet of this stand-in.");
            }
            return results;
        }

        // Holds no runspace, so there is nothing to release.
        public void Dispose()
        {
        }
    }

    public sealed class PSDataStreams
    {
        public Collection<ErrorRecord> Error { get; } = new Collection<ErrorRecord>();
    }

    public class ErrorRecord
    {
    }

    public class PSObject
    {
        public PSMemberInfoCollection<PSPropertyInfo> Properties { get; } = new PSMemberInfoCollection<PSPropertyInfo>();
    }

    /// <summary>
    /// As in PowerShell, a member the object lacks reads as null.
    /// </summary>
    public class PSMemberInfoCollection<T> where T : PSPropertyInfo
    {
        private readonly Dictionary<string, T> members = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        public T this[string name]
        {
            get
            {
                T member;
                members.TryGetValue(name, out member);
                return member;
            }
        }

        internal void Add(T member)
        {
            members[member.Name] = member;
        }
    }

    public class PSPropertyInfo
    {
        internal PSPropertyInfo(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    public class GetValueInvocationException : Exception
    {
    }
}

namespace System.Management.Automation.Runspaces
{
    /// <summary>
    /// Present so that the program's using of this namespace compiles; nothing calls it.
    /// </summary>
    public abstract class Runspace
    {
    }
}

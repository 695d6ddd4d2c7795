/*
 * Read-only description of an installed app package; the uninstaller uses its full name to log and
 * remove it.
 */
using System;

namespace KillerDCHUUninstaller
{
    public interface IAppx
    {
        string Name { get; }
        string Publisher { get; }
        string Version { get; }
        string PackageFullName { get; }
        string InstallLocation { get; }
        string PackageFamilyName { get; }
        string PublisherId { get; }
    }
}

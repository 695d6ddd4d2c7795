/*
 * Wraps the Get-AppxPackage and Remove-AppxPackage PowerShell cmdlets. Both detection methods run
 * the cmdlet in a new PowerShell instance, turn each returned object into an IAppx and append it
 * to one shared collection, which GetAppxs exposes. Nothing clears that collection, so repeated
 * detection calls add the same packages again. Removal runs Remove-AppxPackage on a package full
 * name and reports success by the absence of error records.
 */
using System;
using System.Management.Automation;
using System.Collections.ObjectModel;

namespace KillerDCHUUninstaller
{
    class AppxUtil
    {
        const string GET_COMMAND = "Get-AppxPackage";
        const string REMOVE_COMMAND = "Remove-AppxPackage";

        /// <summary>
        /// Filled only by the Detect methods and handed out directly by GetAppxs, so callers see
        /// later additions and can change its contents.
        /// </summary>
        private Collection<IAppx> apps;

        public AppxUtil()
        {
            apps = new Collection<IAppx>();
        }

        public Collection<IAppx> GetAppxs()
        {
            return apps;
        }

        public void DetectAppxs()
        {
            using (var powerShell = PowerShell.Create())
            {
                var results = powerShell.AddCommand(GET_COMMAND).Invoke();

                foreach (PSObject PSO in results)
                {
                    apps.Add(parseAppx(PSO));
                }
            }
        }

        public void DetectAppxByName(string name)
        {
            using (var powerShell = PowerShell.Create())
            {
                // Same flow as DetectAppxs, but the Name parameter narrows the cmdlet's output;
                // matches are appended after any earlier results.
                var results = powerShell.AddCommand(GET_COMMAND).AddParameter("Name",name).Invoke();

                foreach (PSObject PSO in results)
                {
                    apps.Add(parseAppx(PSO));
                }
            }
        }

        public bool RemoveAppx(string packageFullName)
        {
            // AddCommand and AddArgument return the same PowerShell object that Create made, so
            // the using block disposes that instance.
            using (var results = PowerShell.Create().AddCommand(REMOVE_COMMAND).AddArgument(packageFullName))
            {
                results.Invoke();

                // Success means no records in the error stream; an exception thrown by Invoke is
                // not caught and reaches the caller.
                if (results.Streams.Error.Count == 0)
                {
                    return true;
                }

                return false;
            }
        }

        public bool RemoveAppx(IAppx app)
        {
            return RemoveAppx(app.PackageFullName);
        }

        #region helpers
        /// <summary>
        /// Name and InstallLocation are never set here, so they stay null on every parsed package.
        /// </summary>
        private IAppx parseAppx(PSObject pso)
        {
            IAppx app = new Appx
            {
                Publisher = getPropertyValue(pso.Properties, "Publisher"),
                Version = getPropertyValue(pso.Properties, "Version"),
                PackageFullName = getPropertyValue(pso.Properties, "PackageFullName"),
                PackageFamilyName = getPropertyValue(pso.Properties, "PackageFamilyName"),
                PublisherId = getPropertyValue(pso.Properties, "PublisherId"),
              };

            return app;
        }

        /// <summary>
        /// Returns the property as a string: "No Version Given" when reading it raises
        /// GetValueInvocationException, the empty string for any other exception, and null when the
        /// value itself is null, since casting null to string succeeds.
        /// </summary>
        private string getPropertyValue(PSMemberInfoCollection<PSPropertyInfo> psp, string prop)
        {
            string result = "";
            try
            {
                result = ((string)(psp[prop].Value));
            }
            catch (GetValueInvocationException)
            {
                result= string.Format("No {0} Given", prop);
            }
            catch (Exception)
            {
            }

            return result;
        }
        #endregion

        #region IAppx Implementation
        private class Appx : IAppx
        {
            public string Name { get; set; }
            public string Publisher { get; set; }
            public string Version { get; set; }
            public string PackageFullName { get; set; }
            public string InstallLocation { get; set; }
            public string PackageFamilyName { get; set; }
            public string PublisherId { get; set; }
        }
        #endregion IAppx Implementation
    }
}

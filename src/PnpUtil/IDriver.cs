namespace KillerDCHUUninstaller.PnpUtil
{
    /// <summary>
    /// Each property holds the text after the colon on one line of a pnputil driver block; the
    /// comments show sample values.
    /// </summary>
    public interface IDriver
    {
        string PublishedName { get; } //oem61.inf
        string OriginalName { get; }  //mouhid.inf
        string ProviderName { get; } //Microsoft
        string ClassName { get; } //Mice and other pointing devices
        string ClassGuid { get; } //{4d36e96f-e325-11ce-bfc1-08002be10318}
        string DriverVersion { get; } //09/21/2006 2.0.6.0
        string SignerName { get; } //Microsoft Windows Hardware Compatibility Publisher
    }
}

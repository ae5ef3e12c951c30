namespace Valvavel.Bootstrapper.UI.Tallatix
{
    /// <summary>
    /// Error codes used by this UI; the numbers are in the 26000 range, with gaps between some of
    /// them.
    /// </summary>
    public enum ErrorCode
    {
        None = 0,
        // Save of LicenseFile failed -> No Write access. 
        SaveLicenseFailed = 26001,
        // ClientConfig is missing or corrupt!<0x0D><0x0A>Please repeat the installation.
        ClientConfigMissingOrCorrupt = 26002,
        // No Server configured and determination of DB server is not possible without access the pdb-file
        ServerNameNotFound = 26007,
        ScoutPlusOverStdWithHigherSPVersionBlock = 26008,
        DetermineDBNotPossible = 26009,
    }
}

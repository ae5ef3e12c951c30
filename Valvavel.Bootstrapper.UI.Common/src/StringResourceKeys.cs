namespace Valvavel.Bootstrapper.UI.Common
{
    /// <summary>
    /// Keys of the string resources (content.xml) that the pages look up by name.
    /// </summary>
    public static class StringResourceKeys
    {
        public const string InstallationsHinweise = "InstallationsHinweise";
        public const string WelcomeHeader = "WelcomeHeader";
        public const string InstallModeHeader = "InstallModeHeader";
        public const string Remark = "Remark";
        public const string MultiplaceDisabledTooltip = "MultiplaceDisabledTooltip";
        /// <summary>Placeholder name in texts, written %Servername%.</summary>
        public const string Servername = "Servername";
    }
}

namespace Valvavel.Bootstrapper.Engine
{
    /// <summary>
    /// The bundle's tag (Burn's WixBundleTag, the Tag of the manifest's Registration), naming the
    /// edition or the kind of setup the bundle is. The member names are the tag texts.
    /// </summary>
    public enum BundleTag
    {
        Standard,
        Professional,
        ProfessionalPlus,
        Express,
        Viewer,
        DemoViewer,
        DemoKireno,
        Client,
        Server,
        ServerClient,
        ServerDemo,
        ServerClientDemo,
        BestellAssistent,
        TreeEdit,
        StdLayoutUpdate,
        ZfaConnect,
        ZfaAbsPur,
        ZfaAbsPurTaxLib,
        QM_PROF,
        QM_ESSENTIAL,
        SESAM_QZ,
        Upgrade,
        Upgradecheck,
        Svnupdate,
        Repair,
        Uninstall
    }
}

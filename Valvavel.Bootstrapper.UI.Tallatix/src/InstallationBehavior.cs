/*
 * Defines a plain enum with no explicit values, so each member's number is its zero-based position
 * and inserting or reordering members changes those numbers.
 */
using System.Diagnostics.CodeAnalysis;

using Valvavel.Bootstrapper.Engine;

namespace Valvavel.Bootstrapper.UI.Common
{
    public enum InstallationBehavior
    {
        /// <summary>
        /// None is 0, the value of any unassigned field of this type.
        /// </summary>
        None,

        /// <summary>
        /// Silences only the CA1704 spelling rule for this name during code analysis.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Erstversion")]
        Erstversion,

        Update,
        
        AddOrUpgrade,
        
        LineUpgrade,

        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Erstversion")]
        ErstversionWithData,

        MinorUpdate,

        MajorUpdate,

        Install,

        Modify,

        Repair,

        Uninstall,

        Download,

        Upgrade,

        UpgradeDefaultPath,

        ReinstallDefaultPath,

        UpdateFromBootstrapper,

        UpdateFromParallelSetup,

        UpdateInSameLocation,

        NoInstallation,

        Client,

        Single,

        NTWServer,

        Cascade,

        InstallInstance,

        /// <summary>
        /// Last member, value 25 by position.
        /// </summary>
        InstallationLevelChange
    }
}

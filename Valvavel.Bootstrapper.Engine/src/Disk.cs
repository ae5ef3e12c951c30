/*
 * Estimates the disk space a bundle needs and compares it with the free space on the drives
 * involved, returning a DiskSpaceResult for each check. Every package the engine does not report
 * as Present or Obsolete counts toward the sizes. Its installed size goes to the install, data or
 * system drive depending on its install arguments or MSI INSTALLDIR property, while download sizes
 * count toward the system drive. The checks scale every requirement by a 1.4 buffer before
 * comparing it. Both public checks report IsValid false, without checking, when the burn manifest
 * has no exe and no msi packages.
 */
using Valvavel.Bootstrapper.Engine.BurnModel;
using System;
using System.IO;
using System.Linq;
using DriveInfo = System.IO.DriveInfo;

namespace Valvavel.Bootstrapper.Engine
{
    public class Disk
    {
        #region Fields

        private readonly InstallationEngine _installationEngine;

        /// <summary>
        /// Multiplier applied to each computed requirement before it is compared with free space,
        /// so 500,000,000 bytes becomes 700,000,000.
        /// </summary>
        private double _bufferSize = 1.4;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// The engine supplies the manifests and package states. They are read each time a check
        /// runs, so results reflect the states current at the call.
        /// </summary>
        public Disk(InstallationEngine installationEngine)
        {
            _installationEngine = installationEngine;
        }

        #endregion Constructor

        #region Struct

        /// <summary>
        /// IsValid false means the check could not be carried out. InitDiskSpaceResult starts every
        /// Enough flag at true, every Required size at -1 (not computed) and every drive type at
        /// Unknown, so any field a check does not touch keeps that value.
        /// </summary>
        public struct DiskSpaceResult
        {
            public bool IsValid;
            public bool EnoughInstallSpace;
            public long RequiredInstallSpace;
            public DriveType DriveTypeForInstall;

            public bool EnoughDataSpace;
            public long RequiredDataSpace;
            public DriveType DriveTypeForData;

            public bool EnoughSystemSpace;
            public long RequiredSystemSpace;
            public DriveType DriveTypeForSystem;

            public bool EnoughDownloadSpace;
            public long RequiredDownloadSpace;
            public DriveType DriveTypeForDownload;
        }

        #endregion Struct

        #region Functions

        /// <summary>
        /// Determines if there is enough space for the download
        /// </summary>
        /// <param name="path">Path of the download</param>
        /// <returns>A <see cref="DiskSpaceResult"/> instance containing the information</returns>
        public DiskSpaceResult IsEnoughSpaceForDownload(string path)
        {
            DiskSpaceResult result = InitDiskSpaceResult();
            try
            {
                // A non-null manifest whose chain has neither exe nor msi packages makes the size
                // check meaningless. The method then returns IsValid false, and
                // EnoughDownloadSpace is still true.
                if (_installationEngine.BurnManifest != null && !_installationEngine.BurnManifest.Chain.ExePackages.Any() && !_installationEngine.BurnManifest.Chain.MsiPackages.Any())
                {
                    // no exe and no msi packages => zero file is not correct
                    string invalidString = string.Empty;
                    if (_installationEngine.BurnManifest == null)
                        invalidString += "Burn manifest is null. ";
                    else
                    {
                        if (!_installationEngine.BurnManifest.Chain.ExePackages.Any())
                            invalidString += "No exe packeches in chain. ";
                        if (!_installationEngine.BurnManifest.Chain.MsiPackages.Any())
                            invalidString += "No msi packeches in chain. ";
                    }

                    InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "The Zero file does not contain any information (" + invalidString + "). The disk space check for download size will be skipped.");
                    result.IsValid = false;
                    return result;
                }

                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Checking required disk space for downloads in path '" + path + "'");

                // Sum of the download sizes, using the package size where no download size is
                // given, scaled by the buffer. The cast truncates, so 1,000,001 × 1.4 =
                // 1,400,001.4 becomes 1,400,001.
                result.RequiredDownloadSpace = (long)(GetRequiredDownloadSize() * _bufferSize);
                DirectoryInfo rootDirectory = new DirectoryInfo(Path.GetPathRoot(path));

                // The drive is matched by its root directory name, such as "C:\" for
                // "C:\Temp\setup". A path whose root matches no listed drive leaves driveInfo
                // null.
                DriveInfo driveInfo = DriveInfo.GetDrives().FirstOrDefault(info => info.RootDirectory.Name.Equals(rootDirectory.Name, StringComparison.OrdinalIgnoreCase));

                if (driveInfo == null)
                {
                    InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Can't get drive information to determine free space for download");
                    result.IsValid = false;
                    return result;
                }
                result.DriveTypeForDownload = driveInfo.DriveType;

                // TotalFreeSpace is all free space on the volume, not reduced by per-user quotas,
                // unlike the AvailableFreeSpace used in the per-drive check.
                if (result.RequiredDownloadSpace > driveInfo.TotalFreeSpace)
                {
                    result.EnoughDownloadSpace = false;
                    // Only the download flag changes. IsValid stays true because the check did
                    // run.
                    return result;
                }

                result.EnoughDownloadSpace = true;
                return result;
            }
            catch (Exception e)
            {
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, e.ToString());
                result.IsValid = false;
                return result;
            }
        }

        /// <summary>
        /// Determines if there is enough space for the installation and datapath on the correct drives
        /// </summary>
        /// <param name="installPath">Path of the installation</param>
        /// <param name="dataPath">Path of the datadir, if none is provided, the systemdrive is checked</param>
        /// <returns>A <see cref="DiskSpaceResult"/> instance containing the information</returns>
        public DiskSpaceResult IsEnoughSpaceForInstallationAndData(string installPath, string dataPath)
        {
            DiskSpaceResult result = InitDiskSpaceResult();
            try
            {
                // Same empty-chain test as the download check. MSP packages found in the chain are
                // only logged and do not make the manifest count as valid.
                if (_installationEngine.BurnManifest != null && !_installationEngine.BurnManifest.Chain.ExePackages.Any() && !_installationEngine.BurnManifest.Chain.MsiPackages.Any())
                {
                    // no exe and no msi packages => zero file is not correct
                    string invalidString = string.Empty;
                    if (_installationEngine.BurnManifest == null)
                        invalidString += "Burn manifest is null. ";
                    else
                    {
                        if (!_installationEngine.BurnManifest.Chain.ExePackages.Any())
                            invalidString += "No exe packeches in chain. ";
                        if (!_installationEngine.BurnManifest.Chain.MsiPackages.Any())
                            invalidString += "No msi packeches in chain. ";
                        if (_installationEngine.BurnManifest.Chain.MspPackages.Any())
                            InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "MSP packeges found");
                    }

                    InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "The Zero file does not contain any information (" + invalidString + "). The disk space check for installation size will be skipped.");
                    result.IsValid = false;
                    return result;
                }

                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Checking if there's enough disk space. Installpath: '" + installPath + "', datapath: '" + dataPath + "'");

                // Only roots are compared, so C:\Program Files\App and C:\Data\App both reduce to
                // C:\ and count as the same drive.
                string systemDrive = Path.GetPathRoot(Environment.SystemDirectory).ToUpperInvariant();
                string dataDrive = Path.GetPathRoot(dataPath);
                string installDrive = Path.GetPathRoot(installPath);

                // The single system-drive check is used when neither path yields a root, or when
                // both roots equal the system root ignoring case. If only one path is on the
                // system drive, or only one root is missing, the per-drive check runs instead.
                if ((string.IsNullOrWhiteSpace(dataDrive) && string.IsNullOrWhiteSpace(installDrive)) ||
                ((string.Equals(systemDrive, installDrive, StringComparison.OrdinalIgnoreCase)) && (string.Equals(systemDrive, dataDrive, StringComparison.OrdinalIgnoreCase))))
                {
                    // system drive is used for everything
                    InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Install path and data path are " + (string.IsNullOrWhiteSpace(dataPath) ? "not provided. Using" : "identical to") + " the system drive");

                    // One check of the total requirement against the system drive fills both the
                    // system and install fields. The data fields keep their defaults, and the
                    // drive type is set to Fixed without querying the drive.
                    result.EnoughSystemSpace = result.EnoughInstallSpace = CheckRequiredSizeForSystemDrive(out long size);
                    result.RequiredSystemSpace = result.RequiredInstallSpace = size;
                    result.DriveTypeForInstall = result.DriveTypeForSystem = DriveType.Fixed;
                }
                else
                {
                    // either install path or data path is not on the system drive
                    InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Install path and/or data path do not match the system drive");

                    // The result is replaced whole, so IsValid and every other field come from the
                    // per-drive check.
                    result = CheckRequiredSizeForOtherDrives(installDrive, dataDrive);
                }

                return result;
            }
            catch (Exception e)
            {
                // Any exception, such as one from a drive query, gives IsValid false along with
                // whatever fields were filled before it.
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, e.ToString());
                result.IsValid = false;
                return result;
            }
        }

        /// <summary>
        /// Initializes the DiskSpaceResult
        /// </summary>
        /// <returns>An instance of a DiskSpaceResult</returns>
        private DiskSpaceResult InitDiskSpaceResult()
        {
            return new DiskSpaceResult()
            {
                IsValid = true,
                EnoughDataSpace = true,
                EnoughInstallSpace = true,
                EnoughSystemSpace = true,
                EnoughDownloadSpace = true,
                RequiredDataSpace = -1,
                RequiredInstallSpace = -1,
                RequiredSystemSpace = -1,
                RequiredDownloadSpace = -1,
                DriveTypeForInstall = DriveType.Unknown,
                DriveTypeForData = DriveType.Unknown,
                DriveTypeForSystem = DriveType.Unknown,
                DriveTypeForDownload = DriveType.Unknown
            };
        }

        /// <summary>
        /// Checks the required size of the installation, data and system drive in case, that at least two paths point to a In non-system drive
        /// </summary>
        /// <param name="installDrive">Drive of the install path</param>
        /// <param name="dataDrive">Drive of the data path</param>
        /// <returns>A <see cref="DiskSpaceResult"/> with the information</returns>
        private DiskSpaceResult CheckRequiredSizeForOtherDrives(string installDrive, string dataDrive)
        {
            // Starts from the defaults, so a drive that cannot be found leaves its Enough flag
            // true and its size at -1 unless a branch below sets them.
            DiskSpaceResult result = InitDiskSpaceResult();
            // installDir, systemdir and datadir are not identical
            // check size for systemdir, if in nonsystem loc calculate additional size

            GetRequiredDrivesSizes(out long dataDriveRequiredSize, out long systemDriveRequiredSize, out long installDriveRequiredSize);

            // Each share is scaled separately, so a sum built below equals the buffered sum. For
            // example, 100 and 200 become 140 and 280, 420 together.
            installDriveRequiredSize = (long)(installDriveRequiredSize * _bufferSize);
            systemDriveRequiredSize = (long)(systemDriveRequiredSize * _bufferSize);
            dataDriveRequiredSize = (long)(dataDriveRequiredSize * _bufferSize);


            // Drives are looked up by root name, ignoring case. A root that matches no drive, such
            // as an empty one, gives null.
            DriveInfo systemDrive = DriveInfo.GetDrives().FirstOrDefault(info => info.Name.Equals(Path.GetPathRoot(Environment.SystemDirectory), StringComparison.OrdinalIgnoreCase));
            DriveInfo installingDrive = DriveInfo.GetDrives().FirstOrDefault(info => info.Name.Equals(installDrive, StringComparison.OrdinalIgnoreCase));
            DriveInfo dataDirDrive = DriveInfo.GetDrives().FirstOrDefault(info => info.Name.Equals(dataDrive, StringComparison.OrdinalIgnoreCase));

            if (systemDrive == null)
            {
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Can't get system drive information to determine free space.");
            }
            if (installingDrive == null)
            {
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Can't get install drive information to determine free space. (Path: '" + installDrive + "')");
            }
            if (dataDirDrive == null)
            {
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Can't get data drive information to determine free space. (Path: '" + dataDrive + "')");
            }

            // Drives count as shared when their roots match, not their volume labels.
            if (installingDrive != null && dataDirDrive != null)
            {
                // each drive on its own unless found to be shared below
                result.RequiredDataSpace = dataDriveRequiredSize;
                result.RequiredInstallSpace = installDriveRequiredSize;
                result.RequiredSystemSpace = systemDriveRequiredSize;

                if (installingDrive.Name.Equals(dataDirDrive.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // datadir and installdir on the same drive
                    if (systemDrive != null && installingDrive.Name.Equals(systemDrive.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // all three on the same drive
                        InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Install drive, data drive and system drive are identical");
                        // With all three on one drive, each Required field holds the full sum, for
                        // example 140 + 280 + 70 = 490.
                        result.RequiredDataSpace = result.RequiredInstallSpace = result.RequiredSystemSpace = dataDriveRequiredSize + installDriveRequiredSize + systemDriveRequiredSize;
                        result.EnoughDataSpace = result.EnoughInstallSpace = result.EnoughSystemSpace = systemDrive.TotalFreeSpace > systemDriveRequiredSize;
                    }
                    else
                    {
                        // datadir and installdir on the same
                        InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Install drive and data drive are identical");
                        // Install and data share one drive and both get the sum, for example 280 +
                        // 140 = 420. The system drive keeps its own requirement.
                        result.RequiredDataSpace = result.RequiredInstallSpace = dataDriveRequiredSize + installDriveRequiredSize;
                        result.RequiredSystemSpace = systemDriveRequiredSize;
                    }
                }
                else if (systemDrive != null)
                {
                    // Install and data are on different drives here, so at most one of the two
                    // checks below can match the system drive.
                    if (installingDrive.Name.Equals(systemDrive.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // installdir and systemdir on the same drive
                        InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Install drive and system drive are identical");
                        // The install share is folded into the system share, for example 70 + 280
                        // = 350, which is then required on that drive for both fields.
                        systemDriveRequiredSize = systemDriveRequiredSize + installDriveRequiredSize;
                        result.RequiredSystemSpace = result.RequiredInstallSpace = systemDriveRequiredSize;
                        result.RequiredDataSpace = dataDriveRequiredSize;
                    }
                    if (dataDirDrive.Name.Equals(systemDrive.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // datadir and systemdir on the same drive
                        InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Data drive and system drive are identical");
                        // The data share is folded into the system share in the same way, for
                        // example 70 + 140 = 210.
                        systemDriveRequiredSize = systemDriveRequiredSize + dataDriveRequiredSize;
                        result.RequiredSystemSpace = result.RequiredDataSpace = systemDriveRequiredSize;
                        result.RequiredInstallSpace = installDriveRequiredSize;
                    }
                }

                // Each stored requirement is compared with the drive's AvailableFreeSpace, which
                // respects per-user quotas. The test is strict, so a requirement equal to the free
                // space counts as not enough.
                result.EnoughDataSpace = result.RequiredDataSpace < dataDirDrive.AvailableFreeSpace;
                result.DriveTypeForData = dataDirDrive.DriveType;

                result.EnoughInstallSpace = result.RequiredInstallSpace < installingDrive.AvailableFreeSpace;
                result.DriveTypeForInstall = installingDrive.DriveType;

                // Without system drive information, the system fields keep their defaults: enough
                // is true and the size is -1.
                if (systemDrive != null)
                {
                    result.EnoughSystemSpace = result.RequiredSystemSpace < systemDrive.AvailableFreeSpace;
                    result.DriveTypeForSystem = systemDrive.DriveType;
                }

                return result;
            }

            // When the install or data drive is unknown, the system drive need is checked, plus the
            // need of a known install drive, and the outcome is put into EnoughInstallSpace.
            if (systemDrive != null)
            {
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Check required size for system drive");

                // This fallback does not check the data requirement, and EnoughSystemSpace keeps
                // its default of true.
                result.RequiredSystemSpace = systemDriveRequiredSize;
                result.EnoughInstallSpace = result.RequiredSystemSpace < systemDrive.AvailableFreeSpace;
                result.DriveTypeForSystem = systemDrive.DriveType;

                // When the install drive is another known drive, both the system test and the
                // install test must pass. For example, needing 280 with 500 free on the install
                // drive keeps the flag true only if the system test also passed.
                if (installingDrive != null && !installingDrive.Name.Equals(systemDrive.Name, StringComparison.OrdinalIgnoreCase))
                {
                    result.RequiredInstallSpace = installDriveRequiredSize;
                    result.EnoughInstallSpace = result.EnoughInstallSpace && installDriveRequiredSize < installingDrive.AvailableFreeSpace;
                    result.DriveTypeForInstall = installingDrive.DriveType;
                }
                else if (installingDrive != null)
                {
                    // install drive is the system drive: both needs add up on it
                    result.RequiredSystemSpace = result.RequiredInstallSpace = systemDriveRequiredSize + installDriveRequiredSize;
                    // The summed need replaces the earlier system-only test, for example 70 + 280
                    // = 350 must be below the system drive's available space.
                    result.EnoughInstallSpace = result.RequiredSystemSpace < systemDrive.AvailableFreeSpace;
                }

                return result;
            }

            // No system drive was found and the install or data drive is missing, so nothing can
            // be checked and the result is marked invalid.
            result.IsValid = false;
            return result;
        }

        /// <summary>
        /// Calculates the drivesizes used by each manifest package depending on the install argument property
        /// </summary>
        /// <param name="dataDriveRequiredSize">Size required for the datadir out parameter</param>
        /// <param name="systemDriveRequiredSize">Size required for the systemdir out parameter</param>
        /// <param name="installDriveRequiredSize">Size required for the installdir out parameter</param>
        public void GetRequiredDrivesSizes(out long dataDriveRequiredSize, out long systemDriveRequiredSize, out long installDriveRequiredSize)
        {
            // These are unbuffered byte counts; the callers apply the buffer.
            systemDriveRequiredSize = dataDriveRequiredSize = installDriveRequiredSize = 0;

            foreach (ManifestPackage package in GetPackagesIncludedInSizeCalculation())
            {
                // A Cached package adds no download or package size, but its installed size still
                // counts. For example, installed 100 and download 50 adds 100 and 0.
                bool alreadyInstalled = _installationEngine.PackageStates.ContainsKey(package.Id) && _installationEngine.PackageStates[package.Id] == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Cached;

                long downloadSize = alreadyInstalled ? 0 : package.DownloadSize;
                long packageSize = alreadyInstalled ? 0 : package.PackageSize;

                // A package whose id contains "_netsetup" in any case puts its installed size on
                // the data drive and its download on the system drive, and it skips the exe and
                // msi matching.
                if (package.Id.ToUpperInvariant().Contains("_netsetup".ToUpperInvariant()))
                {
                    dataDriveRequiredSize += package.InstalledSize;
                    systemDriveRequiredSize += downloadSize;
                    continue;
                }

                // Exe packages are matched by id, ignoring case. The argument
                // INSTALLDIR=[INSTALLDIR] sends the installed size to the install drive and
                // INSTALLDIR=[LX_DATADIR] sends it to the data drive. Anything else puts installed
                // size plus package size on the system drive.
                foreach (Package exePackage in _installationEngine.BurnManifest.Chain.ExePackages)
                {
                    if (exePackage.Id.ToUpperInvariant().Equals(package.Id.ToUpperInvariant()))
                    {
                        if (exePackage.InstallArguments.ToUpperInvariant().Contains("INSTALLDIR=[INSTALLDIR]"))
                        {
                            installDriveRequiredSize += package.InstalledSize;
                            systemDriveRequiredSize += downloadSize;
                        }
                        else if (exePackage.InstallArguments.ToUpperInvariant().Contains("INSTALLDIR=[LX_DATADIR]"))
                        {
                            dataDriveRequiredSize += package.InstalledSize;
                            systemDriveRequiredSize += downloadSize;
                        }
                        else
                        {
                            systemDriveRequiredSize += package.InstalledSize + packageSize;
                        }
                    }
                }

                // Only the first MSI property whose id contains INSTALLDIR decides, by its value,
                // with INSTALLDIR tested before LX_DATADIR. Without such a property, the package
                // adds nothing. A package that matches no exe or msi in the chain also adds
                // nothing.
                foreach (Package msiPackage in _installationEngine.BurnManifest.Chain.MsiPackages)
                {
                    if (msiPackage.Id.ToUpperInvariant().Equals(package.Id.ToUpperInvariant()))
                    {
                        MsiProperty installDirProperty = msiPackage.MsiProperties.FirstOrDefault(property => property.Id.ToUpperInvariant().Contains("INSTALLDIR"));
                        if (installDirProperty != null)
                        {
                            if (installDirProperty.Value.ToUpperInvariant().Contains("INSTALLDIR"))
                            {
                                installDriveRequiredSize += package.InstalledSize;
                                systemDriveRequiredSize += downloadSize;
                            }
                            else if (installDirProperty.Value.ToUpperInvariant().Contains("LX_DATADIR"))
                            {
                                dataDriveRequiredSize += package.InstalledSize;
                                systemDriveRequiredSize += downloadSize;
                            }
                            else
                            {
                                systemDriveRequiredSize += package.InstalledSize + packageSize;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the required size on the system driver us case that installdir, datadir and systemdir are not set or all on the system drive
        /// </summary>
        /// <param name="requiredSize">The required size</param>
        /// <returns>True if the check passes. False if not.</returns>
        private bool CheckRequiredSizeForSystemDrive(out long requiredSize)
        {
            // Every included package counts in full against the system drive, with no split by
            // INSTALLDIR, and the sum is buffered, so 1,000 bytes gives 1,400.
            requiredSize = GetRequiredSystemDriveSize();
            requiredSize = (long)(requiredSize * _bufferSize);

            // Unlike the other lookups, this name match uses plain ordinal equality, so the letter
            // case must match the system root exactly.
            DriveInfo driveInfo = DriveInfo.GetDrives().FirstOrDefault(info => info.Name.Equals(Path.GetPathRoot(Environment.SystemDirectory)));

            if (driveInfo != null)
            {
                // TotalFreeSpace ignores per-user quotas. The test is strict, so equal sizes fail.
                return requiredSize < driveInfo.TotalFreeSpace;
            }

            InstallationEngine.BootstrapperApplication.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "We have no information about the drive that the user selected");
            // An unknown system drive is reported as not enough space rather than as invalid.
            return false;
        }

        /// <summary>
        /// Gets the required system drive size
        /// </summary>
        /// <returns>The required size in byte</returns>
        private long GetRequiredSystemDriveSize()
        {
            // For each package, the installed size plus the download size, or plus the package
            // size when the download size is zero or less. For example, 200 installed with
            // download 0 and package 80 gives 280.
            return GetPackagesIncludedInSizeCalculation().Sum(package => package.InstalledSize + (package.DownloadSize > 0 ? package.DownloadSize : package.PackageSize));
        }

        /// <summary>
        /// Gets the required download size by each manifest package
        /// </summary>
        /// <returns>The required space for download</returns>
        private long GetRequiredDownloadSize()
        {
            // Same download-or-package choice as the system-drive sum but without the installed
            // size, so download 0 and package 80 gives 80.
            return GetPackagesIncludedInSizeCalculation().Sum(package => package.DownloadSize > 0 ? package.DownloadSize : package.PackageSize);
        }

        /// <summary>
        /// Gets packages included in size check
        /// </summary>
        /// <returns>IEnumerable of ManifestPackages</returns>
        private System.Collections.Generic.IEnumerable<ManifestPackage> GetPackagesIncludedInSizeCalculation()
        {
            // Uses the engine manifest's package list, not the burn chain, filtered by
            // IsPackageIncludedInSizeCalculation.
            return _installationEngine.Manifest.Packages.Where(IsPackageIncludedInSizeCalculation);
        }

        /// <summary>
        /// Is the package included in size check
        /// </summary>
        /// <param name="package">The current package</param>
        /// <returns>True if the given package is included into the size check. False if not.</returns>
        private bool IsPackageIncludedInSizeCalculation(ManifestPackage package)
        {
            // Packages with no reported state are counted. Of those with a state, only Obsolete
            // and Present are left out, so any other state, such as Cached, is counted.
            if (!_installationEngine.PackageStates.ContainsKey(package.Id))
            {
                return true;
            }
            Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState _currentState = _installationEngine.PackageStates[package.Id];
            if (_currentState == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Obsolete || _currentState == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present)
            {
                return false;
            }
            return true;
        }
        #endregion Functions
    }
}

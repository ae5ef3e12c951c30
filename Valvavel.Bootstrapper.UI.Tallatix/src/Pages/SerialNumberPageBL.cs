/*
 * Collects the static steps that find and check a serial number and write it into Settings. One
 * path tries update 2.0 detection on a license path. If that finds a serial, the serial is stored
 * and saved to the fairuse file through LxFairuse.FairuseWriter. Otherwise it falls back to
 * reading the fairuse files with LxFairuse.FairuseReader and letting LicenseHandler pick a serial.
 * Most reads and writes are wrapped so that an exception is logged and the caller gets a default
 * result, letting the installation continue. Further helpers check a serial already held in
 * Settings and read the update guarantee end date.
 */
using System;
using System.IO;
using System.Windows;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    public class SerialNumberPageBL
    {
        internal static NewSerialNumberDetectionResult GetSerialFromNewFairuse(Settings settings)
        {
            // Created before the try, so this default object is what returns when any read step
            // throws.
            NewSerialNumberDetectionResult newFairuseSerialResult = new NewSerialNumberDetectionResult();
            try
            {
                // Reads the files for the data path and variable year, and hands them to
                // LicenseHandler to decide whether a serial is present.
                var reader = new LxFairuse.FairuseReader();
                var newFairuseLicenseFiles = reader.Read(settings.DataPath, settings.VariableYear);
                newFairuseSerialResult = LicenseHandler.DetectNewFairuseFiles
                    (newFairuseLicenseFiles);
            }
            catch (FileNotFoundException error)
            {
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "New Fairuse not found: " + error);
            }
            catch (DirectoryNotFoundException directoryError)
            {
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Directory of new Fairuse not found: " + directoryError);
            }
            catch (Exception error)
            {
                // All other failures are logged with the full exception text and swallowed.
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Problems while reading new Fairuse.");
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, error.ToString());
            }

            return newFairuseSerialResult;
        }

        internal static void ExecuteUpdate20(string licensePath, Settings settings)
        {
            // Detection failures are caught inside GetUpdate20SerialNumber, so this call does not
            // throw from the detection step.
            NewSerialNumberDetectionResult update20Result = GetUpdate20SerialNumber(licensePath);
            if (update20Result.NewSerialNumberFound)
            {
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "The serial number is valid.");
                // The serial is stored both as the current serial and in the update 2.0 fields,
                // which the fairuse write below reads.
                settings.SetSerial(update20Result.SerialNumber);
                settings.Update20SerialNumber = update20Result.SerialNumber;
                settings.Update20IsExecuted = update20Result.NewSerialNumberFound;
                settings.Update20MaterialNumber = update20Result.MaterialNumber;

                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Update 2.1 detected - will save serial after installation");

                try
                {
                    // A write failure is logged and does not undo the serial already placed in
                    // Settings.
                    LxFairuse.FairuseWriter fairuseWriter = new LxFairuse.FairuseWriter();
                    fairuseWriter.Write(settings.DataPath, settings.VariableYear, settings.Update20SerialNumber, settings.WixBundleShortVersion, settings.WixBundleName);
                }
                catch (Exception error)
                {
                    InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Error while writing fairuse xml file after update 2.0. Continue with the installation.");
                    InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, error.ToString());
                }
            }
            else
            {
                // When update 2.0 finds nothing, the fairuse files are read instead, and the
                // method ends without reaching the write below.
                ExecuteNewFairuseRead(settings);
                return;
            }
            // Reached only on the found path, because the else branch returns; a failure here is
            // logged and the installation goes on.
            try
            {
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Update 2.0 executed. Save serial number in fairuse xml file.");

                LxFairuse.FairuseWriter fairuseWriter = new LxFairuse.FairuseWriter();

                fairuseWriter.Write(settings.DataPath, settings.VariableYear, settings.Update20SerialNumber, settings.WixBundleShortVersion, settings.WixBundleName);
            }
            catch (Exception error)
            {
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Error while writing fairuse xml file after update 2.0. Continue with the installation.");
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, error.ToString());
            }
        }
        internal static void ExecuteNewFairuseRead(Settings settings)
        {
            InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Read FairuseXmlFile...");
            // Errors are handled inside GetSerialFromNewFairuse, so a missing or unreadable file
            // arrives here as a result without a serial.
            NewSerialNumberDetectionResult newFairuseResult = GetSerialFromNewFairuse(settings);

            if (newFairuseResult.NewSerialNumberFound)
            {
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Serial found in FairuseXmlFile.");
                // Settings change only when a serial is found; otherwise they are left untouched.
                settings.SetSerial(newFairuseResult.SerialNumber);
                settings.NewFairuseSerialNumber = newFairuseResult.SerialNumber;
            }
            else
            {
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Serial not found in FairuseXmlFile.");
            }
        }

        private static NewSerialNumberDetectionResult GetUpdate20SerialNumber(string licensePath)
        {
            // This default result is returned if detection throws.
            NewSerialNumberDetectionResult update20Result = new NewSerialNumberDetectionResult();

            try
            {
                // Any exception from detection is logged and swallowed, so callers never see it.
                update20Result = LicenseHandler.DetectUpdate20(licensePath);
            }
            catch (Exception error)
            {
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Update 20 does not succeed.");
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, error.ToString());
            }

            return update20Result;
        }

        internal static bool IsValidSerialInSettings(Settings settings)
        {
            string insertedSerialNumber = settings.GetSerial();

            // A null or empty serial returns false without calling the validator.
            if (!string.IsNullOrEmpty(insertedSerialNumber))
            {
                InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Serial found in settings");

                // True is returned only when a non-empty serial also passes
                // LicenseHandler.IsLicenseValid; an invalid serial falls through to false.
                bool isLicenseValid = LicenseHandler.IsLicenseValid(insertedSerialNumber);
                
                if (isLicenseValid)
                {
                    InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "license is valid, page will not be shown");
                    return true;
                }
            }
            return false;
        }

        internal static DateTime GetUpdateGuaranteeEnddate(string licensePath)
        {
            string tallatixProductId = HelperClass.GetTallatixProductId();

            // The end time arrives as an object and is unboxed only when it really is a DateTime.
            object obj = LicenseHandler.GetUpdateGuaranteeEndTime(licensePath, tallatixProductId);
            // DateTime.MinValue is returned for a null result or any non-DateTime value, so it
            // serves as the "no date" result.
            DateTime result = DateTime.MinValue;
            if (obj is DateTime)
            {
                result = (DateTime)obj;
            }

            return result;
        }
    }
}

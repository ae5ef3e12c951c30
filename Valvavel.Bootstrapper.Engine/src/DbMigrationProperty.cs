/*
 * Reads a boolean DBMigration flag from a property store under the data path, and caches both the
 * setup result and the flag in static state. Initialize must run first. It opens a named store
 * instance and records in Init whether the store exists and holds the property.
 * IsDbMigrationActive then fetches that instance from the factory by the same name and caches the
 * parsed flag. Close releases the named instance but leaves both cached values as they are, so
 * later calls keep returning them.
 */
using Haufe.Components.PropertyStore;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.IO;

namespace Valvavel.Bootstrapper.Engine
{
    public static class DbMigrationProperty
    {
        private const string PropertyName = "DBMigration";

        private const string MigrationIsActiveValue = "true";

        private const string InstanceName = "DBMigrationInstance";

        private const string PropertyStoreSubPath = "PropertyStore";

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DbMigrationProperty"/> is initialized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if initialized; otherwise, <c>false</c>.
        /// </value>
        private static bool? Init { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [migration active].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [migration active]; otherwise, <c>false</c>.
        /// </value>
        private static bool? MigrationActive { get; set; }

        /// <summary>
        /// Initializes the specified data path.
        /// </summary>
        /// <param name="dataPath">The data path.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">DataPath not valid</exception>
        public static bool Initialize(string dataPath)
        {
            try
            {
                // Init is null until the first attempt. After that, every call returns the cached
                // outcome without touching the store again, including false from a failed attempt.
                if (Init != null)
                {
                    return (bool)Init;
                }

                if (string.IsNullOrWhiteSpace(dataPath))
                {
                    // This exception is caught below, logged and cached as false, so the caller
                    // gets false rather than an exception.
                    throw new ArgumentException("DataPath not valid. DataPath = " + dataPath);
                }

                // The store folder is <dataPath>\Daten\PropertyStore, so C:\Data gives
                // C:\Data\Daten\PropertyStore.
                var diagnoseFolder = System.IO.Path.Combine(dataPath, "Daten", PropertyStoreSubPath);
                if (!Directory.Exists(diagnoseFolder))
                {
                    InstallationEngine.Log(LogLevel.Standard, "PropertyStore not init since directory not found");
                    Init = false;
                    return (bool)Init;
                }
                // Any instance already open under this name is closed before a new one is bound to
                // the folder.
                PropertyStoreFactory.CloseInstance(InstanceName);
                var instance = PropertyStoreFactory.CreateInstance(InstanceName, diagnoseFolder);

                if (instance != null)
                {
                    // Success needs the DBMigration property to be present. A store without it is
                    // treated the same as a failed creation.
                    if (instance.GetProperty(PropertyName) != null)
                    {
                        InstallationEngine.Log(LogLevel.Standard, "PropertyStore successful initialized");
                        Init = true;
                        return (bool)Init;
                    }
                }

                InstallationEngine.Log(LogLevel.Standard, "Creating PropertyStore instance failed");
                Init = false;
                return (bool)Init;
            }
            catch (Exception e)
            {
                InstallationEngine.Log(LogLevel.Error, e.ToString());
                Init = false;
                return (bool)Init;
            }
        }

        /// <summary>
        /// Closes the property store database.
        /// </summary>
        public static void Close()
        {
            try
            {
                PropertyStoreFactory.CloseInstance(InstanceName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Determines whether [is database migration active].
        /// </summary>
        /// <returns></returns>
        public static bool? IsDbMigrationActive()
        {
            try
            {
                // Only an explicit false from Initialize stops here. When Init is still null, the
                // lookup below goes ahead.
                if (Init == false)
                {
                    return null;
                }

                if (MigrationActive != null)
                {
                    return MigrationActive;
                }

                var ps = PropertyStoreFactory.GetInstance(InstanceName);

                if (ps?.GetProperty(PropertyName) == null)
                {
                    return null;
                }

                // The flag is true only for the text "true" in any letter case, so "TRUE" gives
                // true and "yes" gives false. The result is cached, so later calls skip the store.
                MigrationActive = ps.GetProperty(PropertyName)?.GetValue()?.Value?.ToString()?.Equals(MigrationIsActiveValue, StringComparison.OrdinalIgnoreCase);
                InstallationEngine.Log(LogLevel.Standard, "DB Migration property says it's " + ((bool)MigrationActive ? "active" : "not active"));

                return MigrationActive;
            }
            catch (Exception e)
            {
                InstallationEngine.Log(LogLevel.Error, e.ToString());
                return null;
            }
        }
    }
}

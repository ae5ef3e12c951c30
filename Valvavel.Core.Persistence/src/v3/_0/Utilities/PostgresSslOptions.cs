/*
 * Finds a client certificate file (localclient.pfx) and key file (localclient.key) in a settings
 * directory and adds them, with a password, to a connection string. File paths are scanned at
 * construction and rescanned when building if either is still missing. Building throws
 * PersistenceException unless both files and a non-empty password are present.
 */
using System;
using System.Data.Common;
using System.IO;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Persistence;
using Logger = VALVAVEL.Core.Diagnostics.LoggingV4.Logger;

namespace VALVAVEL.Core.Persistence.v3._0.Utilities
{
    internal class PostgresSslOptions
    {
        private static readonly Logger ValvavelLogger = LogManager.GetCurrentClassLogger();
        private string _sslPassword;
        private string _settingPath;
        
        internal PostgresSslOptions(string settingsPath, string sslKey)
        {
            _settingPath = settingsPath;
            _sslPassword = sslKey;
            // Missing files are no error here; the properties stay null until a later scan finds
            // them.
            ScanFiles(settingsPath);
        }
        
        private void ScanFiles(string settingsPath)
        {
            // An exception, e.g. from a null settings path in Path.Combine, is logged and leaves
            // any earlier found paths in place.
            try
            {
                if (File.Exists(Path.Combine(settingsPath, "localclient.pfx")))
                {
                    LocalPfxFile = Path.Combine(settingsPath,  "localclient.pfx");
                }
                if (File.Exists(Path.Combine(settingsPath, "localclient.key")))
                {
                    KeyFile = Path.Combine(settingsPath,  "localclient.key");
                }
            }
            catch (Exception ex)
            {
                ValvavelLogger.Error(ex, "Error scanning SSL files in {0}: {1}", settingsPath, ex.Message);
            }
        }

        internal string LocalPfxFile { get; set; }
        internal string KeyFile { get; set; }
        
        internal string BuildConnectionString(DbConnectionStringBuilder connectionStringBuilder)
        {
            // Rescanning lets files that appear after construction be picked up without recreating
            // the options.
            if (string.IsNullOrEmpty(LocalPfxFile) || string.IsNullOrEmpty(KeyFile))
            {
                ScanFiles(_settingPath);
            }
            
            // All three entries are written together with overwrite-or-add semantics, or none is.
            if (!string.IsNullOrEmpty(LocalPfxFile) && !string.IsNullOrEmpty(KeyFile) && !string.IsNullOrEmpty(_sslPassword))
            {
                if (connectionStringBuilder.ContainsKey("SSL Certificate"))
                {
                    connectionStringBuilder["SSL Certificate"] = LocalPfxFile;
                }
                else
                {
                    connectionStringBuilder.Add("SSL Certificate", LocalPfxFile);
                }

                if (connectionStringBuilder.ContainsKey("SSL Password"))
                {
                    connectionStringBuilder["SSL Password"] = _sslPassword;
                }
                else
                {
                    connectionStringBuilder.Add("SSL Password", _sslPassword);
                }

                if (connectionStringBuilder.ContainsKey("SSL Key"))
                {
                    connectionStringBuilder["SSL Key"] = KeyFile;
                }
                else
                {
                    connectionStringBuilder.Add("SSL Key", KeyFile);
                }
                
            }
            else
            {
                // Distinguishes missing files from a missing password: with both files found, only
                // an empty password reaches the second throw.
                if (string.IsNullOrEmpty(LocalPfxFile) || string.IsNullOrEmpty(KeyFile))
                {
                    
                    throw new PersistenceException("Fehlende SSL-Zertifikate für die Db-Verbindung");
                }
                throw new PersistenceException("Falsche SSL-Optionen für die Db-Verbindung");
            }
    
            // PostgresOptions ignores this return value and reads the builder itself.
            return connectionStringBuilder.ConnectionString;
        }
    }
}

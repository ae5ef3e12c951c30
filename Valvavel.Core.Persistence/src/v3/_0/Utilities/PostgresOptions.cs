/*
 * Collects PostgreSQL connection settings from the Windows registry and from XML property-store
 * files under a data directory, then writes them into a connection string. The constructor
 * resolves everything once, in a fixed order. The data path comes first, because the port and host
 * lookups read files beneath it. The port comes next, because the IPv4 host search probes
 * candidate addresses on that port. The SSL options come last, from a settings directory.
 * BuildConnectionString later copies the resolved values into a DbConnectionStringBuilder,
 * overwriting keys already present. A static last-reachable IPv4 address is shared across
 * instances so later host lookups can skip probing.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Persistence;
using Microsoft.Win32;
using LogManager = VALVAVEL.Core.Diagnostics.LoggingV4.LogManager;
using Logger = VALVAVEL.Core.Diagnostics.LoggingV4.Logger;

namespace VALVAVEL.Core.Persistence.v3._0.Utilities
{
    /// <summary>
    /// Instances can only be created inside the assembly through the internal constructor. Several
    /// lookups are public static, so they can run without an instance.
    /// </summary>
    public class PostgresOptions
    {
        /// <summary>
        /// Returned when the ODBC data-source key has no Port value or the registry cannot be read;
        /// 5432 is PostgreSQL's standard port.
        /// </summary>
        private const string DefaultPostgresPort = "5432";
        private const string DefaultPostgresHost = "localhost";
        /// <summary>
        /// Fallback for both ClientEncoding and Encoding when the registry has no value for them.
        /// </summary>
        private const string DefaultEncoding = "windows-1252";
        private static readonly Logger ValvavelLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set once by the constructor. GetDataPath throws when the data directory cannot be found,
        /// so construction fails instead of continuing without it.
        /// </summary>
        private string _dataPath;
        /// <summary>
        /// Static, so shared by all instances: the most recent address whose port answered a probe.
        /// GetIpFromPropertyStore returns it first, and IsPortOpen overwrites it on each successful
        /// connect.
        /// </summary>
        private static string _lastOpenIpV4;

        internal PostgresOptions()
        {
            // Must run first because the port and host lookups read property-store files beneath
            // this path; a failure here throws out of the constructor.
            _dataPath = GetDataPath();
            ClearPools = GetClearPool();
            // The property-store file wins. Only when it yields null (missing, unreadable or
            // without the property) is the ODBC key consulted, and that lookup itself falls back
            // to 5432.
            Port = GetPortFromPropertyStore(_dataPath) ?? GetPostgresPortFromOdbcSettings();
            // If the property store yields no address, the ODBC Servername value is used, or
            // localhost as the last resort.
            Host = GetIpFromPropertyStore(_dataPath, Port) ?? GetPostgreHostFromOdbcSettings();
            // No fallback here: HostV6 stays null when its file is missing, and GetHostString then
            // uses only Host.
            HostV6 = GetIpV6FromPropertyStore(_dataPath);
            Pooling = GetPoolingSetting();
            CommitPrepared = GetCommitPreparedSetting();
            Enlist = GetEnlistSetting();
            ClientEncoding = GetClientEncoding();
            Encoding = GetEncoding();
            // The password is copied from the static value at this point, so a later
            // SetSslPassword call does not reach this instance. GetSettingsPath may create a
            // directory as a side effect.
            SslCertificate = new PostgresSslOptions(GetSettingsPath(), _sslPassword);
            Keepalive = GetKeepalive();
            ConnectionLifetime = GetConnectionLifetime();
            // Options starts empty; callers assign it through the public setter before building a
            // connection string if they need it.
            Options = null;
        }

        /// <summary>
        /// erzeugt den Connection-String mit den Postgres-Optionen
        /// </summary>
        internal string BuildConnectionString(string connectionString, string port)
        {
            // Parses the given string into key/value pairs, applies the settings through the
            // overload below and serialises the result. An input string the builder cannot parse
            // throws from the ConnectionString setter.
            var connectionStringBuilder = new DbConnectionStringBuilder() { ConnectionString = connectionString };
            BuildConnectionString(connectionStringBuilder, port);
            return connectionStringBuilder.ConnectionString;
        }
        
        /// <summary>
        /// Each setting follows the same pattern: overwrite the key if the builder already has it,
        /// otherwise add it. Host, Port, both encodings and ApplicationName are always written.
        /// Pooling, Enlist and Options are written only when non-empty. Keepalive and Connection
        /// Lifetime are written only when zero or more. The SSL step can throw
        /// PersistenceException.
        /// </summary>
        internal void BuildConnectionString(DbConnectionStringBuilder connectionStringBuilder, string port)
        {
            // A caller-supplied port takes precedence; passing null uses the port resolved in the
            // constructor.
            var effectivePort = port ?? Port;
            var allHosts = GetHostString();
            var pool = Pooling;
            var enlist = Enlist;
            var encoding = ClientEncoding;
            var clientencoding = Encoding;

            // An existing Server key is reused so no second host key is added. When both Server
            // and Host exist, only Server is replaced.
            if (connectionStringBuilder.ContainsKey("Server"))
            {
                connectionStringBuilder["Server"] = allHosts;
            }
            else if (connectionStringBuilder.ContainsKey("Host"))
            {
                connectionStringBuilder["Host"] = allHosts;
            }
            else
            {
                connectionStringBuilder.Add("Host", allHosts);
            }

            if (connectionStringBuilder.ContainsKey("Port"))
            {
                connectionStringBuilder["Port"] = effectivePort;
            }
            else
            {
                connectionStringBuilder.Add("Port", effectivePort);
            }

            // Pooling is null when the registry has no value and PoolingDefault was never set. In
            // that case any Pooling value already in the input string is left unchanged.
            if (!string.IsNullOrEmpty(pool))
            {
                if (connectionStringBuilder.ContainsKey("Pooling"))
                {
                    connectionStringBuilder["Pooling"] = pool;
                }
                else
                {
                    connectionStringBuilder.Add("Pooling", pool);
                }
            }
            if (!string.IsNullOrEmpty(enlist))
            {
                if (connectionStringBuilder.ContainsKey("Enlist"))
                {
                    connectionStringBuilder["Enlist"] = enlist;
                }
                else
                {
                    connectionStringBuilder.Add("Enlist", enlist);
                }
            }

            if (connectionStringBuilder.ContainsKey("ClientEncoding"))
            {
                connectionStringBuilder["ClientEncoding"] = encoding;
            }
            else
            {
                connectionStringBuilder.Add("Client Encoding", encoding);
            }

            if (connectionStringBuilder.ContainsKey("Encoding"))
            {
                connectionStringBuilder["Encoding"] = clientencoding;
            }
            else
            {
                connectionStringBuilder.Add("Encoding", clientencoding);
            }

            // Options is null after construction, so this block only acts after a caller has
            // assigned it.
            if (!string.IsNullOrEmpty(Options))
            {
                if (connectionStringBuilder.ContainsKey("Options"))
                {
                    connectionStringBuilder["Options"] = Options;
                }
                else
                {
                    connectionStringBuilder.Add("Options", Options);
                }
            }

            // Keepalive is 30 unless the registry gives another integer. A negative registry value
            // leaves any existing Keepalive key untouched.
            if (Keepalive >= 0)
            {
                if (connectionStringBuilder.ContainsKey("Keepalive"))
                {
                    connectionStringBuilder["Keepalive"] = Keepalive;
                }
                else
                {
                    connectionStringBuilder.Add("Keepalive", Keepalive);
                }
            }
            
            // The default of 0 still passes this check and is written; only a negative registry
            // value skips it.
            if (ConnectionLifetime >= 0)
            {
                if (connectionStringBuilder.ContainsKey("Connection Lifetime"))
                {
                    connectionStringBuilder["Connection Lifetime"] = ConnectionLifetime;
                }
                else
                {
                    connectionStringBuilder.Add("Connection Lifetime", ConnectionLifetime);
                }
            }

            // Runs after all other keys. It may rescan the settings directory, and it throws
            // PersistenceException when the certificate files or the password are missing, so the
            // whole build fails.
            SslCertificate.BuildConnectionString(connectionStringBuilder);
            // The indexer adds or replaces the key; for example, on a machine named WS01 the value
            // becomes npgsql_WS01.
            connectionStringBuilder["ApplicationName"] = $"npgsql_{Environment.MachineName}";
        }

        /// <summary>
        /// Static and settable from outside. GetPoolingSetting returns it when the registry has no
        /// pooling value, so it must be assigned before an instance is constructed to have any
        /// effect.
        /// </summary>
        public static string PoolingDefault { get; set; }

        /// <summary>
        /// True only when the registry value clearpool is "1". It is read in the constructor and
        /// not used by BuildConnectionString.
        /// </summary>
        public bool ClearPools { get; private set; }

        /// <summary>
        /// gibt den Port zurück
        /// </summary>
        public string Port { get; private set; }

        /// <summary>
        /// gibt den Host zurück
        /// </summary>
        public string Host { get; private set; }

        /// <summary>
        /// gibt den Host für IPV6 zurück
        /// </summary>
        public string HostV6 { get; private set; }

        /// <summary>
        /// gibt den Pooling "true"/"false" zurück oder null wenn in den Einstellungen nichts zu finden ist
        /// </summary>
        public string Pooling { get; private set; }

        /// <summary>
        /// Comes from the registry commit value, which is cached in a static string after a read
        /// that finds the key.
        /// </summary>
        public bool CommitPrepared { get; set; }

        /// <summary>
        /// "true" or "false" from the registry enlist value, or null when absent, so
        /// BuildConnectionString skips it.
        /// </summary>
        public string Enlist { get; private set; }

        /// <summary>
        /// Raw registry text, defaulting to windows-1252 when missing.
        /// </summary>
        public string ClientEncoding { get; private set; }

        public string Encoding { get; private set; }

        internal PostgresSslOptions SslCertificate { get; private set; }
        
        /// <summary>
        /// Integer from the registry keepalive value; it is 30 both when the value is absent and
        /// when it is not a valid integer.
        /// </summary>
        public int Keepalive { get; private set; }
        
        /// <summary>
        /// Integer from the registry connectionlifetime value; it is 0 when the value is absent or
        /// unparsable.
        /// </summary>
        public int ConnectionLifetime { get; private set; }

        /// <summary>
        /// The only connection option a caller can change after construction; it is written into
        /// the Options key when non-empty.
        /// </summary>
        public string Options { get; set; }

        /// <summary>
        /// Returns whichever host is non-empty, or both joined by a comma when both are set. When
        /// neither is set it returns Host as is, which may be null.
        /// </summary>
        public string GetHostString()
        {
            if (string.IsNullOrEmpty(HostV6))
            {
                return Host;
            }

            if (string.IsNullOrEmpty(Host))
            {
                return HostV6;
            }

            return $"{Host},{HostV6}";
        }
  
        /// <summary>
        /// Reads Port from the 32-bit view of the ODBC data-source registry key. A missing key, a
        /// missing value or a registry error all end at the warning and the 5432 default, so the
        /// constructor's ?? chain ends with a value.
        /// </summary>
        private static string GetPostgresPortFromOdbcSettings()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\ODBC\ODBC.INI\LXPostgreSQL"))
                {
                    if (key != null)
                    {
                        var port = key.GetValue("Port");
                        if (port != null)
                        {
                            return port.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ValvavelLogger.Error(ex, "Error accessing registry: {0}", ex.Message);
            }
            
            ValvavelLogger.Warn("Failed to get POSTGRES PORT use default");
            return DefaultPostgresPort;
        }

        /// <summary>
        /// Same lookup as the port method, but reading Servername and falling back to localhost. It
        /// is also called from GetIpFromPropertyStore as a probe candidate.
        /// </summary>
        private static string GetPostgreHostFromOdbcSettings()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\ODBC\ODBC.INI\LXPostgreSQL"))
                {
                    if (key != null)
                    {
                        var host = key.GetValue("Servername");
                        if (host != null)
                        {
                             return host.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ValvavelLogger.Error(ex, "Error accessing registry: {0}", ex.Message);
            }
            
            ValvavelLogger.Warn("Failed to get POSTGRES HOST use default");

            return DefaultPostgresHost;
            
        }
        
        /// <summary>
        /// Maps the registry pooling value to connection-string text. "1" becomes "true", any other
        /// present value (e.g. "0" or "yes") becomes "false", and a missing key, missing value or
        /// registry error returns PoolingDefault.
        /// </summary>
        private static string GetPoolingSetting()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Tallatix\PostgreSql"))
                {
                    if (key != null)
                    {
                        var pool = key.GetValue("pooling");
                        if (pool != null)
                        {
                            if (pool.ToString() == "1")
                            {
                                return "true";
                            }
                            else
                            {
                                return "false";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ValvavelLogger.Error(ex, "Error accessing registry: {0}", ex.Message);
            }
            
            ValvavelLogger.Info("No POSTGRES Pooling setting found use default");
            return PoolingDefault;            
        }

        /// <summary>
        /// Uses a static cache, so once a value is stored, later calls return it without touching
        /// the registry.
        /// </summary>
        private static bool GetCommitPreparedSetting()
        {
            try
            {
                if (_commitPreparedSettings != null)
                {
                    return _commitPreparedSettings == "true";
                }

                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Tallatix\PostgreSql"))
                {
                    if (key != null)
                    {
                        var pool = key.GetValue("commit");
                        if (pool != null)
                        {
                            if (pool.ToString() == "1")
                            {
                                _commitPreparedSettings = "true";
                                return true;
                            }
                            else
                            {
                                _commitPreparedSettings = "false";
                                return false;
                            }
                        }

                        // The key exists but has no commit value, so false is cached and later
                        // calls skip the registry. If the key itself is missing, nothing is cached
                        // and the next call tries again.
                        _commitPreparedSettings = "false";
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                ValvavelLogger.Error(ex, "Error accessing registry: {0}", ex.Message);
            }
            
            ValvavelLogger.Info("No POSTGRES commit prepared setting found use default");
            return false;
        }

        /// <summary>
        /// Same "1"-to-"true" mapping as pooling. It returns null when nothing is found, so
        /// BuildConnectionString leaves Enlist out.
        /// </summary>
        private static string GetEnlistSetting()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Tallatix\PostgreSql"))
                {
                    if (key != null)
                    {
                        var enlist = key.GetValue("enlist");
                        if (enlist != null)
                        {
                            if (enlist.ToString() == "1")
                            {
                                return "true";
                            }
                            else
                            {
                                return "false";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ValvavelLogger.Error(ex, "Error accessing registry: {0}", ex.Message);
            }
            
            ValvavelLogger.Info("No POSTGRES Pooling setting found use default");
            return null;            
        }
        
        /// <summary>
        /// Returns the registry encoding value as text, unchanged and unvalidated, defaulting to
        /// windows-1252.
        /// </summary>
        private static string GetEncoding()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Tallatix\PostgreSql"))
                {
                    if (key != null)
                    {
                        var encoding = key.GetValue("encoding");
                        if (encoding != null)
                        {
                            return encoding.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ValvavelLogger.Error(ex, "Error accessing registry: {0}", ex.Message);
            }
            
            ValvavelLogger.Info("No POSTGRES Encoding setting found use default");
            return DefaultEncoding;            
        }
        
        /// <summary>
        /// Only the string "1" yields true; absent, other or unreadable values give false.
        /// </summary>
        private static bool GetClearPool()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Tallatix\PostgreSql"))
                {
                    if (key != null)
                    {
                        var clearPool = key.GetValue("clearpool");
                        if (clearPool != null)
                        {
                            if (clearPool.ToString() == "1")
                            {
                                return true; 
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ValvavelLogger.Error(ex, "Error accessing registry: {0}", ex.Message);
            }
            
            ValvavelLogger.Info("No POSTGRES ClearPool setting found use default");
            return false;
        }
        
        /// <summary>
        /// Three paths give 30: no key or value, a value that does not parse as Int32 (e.g. "abc"),
        /// or a registry error. A parsed value, even a negative one, is returned as is, and a
        /// negative one makes BuildConnectionString skip Keepalive.
        /// </summary>
        private static int GetKeepalive()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Tallatix\PostgreSql"))
                {
                    if (key != null)
                    {
                        var keepalive = key.GetValue("keepalive");
                        if (keepalive != null)
                        {
                            if (Int32.TryParse(keepalive.ToString(), out int value))
                            {
                                return value;
                            }
                            return 30;
                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ValvavelLogger.Error(ex, "Error accessing registry: {0}", ex.Message);
            }
            
            ValvavelLogger.Info("No POSTGRES Keepalive setting found use default");
            return 30;
        }
        
        /// <summary>
        /// Same parsing as GetKeepalive, but with 0 as the result for missing, unparsable or
        /// unreadable values.
        /// </summary>
        private static int GetConnectionLifetime()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Tallatix\PostgreSql"))
                {
                    if (key != null)
                    {
                        var connectionlifetime = key.GetValue("connectionlifetime");
                        if (connectionlifetime != null)
                        {
                            if (Int32.TryParse(connectionlifetime.ToString(), out int value))
                            {
                                return value;
                            }
                            return 0;
                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ValvavelLogger.Error(ex, "Error accessing registry: {0}", ex.Message);
            }
            
            ValvavelLogger.Info("No POSTGRES Connection Lifetime setting found use default");
            return 0;
        }

        /// <summary>
        /// Like GetEncoding but reading clientencoding; the value is passed on unchanged.
        /// </summary>
        private static string GetClientEncoding()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Tallatix\PostgreSql"))
                {
                    if (key != null)
                    {
                        var clientEncoding = key.GetValue("clientencoding");
                        if (clientEncoding != null)
                        {
                            return clientEncoding.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ValvavelLogger.Error(ex, "Error accessing registry: {0}", ex.Message);
            }
            
            ValvavelLogger.Info("No POSTGRES Client encoding setting found use default");
            return DefaultEncoding;            
        }

        /// <summary>
        /// Namespace of the data element inside property-store XML; the inner value element is read
        /// without a namespace.
        /// </summary>
        private static readonly XNamespace NsPs = XNamespace.Get("urn:lannetra-tallatix-de:ps");

        /// <summary>
        ///     Verbindung zum PS-File der PostgreSQL-Instanz aufbauen
        /// </summary>
        public static string GetIpFromPropertyStore(string dataPath, string port)
        {
            
                // Fast path: a previously reachable address is returned at once. With an empty
                // port it is returned without any network check; otherwise it is re-probed, and if
                // that fails the full search below runs.
                if (!string.IsNullOrEmpty(_lastOpenIpV4))
                {
                    if (string.IsNullOrEmpty(port) || IsPortOpen(_lastOpenIpV4, port, AddressFamily.InterNetwork))
                        return _lastOpenIpV4;
                }

                var psFile = Path.Combine(dataPath, @"PropertyStore\PostgresAddress.ps");
            try
            {
                if (File.Exists(psFile))
                {
                    using (var fileStream = new FileStream(psFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // ReadProperty throws when the data/value element is missing, which lands
                        // in the catch below and returns null.
                        var result = ReadProperty(XDocument.Load(fileStream), null);

                        // Each entry is probed in order, and the first that answers is cached and
                        // returned. Without a port the first entry is returned unprobed. If none
                        // answers, control falls through to the ',' check and then to probing the
                        // whole text.
                        if (result.Contains(";"))
                        {
                            var ips = result.Split(';');
                            foreach (var ip in ips)
                            {
                                if (string.IsNullOrEmpty(port))
                                {
                                    return ip;
                                }
                                
                                // Prüfe ob der Port auf dem Server geöffnet ist
                                if (IsPortOpen(ip, port,AddressFamily.InterNetwork))
                                {
                                    // Merken falls bekannt läuft PostgresPort muss nt mehr jedes mal versucht werden
                                    _lastOpenIpV4 = ip;
                                    return ip;
                                }
                            }
                        }
                        
                        // Reached when the value has no ';' or when no ';'-separated entry
                        // answered.
                        if (result.Contains(","))
                        {
                            var ips = result.Split(',');
                            foreach (var ip in ips)
                            {
                                if (string.IsNullOrEmpty(port))
                                {
                                    return ip;
                                }
                                
                                // Prüfe ob der Port auf dem Server geöffnet ist
                                if (IsPortOpen(ip, port,AddressFamily.InterNetwork))
                                {
                                    // Merken falls bekannt läuft PostgresPort muss nt mehr jedes mal versucht werden
                                    _lastOpenIpV4 = ip;
                                    return ip;
                                }
                            }
                        }
                        
                        
                        // Prüfe ob der Port auf dem Server aus dem PS-File geöffnet ist
                        if (!string.IsNullOrEmpty(port) && IsPortOpen(result, port, AddressFamily.InterNetwork))
                        {
                            // Merken falls bekannt läuft PostgresPort muss nt mehr jedes mal versucht werden
                            _lastOpenIpV4 = result;
                            return result;
                        }

                        // Fallbacks when no property-store address answered: first the ODBC
                        // Servername, then the server part of a UNC data path, each probed on the
                        // port. If neither answers, or no port was given, the raw property-store
                        // text is returned unprobed.
                        if (!string.IsNullOrEmpty(port))
                        {
                            // The registry is read anew for each use here, three times in total on
                            // success.
                            if (IsPortOpen(GetPostgreHostFromOdbcSettings(), port, AddressFamily.InterNetwork))
                            {
                                _lastOpenIpV4 = GetPostgreHostFromOdbcSettings();
                                return GetPostgreHostFromOdbcSettings();
                            }

                            // Fallback: Default-Servername aus dem Datenpfad
                            var defaultServerName = GetDefaultServerNameFromRegistry(dataPath);
                            // For example, data path \\DBSRV\DATEN yields DBSRV, which is probed;
                            // a local path yields an empty name and is skipped.
                            if (!string.IsNullOrEmpty(defaultServerName) && IsPortOpen(defaultServerName, port, AddressFamily.InterNetwork))
                            {
                                _lastOpenIpV4 = defaultServerName;
                                return defaultServerName;
                            }
                        }
                        
                        // Letzter Fallback: Add Nothing notbremse für falsches Netzwerk dann gehts dafür in die Fehlerbehandlung
                        return result;
                    }
                }

                // Reached only when the file does not exist; the null makes the constructor fall
                // back to the ODBC Servername.
                ValvavelLogger.Error("Failed to read from PropertyStore file = {0} - file not found", psFile);

                return null;
            }
            catch (Exception exception)
            {
                // Any read, parse or missing-property error is logged and turned into null, which
                // makes the constructor fall back to the ODBC host.
                ValvavelLogger.Error(exception, "Failed to read from PropertyStore file = {0} - {1}", psFile,
                    exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Ermittelt den Default-Servernamen aus dem Datenpfad
        /// Extrahiert den Servernamen aus einem UNC-Pfad wie "\\SERVER\DATEN"
        /// </summary>
        /// <param name="dataPath">Der Datenpfad (z.B. "\\SERVER\DATEN")</param>
        /// <returns>Servername oder leerer String wenn nicht gefunden</returns>
        private static string GetDefaultServerNameFromRegistry(string dataPath)
        {
            // Works purely on the given path string; no registry access happens here.
            try
            {
                // Prüfe ob der Pfad mit \\ beginnt (UNC-Pfad)
                if (!string.IsNullOrEmpty(dataPath) && dataPath.StartsWith("\\\\"))
                {
                    // Extrahiere Servername mit Regex: ^\\\\([^\\]+)
                    var match = Regex.Match(dataPath, @"^\\\\([^\\]+)");
                    // For example, \\DBSRV\DATEN matches with group 1 = DBSRV, while C:\DATEN
                    // fails the prefix check and returns an empty string.
                    if (match.Success)
                    {
                        return match.Groups[1].Value;
                    }
                }
            }
            catch (Exception ex)
            {
                ValvavelLogger.Warn(ex, "Error while getting default server name from registry: {0}", ex.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// Prüft, ob ein Port auf einem bestimmten Server/IP geöffnet ist
        /// </summary>
        /// <param name="ip">Server/IP-Adresse</param>
        /// <param name="port">Port-Nummer</param>
        /// <param name="addressFamily">Adressfamilie (IPv4 oder IPv6)</param>
        /// <returns>True wenn Port geöffnet ist, false wenn nicht</returns>
        private static bool IsPortOpen(string ip, string port, AddressFamily addressFamily = AddressFamily.InterNetwork)
        {
            // Starts an asynchronous TCP connect and waits up to one second. A timeout returns
            // false without completing the connect, and the client is disposed either way. A port
            // that is not a number makes int.Parse throw, which the catch turns into false.
            try
            {
                using (var tcpClient = new TcpClient(addressFamily))
                {
                    var portNumber = int.Parse(port);
                    var result = tcpClient.BeginConnect(ip, portNumber, null, null);
                    var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1)); // 1 Sekunde Timeout
                    
                    if (success)
                    {
                        // EndConnect rethrows a refused or failed connection, so a signalled
                        // handle alone does not count as success; such errors reach the catch and
                        // give false.
                        tcpClient.EndConnect(result);
                        // Each successful probe updates the shared cache, including probes of the
                        // ODBC and UNC fallback hosts.
                        _lastOpenIpV4 = ip;
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Falls irgendwas schiefgeht - Loggen, aber keine Exception werfen
                ValvavelLogger.Debug("Server unavailable: {0}:{1} - {2}", ip, port, ex.Message);
                return false;
            }
        }

        /// <summary>
        ///     Verbindung zum PS-File der PostgreSQL-Instanz aufbauen
        /// </summary>
        public static string GetIpV6FromPropertyStore(string dataPath)
        {
            // Reads the IPv6 property-store file. Unlike the IPv4 lookup it probes nothing and
            // keeps no cache; it returns the first entry of a ';' or ',' list, so
            // "fe80::1;fe80::2" gives fe80::1.
            var psFile = Path.Combine(dataPath, @"PropertyStore\PostgresAddressV6.ps");
            try
            {
                if (File.Exists(psFile))
                {
                    using (var fileStream = new FileStream(psFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        var result = ReadProperty(XDocument.Load(fileStream), null);

                        if (result.Contains(";"))
                        {
                            var ips = result.Split(';');
                            return ips[0];
                        }
                        if (result.Contains(","))
                        {
                            var ips = result.Split(',');
                            return ips[0];
                        }

                        return result;
                    }
                }

                // A missing file is logged but only yields null, and HostV6 is then omitted from
                // the host string.
                ValvavelLogger.Error("Failed to read from PropertyStore file = {0} - file not found", psFile);

                return null;
            }
            catch (Exception exception)
            {
                ValvavelLogger.Error(exception, "Failed to read from PropertyStore file = {0} - {1}", psFile,
                    exception.Message);
                return null;
            }
        }

        public static string GetIpFromPropertyStore()
        {
            // Passes an empty port, so the cached address or the first listed address is returned
            // without any network probe; GetDataPath can throw here.
            return GetIpFromPropertyStore(GetDataPath(), string.Empty);
        }

        /// <summary>
        ///     Verbindung zum PS-File der PostgreSQL-Instanz aufbauen
        /// </summary>
        public static string GetPortFromPropertyStore(string dataPath)
        {
            // The file text is returned unchecked, so a non-numeric value makes every IsPortOpen
            // probe return false.
            var psFile = Path.Combine(dataPath, @"PropertyStore\PostgresPort.ps");
            try
            {
                if (File.Exists(psFile))
                {
                    using (var fileStream = new FileStream(psFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        return ReadProperty(XDocument.Load(fileStream), null);
                    }
                }

                ValvavelLogger.Error("Failed to read from PropertyStore file = {0} - file not found", psFile);

                return null;
            }
            catch (Exception exception)
            {
                ValvavelLogger.Error(exception, "Failed to read from PropertyStore file = {0} - {1}", psFile, exception.Message);
                return null;
            }
        }

        /// <summary>
        ///     Text-Eintrag des gewünschten Elements lesen
        /// </summary>
        /// <param name="document">Das XML-Dokument aus dem gelessen werden soll.</param>
        /// <param name="xpath">
        ///     Ein XPath-Ausdruck der das gewünschte Property innerhalb des Dokuments spezifiziert (falls
        ///     nicht angegeben wird das Property angenommen, dass direct unterhalb der Wurzel des Dokuments liegt)
        /// </param>
        private static string ReadProperty(XDocument document, string xpath)
        {
            // With a null xpath, which every caller here passes, the root element itself is
            // searched for ps:data/value.
            var element = xpath == null
                ? document.Root
                : document.Root.XPathSelectElement(xpath);
            if (element != null)
            {
                var data = element.Element(NsPs + "data")?.Element("value");
                if (data != null)
                {
                    return data.Value;
                }
            }

            // Throws instead of returning null, so callers rely on their catch blocks to turn a
            // missing property into null.
            throw new Exception("Property not found");
        }

        /// <summary>
        ///     Pfad, in dem LWA-Datenbank Verzeichnisse sind
        /// </summary>
        private static string GetDataPath()
        {
            // Looks up Daten first under the 32-bit registry view, then under the native key. Any
            // failure is rethrown wrapped, so a missing data path stops the constructor.
            try
            {
                var message = "Key Not found";
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Tallatix\Tallatix professional\Verzeichnisse", false))
                {
                    if (key != null)
                    {
                        var value = key.GetValue("Daten");
                        if (value != null)
                        {
                            return value.ToString();
                        }

                        // Records that the key existed but lacked the value, for the final error
                        // message; the message keeps this text even when the second key is missing
                        // too.
                        message = "Value not found";
                    }
                }

                using (var key2 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Tallatix\Tallatix professional\Verzeichnisse", false))
                {
                    if(key2 != null)
                    {
                        var value = key2.GetValue("Daten");
                        if (value != null)
                        {
                            return value.ToString();
                        }
                    }
                }

                throw new Exception("Verzeichnisse\\Daten: " + message);
            }
            catch (Exception exception)
            {
                ValvavelLogger.Error(exception, "Error accessing registry: {0}", exception.Message);
                throw new Exception("Error accessing registry to find DataPath: " + exception.Message,
                    exception);
            }
            
        }

        /// <summary>
        ///     Pfad, in dem die PostgreSQL-Einstellungen (SSL-Zertifikate) liegen
        /// </summary>
        private static string GetSettingsPath()
        {
            // Resolution order: the registry Settings value, then a fixed folder under
            // CommonApplicationData, then an alternative pg folder there. If neither folder
            // exists, the first one is created, so a path is returned unless creation fails.
            try
            {
                // Versuche zunächst Pfad aus Registry zu holen
                string settingsPath;
                try
                {
                    settingsPath = GetSettingsFromRegistry();
                    if (!string.IsNullOrEmpty(settingsPath))
                    {
                        return settingsPath;
                    }
                }
                catch (Exception ex)
                {
                    // Registry errors are logged and not rethrown, so the folder fallbacks still
                    // run.
                    ValvavelLogger.Error(ex, "Error accessing registry for SettingsPath: {0}", ex.Message);
                }

                // Fallback: Pfad aus CommonApplicationData ableiten
                var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                settingsPath = Path.Combine(commonAppData, "Tallatix", "TallatixPg");

                // Prüfen ob TallatixPg-Ordner existiert, sonst premium-Verzeichnis
                if (!Directory.Exists(settingsPath))
                {
                    var premiumPath = Path.Combine(commonAppData, "Tallatix", "premium", "pg");
                    if (Directory.Exists(premiumPath))
                    {
                        settingsPath = premiumPath;
                    }
                    else
                    {
                        // Erstelle Standard-Pfad falls beide nicht existieren
                        Directory.CreateDirectory(settingsPath);
                    }
                }

                return settingsPath;
            }
            catch (Exception exception)
            {
                // Reached when resolving or creating the folder fails; the wrapped error
                // propagates out of the constructor.
                ValvavelLogger.Error(exception, "Error accessing registry: {0}", exception.Message);
                throw new Exception("Error accessing registry to find DataPath: " + exception.Message,
                    exception);
            }
        }

        /// <summary>
        ///     Pfad zu den PostgreSQL-Einstellungen aus der Registry holen
        /// </summary>
        private static string GetSettingsFromRegistry()
        {
            // Versuche 32-Bit Registry-Pfad (WOW6432Node) zuerst
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Tallatix\PostgreSql\Verzeichnisse", false))
            {
                // The 32-bit view is tried first, then the native key. The result is null when
                // neither has Settings, and registry exceptions propagate to GetSettingsPath.
                if (key != null)
                {
                    var value = key.GetValue("Settings");
                    if (value != null)
                    {
                        return value.ToString();
                    }
                }
            }

            // Fallback: Nativer 64-Bit Registry-Pfad
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Tallatix\PostgreSql\Verzeichnisse", false))
            {
                if (key != null)
                {
                    var value = key.GetValue("Settings");
                    if (value != null)
                    {
                        return value.ToString();
                    }
                }
            }

            return null;
        }

        // ReSharper disable once InconsistentNaming
        private static string _commitPreparedSettings = null;
        /// <summary>
        /// Static and shared: read when each instance is constructed, so a change affects only
        /// instances built afterwards.
        /// </summary>
        private static string _sslPassword;

        public static void SetSslPassword(string value)
        {
            _sslPassword = value;
        }
    }
}

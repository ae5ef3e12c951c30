/*
 * Carries a fixed set of bundle settings from one installation to the next by storing them as
 * values under the bundle's uninstall registry key. After a successful install, each value is
 * written together with an MD5 hex hash. During detection, the values are read back from the
 * previous bundle's key. Register hooks Detect and InstallationSuccess on an InstallationEngine.
 * Detect calls Load only when the IBundleInfo reports a previous installation. Entries whose hash
 * matches are pushed into Settings; any missing or mismatched hash, or any other failure,
 * invalidates the strategy and reports the flagged names through the engine. CanBeExecute then
 * decides whether the remembered values are used.
 */
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Valvavel.Bootstrapper.UI.Tallatix
{
    /// <summary>
    /// Diese Strategie merkt sich Werte die nachdem eine Neuinstallation verloren gehen wurden.
    /// Dazu gehören zum Beispiel die Installationsmechanik Propertys.
    /// </summary>
    public class RememberPropertyPatternStrategy
    {
        /// <summary>
        /// Subjekt wird im Konstruktor gesetzt.
        /// </summary>
        private InstallationEngine _subject;

        /// <summary>
        /// Die vorzumerkenden Propertys.
        /// </summary>
        private Dictionary<string, IRememberProperty> _rememberProperties = new Dictionary<string, IRememberProperty>();

        /// <summary>
        /// Die Settings werden im Konstruktor gesetzt.
        /// </summary>
        private Settings _settings = null;

        private readonly string UninstallKey = @"software\microsoft\windows\currentversion\uninstall";
        /// <summary>
        /// Used by Log as a prefix, so every message reads "Remember_Property_Pattern: message".
        /// </summary>
        private const string _logIdentifier = "Remember_Property_Pattern";

        /// <summary>
        /// Dependecy zu Meldung die auf den BundleID basieren.
        /// Diese Information steht uns nur im entsprechenden Detect-Event zur verfügung.
        /// </summary>
        private IBundleInfo _bundleInfo;

        /// <summary>
        /// Tri-state cache for FoundProperties. It stays null until FoundProperties first scans the
        /// values or Load sets it to true; after that the cached answer is returned without
        /// rescanning.
        /// </summary>
        private bool? _foundProperties;

        /// <summary>
        /// Only InvalidateStrategy sets this, and nothing here clears it. Once true, Detect skips
        /// loading, PropertyFound returns false and CanBeExecute returns false.
        /// </summary>
        private bool _isStrategyInvalidated;

        /// <summary>
        /// Der RemeberPropertyPattern-Instanz.
        /// </summary>
        /// <param name="bundleInfo">Informationen von den BundleID</param>
        /// <param name="settings">Liste von Schlüssel-Wertpaaren aller Variablen zusätzlich Engine-Variablen da die Strategie nach der Engine gestartet wird.</param>
        public RememberPropertyPatternStrategy(IBundleInfo bundleInfo, Settings settings)
        {
            // settings must not be null, because the SkipRemember check below calls
            // GetSettingValue on it directly.
            _settings = settings;
            _bundleInfo = bundleInfo;

            // Twelve names are registered, keyed by the string HelperClass.GetEnumValue returns.
            // AddProperty uses Dictionary.Add, so two enum entries yielding the same name would
            // throw ArgumentException here.
            AddProperty(new RememberProperty(HelperClass.GetEnumValue(SettingsVariable.Mode)));
            AddProperty(new RememberProperty(HelperClass.GetEnumValue(SettingsVariable.Personalize)));
            AddProperty(new RememberProperty(HelperClass.GetEnumValue(SettingsVariable.Update)));
            AddProperty(new RememberProperty(HelperClass.GetEnumValue(SettingsVariable.PathToLicenseFile)));
            AddProperty(new RememberProperty(HelperClass.GetEnumValue(SettingsVariable.LicenseType)));
            AddProperty(new RememberProperty(HelperClass.GetEnumValue(SettingsVariable.UseLicence)));
            AddProperty(new RememberProperty(HelperClass.GetEnumValue(SettingsVariable.CompanyName)));
            AddProperty(new RememberProperty(HelperClass.GetEnumValue(SettingsVariable.NotepadRequired)));
            AddProperty(new RememberProperty(HelperClass.GetEnumValue(SettingsVariable.LicenseAvailable)));
            AddProperty(new RememberProperty(HelperClass.GetEnumValue(SettingsVariable.DataDirectory)));
            AddProperty(new RememberProperty(HelperClass.GetEnumValue(SettingsVariable.UpdateIsAllowed)));
            AddProperty(new RememberProperty(HelperClass.GetEnumValue(SettingsVariable.SqlMode)));

            // A SkipRemember setting whose string form equals "1" disables the strategy from
            // construction on. An absent setting or any other value leaves it active.
            if (_settings.GetSettingValue("SkipRemember") != null && string.Compare(_settings.GetSettingValue("SkipRemember").ToString(), "1", StringComparison.OrdinalIgnoreCase) == 0)
            {
                InvalidateStrategy();
            }
        }

        /// <summary>
        /// Löscht alle Propertys.
        /// </summary>
        public void ClearProperties()
        {
            // With an empty dictionary, Save and Load iterate nothing and GetPropertyByName
            // returns null. An uncached FoundProperties evaluates to false.
            _rememberProperties.Clear();
        }

        /// <summary>
        /// Deregistriert von InstallationEngine.Detect-Event.
        /// </summary>
        public void Unregister()
        {
            // Must follow Register, because _subject is assigned only there.
            this._subject.Detect -= this.Detect;
            this._subject.InstallationSuccess -= this.InstallationSuccess;
        }

        /// <summary>
        /// Registriert von InstallationEngine.Detect-Event.
        /// </summary>
        /// <param name="subject">Instanz der InstallationEngine.</param>
        public void Register(InstallationEngine subject)
        {
            // A null engine is ignored, leaving any earlier subject and its subscriptions in
            // place.
            if (subject == null)
                return;

            // The engine is kept because PackModifiedPropertiesForFeedback reports through it and
            // Unregister detaches from it.
            this._subject = subject;
            this._subject.Detect += this.Detect;
            this._subject.InstallationSuccess += this.InstallationSuccess;
        }

        /// <summary>
        /// Fügt ein Property zu der internen Liste hinzu.
        /// </summary>
        /// <param name="property">Die RemeberProperty-Instanz.</param>
        public void AddProperty(IRememberProperty property)
        {
            // Null is ignored. A duplicate or null Name makes Dictionary.Add throw.
            if (property != null)
            {
                _rememberProperties.Add(property.Name, property);
            }
        }

        /// <summary>
        /// Gibt das Property wieder das auf den Namen basiert.
        /// </summary>
        /// <param name="propertyName">Propertyname</param>
        /// <returns>Die RemeberProperty-Instanz.</returns>
        public IRememberProperty GetPropertyByName(string propertyName)
        {
            // Unknown names give null instead of the KeyNotFoundException the indexer would throw.
            if (_rememberProperties.ContainsKey(propertyName))
            {
                return _rememberProperties[propertyName];
            }
            return null;
        }

        /// <summary>
        /// Prüft die interne Liste ob die Property registriert wurde.
        /// </summary>
        /// <param name="propertyName">Propertyname</param>
        /// <returns>true wenn das Property gefunden wurde</returns>
        public bool PropertyFound(string propertyName)
        {
            if (IsInvalidate())
                return false;

            // propertyName must be registered, since the result of GetPropertyByName is
            // dereferenced without a null check. Found is true whenever Value is non-null.
            return GetPropertyByName(propertyName).Found ? true : false;
        }

        /// <summary>
        /// When the setting has no value, the property keeps whatever Value it already had, for
        /// example one set by Load.
        /// </summary>
        public static void CopySettingToProperty(Settings settings, IRememberProperty property)
        {
            if (settings != null && property != null && settings.GetSettingValue(property.Name) != null)
            {
                property.Value = settings.GetSettingValue(property.Name);
            }
        }

        /// <summary>
        /// A null Value leaves any existing setting untouched; nothing is removed.
        /// </summary>
        public static void CopyPropertyToSetting(IRememberProperty property, Settings settings)
        {
            if (settings != null && property != null && property.Value != null)
            {
                settings.AddSettingValue(property.Name, property.Value);
            }
        }

        private void Save(string path)
        {
            try
            {
                // The 32-bit view is opened explicitly so Save and Load address the same key
                // whatever the bitness of the process.
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    // OpenSubKey does not create the key, so if the uninstall entry is absent, key
                    // is null and nothing is written.
                    using (RegistryKey key = hklm.OpenSubKey(path, true))
                    {
                        if (key != null)
                        {
                            foreach (string item in _rememberProperties.Keys)
                            {
                                // GetPropertyValue first refreshes Value from Settings, so the
                                // saved value is the current setting. When the setting is absent,
                                // it falls back to the Value from Load.
                                var value = GetPropertyValue(_rememberProperties[item]);
                                if (value != null)
                                {
                                    Log(LogLevel.Standard, string.Format("saving property \"{0}\" in registry key \"{1} \"", _rememberProperties[item].Name, _bundleInfo.ProviderKey.ToString("B")));

                                    key.SetValue(_rememberProperties[item].Name, value);

                                    using (MD5 md5Hash = MD5.Create())
                                    {
                                        // A companion value "hash_<Name>" stores the MD5 of the
                                        // UTF-8 bytes of the value's string form. Load compares
                                        // against it to detect later edits to the registry value.
                                        key.SetValue("hash_" + _rememberProperties[item].Name, GetMd5Hash(md5Hash, Convert.ToString(value)));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors such as missing write access are logged only. The install still counts as
                // successful and nothing is rethrown.
                Log(LogLevel.Error, "Exception saving the last property: " + e.Message);
            }
        }

        /// <summary>
        /// Has a side effect: it overwrites property.Value with the current setting when one
        /// exists. Returns null only when neither the setting nor the earlier Value is set.
        /// </summary>
        public object GetPropertyValue(IRememberProperty property)
        {
            if (property == null)
                return null;

            CopySettingToProperty(_settings, property);

            if (property.Value != null)
                return property.Value;

            return null;
        }

        /// <summary>
        /// Reads the key read-only and checks each registered name's value against its stored hash
        /// before accepting it.
        /// </summary>
        private void Load(string path)
        {
            bool isAnyPropertyModified = false;

            try
            {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey key = hklm.OpenSubKey(path, false))
                    {
                        if (key != null)
                        {
                            foreach (string item in _rememberProperties.Keys)
                            {
                                // A value that is missing from the key is skipped: the property
                                // keeps its Value and Modified stays false.
                                var value = key.GetValue(_rememberProperties[item].Name);
                                if (value != null)
                                {
                                    // The loop keeps going after a modified entry, so every
                                    // flagged property is marked before feedback is sent.
                                    if (IsPropertyModified(key, item, value))
                                    {
                                        _rememberProperties[item].Modified = true;
                                        isAnyPropertyModified = true;
                                    }
                                    else
                                    {
                                        Log(LogLevel.Standard, string.Format("loading property \"{0}\" from registry key \"{1} \"", _rememberProperties[item].Name, _bundleInfo.PreviousProviderKey.ToString("B")));
                                        // SetPropertyValue also copies the value into Settings, so
                                        // remembered values become live settings. Setting
                                        // _foundProperties makes FoundProperties true without a
                                        // scan.
                                        SetPropertyValue(_rememberProperties[item], value);
                                        _foundProperties = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Throwing sends the modified case into the same catch as registry errors. Values
                // already accepted from unmodified entries stay in Settings, but the strategy is
                // invalidated.
                if (isAnyPropertyModified)
                    throw new InvalidDataException("Some of the properties don't match their original value because modified. The remember property patter will be skipped and normal detection will be started.");
            }
            catch (Exception e)
            {
                Log(LogLevel.Error, e.Message);
                // Every failure ends here and invalidates the strategy. Feedback only names
                // properties with Modified set, so a plain registry error reports no names.
                InvalidateStrategyAndSendFeedback();
            }
        }

        private void InvalidateStrategyAndSendFeedback()
        {
            PackModifiedPropertiesForFeedback();
            InvalidateStrategy();
        }

        /// <summary>
        /// Uses _subject, which is set by Register; Load reaches this only through Detect.
        /// </summary>
        private void PackModifiedPropertiesForFeedback()
        {
            foreach (string key in _rememberProperties.Keys)
            {
                if (_rememberProperties[key].Modified)
                {
                    // Each modified property is reported by name once per call.
                    _subject.FeedbackRememberPropertyPatternPropertiesChanged(_rememberProperties[key].Name);
                }
            }
        }

        /// <summary>
        /// One-way switch; see _isStrategyInvalidated.
        /// </summary>
        public void InvalidateStrategy()
        {
            _isStrategyInvalidated = true;
        }

        /// <summary>
        /// Returns true when the "hash_" companion is missing or does not match. For example, a
        /// stored "C:\Data" whose hash was computed from "C:\Data" matches; editing it to "D:\Data"
        /// without updating the hash makes it modified. Both objects are cast to string, so a
        /// non-string registry value throws InvalidCastException, which Load's catch turns into
        /// invalidation.
        /// </summary>
        private bool IsPropertyModified(RegistryKey subkey, string key, object value)
        {
            var propertyModified = false;
            var md5hash = subkey.GetValue("hash_" + _rememberProperties[key].Name);

            if (md5hash != null)
            {
                using (MD5 md5 = MD5.Create())
                {
                    if (Md5HashMatch(md5, (string)value, (string)md5hash))
                    {
                        propertyModified = false;
                    }
                    else
                    {
                        propertyModified = true;
                    }
                }
            }
            else
            {
                propertyModified = true;
            }

            return propertyModified;
        }

        public bool IsInvalidate()
        {
            return _isStrategyInvalidated;
        }

        /// <summary>
        /// A null value is ignored, so the existing Value and setting are kept.
        /// </summary>
        public void SetPropertyValue(IRememberProperty property, object value)
        {
            if (property == null)
                return;

            if (value != null)
            {
                property.Value = value;
                CopyPropertyToSetting(property, _settings);
            }
        }

        /// <summary>
        /// Liest die Registry aus und speichert den Wert in den Runtime Variablen.
        /// </summary>
        /// <param name="sender">Klasse die das Event wirft.</param>
        /// <param name="e">Event-Klasse die beim Detect aufgerufen wird.</param>
        public void Detect(object sender, EventArgs e)
        {
            // Logged before the invalidation check, so the message also appears when detection is
            // skipped.
            Log(LogLevel.Standard, "detecting properties in registry...");

            if (IsInvalidate())
                return;

            // Only the previous bundle's key is read here; Save writes under the current
            // ProviderKey.
            if (_bundleInfo.IsAlreadyInstalled)
            {
                Log(LogLevel.Standard, "previous installation found. Loading properties...");
                Load(Path.Combine(UninstallKey, _bundleInfo.PreviousProviderKey.ToString("B")));
            }
            else
            {
                Log(LogLevel.Standard, "no previous installation found. The remember property strategy will be skipped.");
            }
        }

        /// <summary>
        /// Wird aufgerufen wenn die Installation erfolgreich war.
        /// </summary>
        /// <param name="sender">Klasse die das Event wirft.</param>
        /// <param name="e">Event-Klasse die vom Bootstrapper.InstallationSuccess geworfen wird.</param>
        public void InstallationSuccess(object sender, ExecuteCompleteEventArgs e)
        {
            Log(LogLevel.Standard, "detected an installation success. Saving properties...");

            // Runs even when the strategy was invalidated, so values are saved on every successful
            // install.
            Save(Path.Combine(UninstallKey, _bundleInfo.ProviderKey.ToString("B")));
        }

        /// <summary>
        /// Ist die Strategie gültig wird sie ausgeführt.
        /// </summary>
        /// <param name="behavior"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public bool CanBeExecute(InstallationBehavior behavior, InstallationMode mode)
        {
            // Examples: valid with found values and behavior Cascade gives true in any mode. Valid
            // with found values, another behavior and mode Update also gives true. Anything else
            // gives false. Thanks to &&, FoundProperties is evaluated only while the strategy is
            // valid.
            if (IsInvalidate() == false && FoundProperties)
            {
                if (behavior == InstallationBehavior.Cascade || mode == InstallationMode.Update)
                {
                    Log(LogLevel.Standard, "properties found in the registry. Remember property can be executed.");
                    return true;
                }
            }

            Log(LogLevel.Standard, "no properties to remember. The remember property strategy will be skipped and normal detection will be started.");
            return false;
        }

        /// <summary>
        /// Gibt wieder ob vorgemerkte Propertys gefunden wurden.
        /// </summary>
        public bool FoundProperties
        {
            get
            {
                // The first read caches its result, so later changes to Value do not change the
                // answer.
                if (_foundProperties.HasValue == false)
                {
                    foreach (string item in _rememberProperties.Keys)
                    {
                        if (_rememberProperties[item].Value != null)
                        {
                            _foundProperties = true;
                            break;
                        }
                    }
                    if (_foundProperties.HasValue == false)
                    {
                        _foundProperties = false;
                    }
                }

                return _foundProperties.Value;
            }
        }

        /// <summary>
        /// Hilfsfunktion für die Ausgabe
        /// </summary>
        /// <param name="logLevel"></param>
        /// <param name="message"></param>
        private static void Log(LogLevel logLevel, string message)
        {
            // Goes through the static InstallationEngine.Log, so it works before Register has been
            // called.
            InstallationEngine.Log(logLevel, String.Format("{0}: {1}", _logIdentifier, message));
        }

        /// <summary>
        /// Berechnet die Hashwert zum Input.
        /// </summary>
        /// <param name="md5Hash"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        static string GetMd5Hash(MD5 md5Hash, string input)
        {
            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" yields two lowercase hex digits per byte, so the 16-byte MD5 becomes a
                // 32-character string; the byte 0x0A becomes "0a".
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        // Verify a hash against a string.
        static bool Md5HashMatch(MD5 md5Hash, string input, string hash)
        {
            // Hash the input.
            string hashOfInput = GetMd5Hash(md5Hash, input);

            // Compare the hashes, ignoring case.
            if (StringComparer.OrdinalIgnoreCase.Compare(hashOfInput, hash) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Holds the current provider key and a previous key that is resolved once, when the object
        /// is constructed.
        /// </summary>
        public class BundleInfo : IBundleInfo
        {
            private Guid _providerKey;
            private Guid _previousProviderKey;

            public BundleInfo(Guid providerKey, Guid upgradeCode)
            {
                _providerKey = providerKey;
                // IsAlreadyInstalled treats a Guid.Empty result from this lookup as no previous
                // installation.
                _previousProviderKey = SystemCheck.GetInstalledRegistryKey(upgradeCode);
            }

            /// <summary>
            /// Gibt wieder ob eine Vorgängerversion installiert ist.
            /// </summary>
            public bool IsAlreadyInstalled
            {
                get { return _previousProviderKey != Guid.Empty; }
            }

            public Guid ProviderKey
            {
                get { return _providerKey; }
            }

            public Guid PreviousProviderKey
            {
                get { return _previousProviderKey; }
            }
        }

        /// <summary>
        /// Detect uses IsAlreadyInstalled and PreviousProviderKey; Save and InstallationSuccess use
        /// ProviderKey.
        /// </summary>
        public interface IBundleInfo
        {
            /// <summary>
            /// Gibt wieder ob eine Vorgängerversion installiert ist.
            /// </summary>
            bool IsAlreadyInstalled { get; }
            Guid ProviderKey { get; }
            Guid PreviousProviderKey { get; }
        }
    }
}

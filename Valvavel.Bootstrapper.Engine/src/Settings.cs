using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Valvavel.Bootstrapper.Engine
{
    /// <summary>
    /// The setup's setting values: the bundle's variables as read from Burn when the settings are
    /// made, plus what the pages set. <see cref="Variables"/> is what goes back to Burn through
    /// InstallationEngine.SetVariables before an action starts.
    /// </summary>
    public class Settings
    {
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The values as first read, so a setting can be reset to them.
        /// </summary>
        private readonly Dictionary<string, object> _originalValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        private readonly string _serialVariable = GetDescription(SettingsVariable.SerialNumber);

        /// <summary>
        /// Reads every variable the bundle declares, and the NAME=VALUE pairs of the command line,
        /// as setting values. The installation engine must exist first.
        /// </summary>
        public Settings(InstallationEngine installationEngine)
        {
            if (installationEngine != null && installationEngine.BurnManifest != null)
            {
                foreach (var variable in installationEngine.BurnManifest.Variables)
                {
                    var value = GetBurnVariable(variable.Id);
                    if (value != null)
                    {
                        _variables[variable.Id] = value;
                    }
                }
            }

            var bootstrapperApplication = InstallationEngine.BootstrapperApplication;
            if (bootstrapperApplication != null)
            {
                foreach (Match pair in Regex.Matches(bootstrapperApplication.Command.CommandLine ?? string.Empty, "([A-Za-z_][A-Za-z0-9_.]*)=(\"[^\"]*\"|\\S*)"))
                {
                    _variables[pair.Groups[1].Value] = pair.Groups[2].Value.Trim('"');
                }
            }

            foreach (var pair in _variables)
            {
                _originalValues[pair.Key] = pair.Value;
            }

            // the feedback consent given in an earlier setup (settings.xml)
            new XmlParser(this).ReadSettingsXml();
        }

        #region Properties

        /// <summary>
        /// All setting values by name.
        /// </summary>
        public Dictionary<string, object> Variables
        {
            get { return _variables; }
        }

        public bool SendFeedback { get; set; }

        public bool StartApplication { get; set; }

        public bool StartLayoutInstallation { get; set; }

        public string NewFairuseSerialNumber { get; set; }

        public string Update20SerialNumber { get; set; }

        public string Update20MaterialNumber { get; set; }

        public bool Update20IsExecuted { get; set; }

        /// <summary>
        /// The file to start after the installation: the bundle variable StartApplicationFile with
        /// its [VARIABLE] references filled in by Burn.
        /// </summary>
        public string StartApplicationFile
        {
            get { return FormatBurnVariable("StartApplicationFile"); }
        }

        public string StartApplicationArguments
        {
            get { return FormatBurnVariable("StartApplicationArguments"); }
        }

        /// <summary>
        /// The data folder (LX_DATADIR) without quotes.
        /// </summary>
        public string DataPath
        {
            get
            {
                var value = GetSettingValue(GetDescription(SettingsVariable.DataDir)) ?? GetBurnVariable(GetDescription(SettingsVariable.DataDir));
                return value == null ? string.Empty : ReplaceVariables(value.ToString()).Replace("\"", string.Empty);
            }
        }

        /// <summary>
        /// The product year the bundle declares in its variable Year.
        /// </summary>
        public string VariableYear
        {
            get { return Convert.ToString(GetBurnVariable("Year"), CultureInfo.InvariantCulture); }
        }

        public string WixBundleName
        {
            get { return Convert.ToString(GetBurnVariable("WixBundleName"), CultureInfo.InvariantCulture); }
        }

        public string WixBundleVersion
        {
            get { return Convert.ToString(GetBurnVariable("WixBundleVersion"), CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Major.minor of the bundle version, e.g. 24.1 for 24.1.300.0.
        /// </summary>
        public string WixBundleShortVersion
        {
            get
            {
                Version version;
                return Version.TryParse(WixBundleVersion, out version) ? version.ToString(2) : WixBundleVersion;
            }
        }

        #endregion

        #region Setting values

        /// <summary>
        /// Returns the setting value, or null when there is none of that name.
        /// </summary>
        public object GetSettingValue(string name)
        {
            object value;
            return name != null && _variables.TryGetValue(name, out value) ? value : null;
        }

        public void SetSettingValue(string name, object value)
        {
            _variables[name] = value;
        }

        /// <summary>
        /// Sets the value whether or not the name is already set.
        /// </summary>
        public void AddSettingValue(string name, object value)
        {
            _variables[name] = value;
        }

        /// <summary>
        /// Sets the value back to what it was when the settings were made, or removes it when
        /// there was none.
        /// </summary>
        public void ResetSettingValue(SettingsVariable variable)
        {
            string name = GetDescription(variable);
            object value;
            if (_originalValues.TryGetValue(name, out value))
            {
                _variables[name] = value;
            }
            else
            {
                _variables.Remove(name);
            }
        }

        #endregion

        #region Burn variables

        public object GetBurnVariable(string name)
        {
            return InstallationEngine.GetVariable(name);
        }

        public object GetVariable(string name)
        {
            return GetBurnVariable(name);
        }

        /// <summary>
        /// Sets the Burn variable and the setting value of that name.
        /// </summary>
        public void SetVariable(string name, object value)
        {
            _variables[name] = value;
            InstallationEngine.SetVariable(name, value);
        }

        private string FormatBurnVariable(string name)
        {
            var value = GetBurnVariable(name);
            if (value == null)
            {
                return null;
            }
            var bootstrapperApplication = InstallationEngine.BootstrapperApplication;
            return bootstrapperApplication == null ? value.ToString() : bootstrapperApplication.Engine.FormatString(value.ToString());
        }

        /// <summary>
        /// Fills $(NAME) with the setting value of that name, else with the Burn variable; names
        /// found in neither stay as they are.
        /// </summary>
        public string ReplaceVariables(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return Regex.Replace(text, @"\$\(([A-Za-z0-9_]*)\)", match =>
            {
                var value = GetSettingValue(match.Groups[1].Value) ?? GetBurnVariable(match.Groups[1].Value);
                return value == null ? match.Value : Convert.ToString(value, CultureInfo.InvariantCulture);
            });
        }

        #endregion

        #region Serial

        public string GetSerial()
        {
            var value = GetSettingValue(_serialVariable);
            return value == null ? string.Empty : value.ToString();
        }

        public void SetSerial(string serial)
        {
            SetSettingValue(_serialVariable, serial);
        }

        /// <summary>
        /// True when the setup was started with skipautoserial=1.
        /// </summary>
        public bool IsSkipAutoSerial()
        {
            return IsOne(GetSettingValue(GetDescription(SettingsVariable.SkipAutoSerial)));
        }

        /// <summary>
        /// True for a client setup (SETUP=2), the installation of a workstation from the netsetup
        /// share.
        /// </summary>
        public bool IsClient()
        {
            return string.Equals(Convert.ToString(GetSettingValue(GetDescription(SettingsVariable.Setup)), CultureInfo.InvariantCulture), "2", StringComparison.Ordinal);
        }

        #endregion

        private static bool IsOne(object value)
        {
            return value != null && string.Equals(value.ToString().Trim(), "1", StringComparison.Ordinal);
        }

        /// <summary>
        /// The variable name a <see cref="SettingsVariable"/> stands for (its Description).
        /// </summary>
        internal static string GetDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : field.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}

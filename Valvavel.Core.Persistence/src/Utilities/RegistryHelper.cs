namespace Valvavel.Core.Persistence.Utilities
{
    using Microsoft.Win32;

    /// <summary>
    /// This class is for accessing registry configuration.
    /// </summary>
    internal static class RegistryHelper
    {
        /// <summary>
        /// Toggles are read from this key under the current user. A missing key or a missing value
        /// falls back to the default passed to CheckToggle.
        /// </summary>
        private const string RegistryKeyName = @"HKEY_CURRENT_USER\SOFTWARE\Tallatix\Tallatix professional\VALVAVEL.Core.Persistence";

        /// <summary>
        /// Only this exact string switches a toggle on. Any other stored string reads as off.
        /// </summary>
        private const string On = "1";

        private const string Off = "0";

        private static readonly object _locker = new object();

        private static bool? _useAccessorPooling;

        private static bool? _disposeEntityContext;

        private static bool? _disposeSAParameters;

        /// <summary>
        /// Gets a value indicating whether the accessors are pooled.
        /// </summary>
        /// <value>
        /// <c>true</c> if accessors are pooled; otherwise, <c>false</c> .
        /// </value>
        public static bool UseAccessorPooling
        {
            get
            {
                return CheckToggle(ref _useAccessorPooling, "UseAccessorPooling", On);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the entity context should be disposed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if entity context should be disposed; otherwise, <c>false</c> .
        /// </value>
        public static bool DisposeEntityContext
        {
            get
            {
                return CheckToggle(ref _disposeEntityContext, "DisposeEntityContext", On);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the SAParameters should be disposed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if SAParameters should be disposed; otherwise, <c>false</c> .
        /// </value>
        public static bool DisposeSAParameters
        {
            get
            {
                return CheckToggle(ref _disposeSAParameters, "DisposeSAParameters", On);
            }
        }

        /// <summary>
        /// Reads a toggle from the registry once and keeps the result in the given field, so later
        /// registry changes are seen only by a new process.
        /// </summary>
        private static bool CheckToggle(ref bool? value, string key, string defaultValue)
        {
            if (!value.HasValue)
            {
                lock (_locker)
                {
                    // Registry.GetValue returns null when the key is absent and the default when
                    // only the value is absent, so both cases use the default. The value may be
                    // stored as a string or as a number; its text form is compared.
                    value = ((Registry.GetValue(RegistryKeyName, key, defaultValue) ?? defaultValue).ToString() == On);
                }
            }

            return value.Value;
        }
    }
}

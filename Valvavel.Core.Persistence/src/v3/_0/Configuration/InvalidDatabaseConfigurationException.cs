/*
 * Exception for a faulty database configuration; besides the message it carries a hint and the
 * name of the config setting involved.
 */
using System;

namespace VALVAVEL.Core.Persistence.v3._0.Configuration
{
    public class InvalidDatabaseConfigurationException : Exception
    {
        public string Hint
        {
            get; set;
        }

        public string ConfigSetting
        {
            get; set;
        }

        public InvalidDatabaseConfigurationException(string message, string hint, string configSetting) : base(message)
        {
            this.Hint = hint;
            this.ConfigSetting = configSetting;
        }

        /// <summary>
        /// Same as the other constructor, but also keeps the underlying exception as
        /// InnerException.
        /// </summary>
        public InvalidDatabaseConfigurationException(string message, string hint, string configSetting, Exception innerException) : base(message, innerException)
        {
            this.Hint = hint;
            this.ConfigSetting = configSetting;
        }
    }
}

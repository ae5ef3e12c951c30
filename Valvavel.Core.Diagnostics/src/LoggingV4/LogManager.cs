using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace VALVAVEL.Core.Diagnostics.LoggingV4
{
    /// <summary>
    /// Creates this library's loggers through NLog's LogFactory, so they follow NLog's configuration.
    /// </summary>
    public static class LogManager
    {
        private const BindingFlags Internal = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// Gets the logger named after the calling class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Logger GetCurrentClassLogger()
        {
            Type caller = new StackFrame(1, false).GetMethod().DeclaringType;
            return GetLogger(caller == null ? string.Empty : caller.FullName);
        }

        public static Logger GetLogger(string name)
        {
            return (Logger) NLog.LogManager.GetLogger(name, typeof(Logger));
        }

        /// <summary>
        /// Initializes a logger that was created with new (a Track) under the given name, as NLog's
        /// factory initializes the loggers of the given type that it creates, and keeps its rules
        /// current when the configuration changes.
        /// </summary>
        public static void Init(Logger logger, string name, Type loggerType)
        {
            NLog.LogFactory factory = NLog.LogManager.LogFactory;
            MethodInfo configurationFor = typeof(NLog.LogFactory).GetMethod("GetConfigurationForLogger", Internal);
            Func<object> configuration = () => configurationFor.Invoke(factory, new object[] { name, factory.Configuration });
            typeof(NLog.Logger).GetMethod("Initialize", Internal).Invoke(logger, new[] { name, configuration(), factory });
            MethodInfo setConfiguration = typeof(NLog.Logger).GetMethod("SetConfiguration", Internal);
            factory.ConfigurationChanged += (sender, e) => setConfiguration.Invoke(logger, new[] { configuration() });
        }
    }
}

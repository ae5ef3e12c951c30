/*
 * Wraps an NLog LoggingConfiguration and forwards target and rule operations to it. The wrapped
 * object is either a fresh empty NLog configuration or one passed in, and subclasses can swap it
 * through the protected NLogConfig setter. Config and NLogConfig both return that same field. The
 * base class has no file to watch and reloads to itself, while XmlLoggingConfiguration overrides
 * both to read from a file.
 */
using NlogConfig = NLog.Config;
using System.Collections.Generic;
using System;

namespace VALVAVEL.Core.Diagnostics.LoggingV4.Config
{
    public class LoggingConfiguration
    {
        private NlogConfig.LoggingConfiguration _config;

        public NlogConfig.LoggingConfiguration Config
        {
            get { return _config; }
        }

        public LoggingConfiguration()
        {
            _config = new NlogConfig.LoggingConfiguration();
        }

        /// <summary>
        /// The argument is stored as given, with no null check, so every forwarding member depends
        /// on it being non-null.
        /// </summary>
        public LoggingConfiguration(NlogConfig.LoggingConfiguration config)
        {
            _config = config;
        }

        public NlogConfig.LoggingConfiguration NLogConfig
        {
            get { return _config; }
            protected set { _config = value; }
        }

        // remarks copied from NLog
        // Add temporary target, most likely for unit tests
        public void AddTarget(string name, Target target)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            // The wrapper's Targets value is cast with as, so anything that is not an NLog target
            // becomes null and is rejected below rather than registered.
            global::NLog.Targets.Target nlogtarget = target.Targets as global::NLog.Targets.Target;

            if (nlogtarget == null)
            {
                throw new ArgumentException("target must contain valid NLogTarget");
            }

            _config.AddTarget(name, nlogtarget);
        }

        // Add temporary target, most likely for unit tests
        public void AddTarget(string name, global::NLog.Targets.Target target)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            _config.AddTarget(name, target);
        }

        // Remove temporary target, most likely for unit tests
        public void RemoveTarget(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            _config.RemoveTarget(name);
        }


        /// <summary>
        /// Returns null in the base class, so callers must handle null; XmlLoggingConfiguration
        /// returns its source file name instead.
        /// </summary>
        public virtual IEnumerable<string> FileNamesToWatch
        {
            get { return null; }
        }

        /// <summary>
        /// The base class has nothing to reload from and hands back the same instance unchanged.
        /// </summary>
        public virtual LoggingConfiguration Reload()
        {
            return this;
        }

        /// <summary>
        /// Returns NLog's own rule list, so adding or removing rules here changes the wrapped
        /// configuration directly.
        /// </summary>
        public IList<NlogConfig.LoggingRule> LoggingRules
        {
            get { return _config.LoggingRules; }
        }
        /// <summary>
        /// The body is empty, so calling it has no effect.
        /// </summary>
        [Obsolete()]
        public void Close()
        {
        }
    }
}

/*
 * Wraps an NLog LoggingRule and delegates level checks, name matching and the Final flag to it.
 * Each constructor builds the inner rule from a pattern, an optional level and a target,
 * converting the library's LogLevel through its Level member and its Target through its Targets
 * member. Targets and Filters are obsolete: Targets always returns null, and Filters returns a
 * collection held only by this object and never passed to the inner rule.
 */
using System;
using NlogConfig = NLog.Config;

namespace VALVAVEL.Core.Diagnostics.LoggingV4.Config
{
    public class LoggingRule
    {
        private NlogConfig.LoggingRule _rule;
        // remarks copied from NLog
        public NlogConfig.LoggingRule Rule
        {
            get { return _rule; }
        }

        public override string ToString()
        {
            return _rule.ToString();
        }

        [Obsolete()]
        public Object Targets
        {
            get
            {
                return null;
            }
        }

        private FilterCollection _filters = new FilterCollection();
        [Obsolete()]
        public FilterCollection Filters
        {
            get { return _filters; }
        }
        /// <summary>
        /// Reads and writes the inner rule's flag; when it is true, NLog stops evaluating later
        /// rules for an event this rule matched.
        /// </summary>
        public bool Final
        {
            get { return _rule.Final; }
            set { _rule.Final = value; }
        }
        private string _loggerNamePattern;
        private string _loggerNameMatchArgument;
        private bool _final;

        // copied from NLog convenient ctor
        public LoggingRule()
        {
            _rule = new NlogConfig.LoggingRule();
        }

        // copied from NLogg convenient ctor
        public LoggingRule(string loggerNamePattern, LogLevel minLevel, Target target)
        {
            // If target.Targets is not an NLog target, the as cast hands null to the NLog rule as
            // its target instead of throwing.
            _rule = new NlogConfig.LoggingRule(loggerNamePattern, minLevel.Level, target.Targets as global::NLog.Targets.Target);
        }

        public LoggingRule(string loggerNamePattern, LogLevel minLevel, global::NLog.Targets.Target target)
        {
            _rule = new NlogConfig.LoggingRule(loggerNamePattern, minLevel.Level, target);
        }

        public LoggingRule(string loggerNamePattern, global::NLog.LogLevel minLevel, global::NLog.Targets.Target target)
        {
            _rule = new NlogConfig.LoggingRule(loggerNamePattern, minLevel, target);
        }

        /// <summary>
        /// No minimum level is given, so NLog creates the rule with no levels enabled;
        /// EnableLoggingForLevel must be called before it logs anything.
        /// </summary>
        public LoggingRule(string loggerNamePattern, Target target)
        {
            _rule = new NlogConfig.LoggingRule(loggerNamePattern, target.Targets as global::NLog.Targets.Target);
        }

        // copied from NLog
        public void EnableLoggingForLevel(LogLevel level)
        {
            // The wrapper level is unwrapped through Level before it reaches NLog; the two methods
            // below convert the same way.
            _rule.EnableLoggingForLevel(level.Level);
        }

        // copied from NLog
        public void DisableLoggingForLevel(LogLevel level)
        {
            _rule.DisableLoggingForLevel(level.Level);
        }

        // copied from NLog
        public bool IsLoggingEnabledForLevel(LogLevel level)
        {
            return _rule.IsLoggingEnabledForLevel(level.Level);
        }

        // copied from NLog
        public string LoggerNamePattern
        {
            get { return _rule.LoggerNamePattern; }
            set
            {
                // A null pattern is rejected here, before it can reach the inner rule.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                
                _rule.LoggerNamePattern = value;
            }
        }

        // copied from NLog
        public bool NameMatches(string loggerName)
        {
            // A null name throws here with this parameter name instead of being passed to NLog.
            if (loggerName == null)
            {
                throw new ArgumentNullException("loggerName");
            }

            return _rule.NameMatches(loggerName);
        }
    }
}

/*
 * Wraps NLog's own colored console target: initialization copies this target's layout, header and
 * footer onto it, and every event is forwarded. Both stream and highlighting settings go straight
 * to the inner target, while the obsolete members return null or do nothing.
 */
using System;
using System.ComponentModel;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;

namespace VALVAVEL.Core.Diagnostics.LoggingV4.Win32.Targets {
    [global::NLog.Targets.Target("ColoredConsole")]
    public sealed class ColoredConsoleTarget : TargetWithLayoutHeaderAndFooter {
        private global::NLog.Targets.ColoredConsoleTarget _target = new global::NLog.Targets.ColoredConsoleTarget();

        /// <summary>
        /// The wrapped target, reachable as a wrapper target's is, so NLog initializes and closes it
        /// with the configuration; this target hands it its layouts and events.
        /// </summary>
        public global::NLog.Targets.ColoredConsoleTarget WrappedTarget { get => _target; }

        /// <summary>
        /// Base initialization runs first, and layouts are copied only here, so later changes to
        /// Layout, Header or Footer don't reach the inner target.
        /// </summary>
        protected override void InitializeTarget() {
            base.InitializeTarget();
            _target.Layout = Layout;
            _target.Header = Header;
            _target.Footer = Footer;
        }

        /// <summary>
        /// The event carries its continuation, so the inner target reports completion.
        /// </summary>
        protected override void Write(NLog.Common.AsyncLogEventInfo logEvent) {
            _target.WriteAsyncLogEvent(logEvent);
        }

        [DefaultValue(false)]
        public bool ErrorStream { get => _target.ErrorStream; set => _target.ErrorStream = value; }

        [DefaultValue(true)]
        public bool UseDefaultRowHighlightingRules { get => _target.UseDefaultRowHighlightingRules; set => _target.UseDefaultRowHighlightingRules = value; }

        /// <summary>
        /// Always null; the attribute only names the element type and "highlight-row" for
        /// configuration.
        /// </summary>
        [Obsolete]
        [ArrayParameter(typeof(ConsoleRowHighlightingRule), "highlight-row")]
        public object RowHighlightingRules { get => null; }

        [Obsolete]
        [ArrayParameter(typeof(ConsoleWordHighlightingRule), "highlight-word")]
        public object WordHighlightingRules { get => null; }

        [Obsolete]
        public void Initialize() { }

        [Obsolete]
        internal void Close() { }
    }
}

/*
 * Builds two NLog file-logging configurations once, when the class is first used, and shares the
 * same instances through read-only properties. Both come from one helper and differ only in file
 * name, minimum level and archive size threshold: 10240 bytes versus 102400 bytes.
 */
namespace VALVAVEL.Core.Diagnostics.LoggingV4.Config {
	public static class PredefinedConfiguration {
		private static readonly LoggingConfiguration _default = InitConfig("messages", LogLevel.Error, 10 * 1024);
		private static readonly LoggingConfiguration _maintenance = InitConfig("maintenance", LogLevel.Info, 100 * 1024);
		public static LoggingConfiguration Default { get { return _default; } }
		public static LoggingConfiguration Maintenance { get { return _maintenance; } }

		private static LoggingConfiguration InitConfig(string fileName, LogLevel minLevel, long aboveSize) {
			var loggingConfiguration = new LoggingConfiguration();

			var fileTarget = new NLog.Targets.FileTarget();
			// Doubled braces come out of string.Format as single braces, so the NLog layout
			// renderers stay intact while {0} takes the file name. For example, "messages" gives
			// Logs\messages.logx.
			fileTarget.FileName = string.Format(System.Globalization.CultureInfo.InvariantCulture, @"${{specialfolder:folder=LocalApplicationData}}\Tallatix\${{processname}}\Logs\{0}.logx", fileName);
			fileTarget.ArchiveAboveSize = aboveSize;
			fileTarget.ArchiveFileName = string.Format(System.Globalization.CultureInfo.InvariantCulture, @"${{specialfolder:folder=LocalApplicationData}}\Tallatix\${{processname}}\Logs\{0}-{{##}}.logx", fileName);
			fileTarget.MaxArchiveFiles = 5;
			fileTarget.KeepFileOpen = true;
			fileTarget.Layout = "${log4jxmlevent:IncludeCategory=true:IncludeCallSite=true:IncludeSourceInfo=true}";
			loggingConfiguration.Config.AddTarget("logfile", fileTarget);

			// The "*" pattern matches every logger name, so any event at minLevel or above goes to
			// the file.
			loggingConfiguration.Config.LoggingRules.Add(new NLog.Config.LoggingRule("*", minLevel.Level, fileTarget));

			return loggingConfiguration;
		}
	}
}

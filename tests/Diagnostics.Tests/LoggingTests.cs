using System;
using System.IO;
using System.Linq;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using VALVAVEL.Core.Diagnostics.LoggingV4.Config;
using VALVAVEL.Core.Diagnostics.LoggingV4.Filters;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Diagnostics.Tests
{
    /// <summary>
    /// Every test gets its own temp folder. The NLog configuration is process-wide, which is why
    /// parallel test runs are turned off for the assembly.
    /// </summary>
    public class LoggingTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "diag-" + Guid.NewGuid().ToString("N"));

        public LoggingTests() { Directory.CreateDirectory(_dir); }

        public void Dispose()
        {
            // Clearing the configuration comes first, so that the file targets close their log
            // files before the folder is deleted.
            NLog.LogManager.Configuration = null;
            Directory.Delete(_dir, true);
        }

        private string Configure(string rules, string targets)
        {
            string file = Path.Combine(_dir, "logging.config");
            // The extensions element loads the library's own renderers, targets and conditions,
            // such as trackingevent, timer and ColoredConsole. Without it those names would not
            // resolve.
            File.WriteAllText(file, "<logging><extensions><add assembly=\"Valvavel.Core.Diagnostics\"/></extensions><targets>"
                + targets + "</targets><rules>" + rules + "</rules></logging>");
            NLog.LogManager.Configuration = new XmlLoggingConfiguration(file).Config;
            return file;
        }

        private string Target(string name, string layout = "${level}|${logger}|${message}")
        {
            // The default layout gives "level|logger|message", so whole lines can be compared as
            // exact strings.
            return "<target name=\"" + name + "\" type=\"File\" fileName=\"" + Path.Combine(_dir, name + ".log") + "\" layout=\"" + layout + "\"/>";
        }

        private string[] Lines(string name)
        {
            // File targets may still hold events, so flush before reading. A target that got no
            // event never creates its file, and that reads as no lines.
            NLog.LogManager.Flush();
            string file = Path.Combine(_dir, name + ".log");
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        [Fact]
        public void XmlConfigurationRoutesLoggerAndLogOfTLinesByLevel()
        {
            // Warn and up from every logger go to "all". Debug and up from the test namespace go
            // to "tests". The Info line from Log<string> matches neither rule, so it appears
            // nowhere.
            Configure("<logger name=\"*\" minlevel=\"Warn\" writeTo=\"all\"/><logger name=\"Diagnostics.Tests.*\" minlevel=\"Debug\" writeTo=\"tests\"/>",
                Target("all") + Target("tests"));

            // The logger is named after the calling class, Diagnostics.Tests.LoggingTests.
            LogManager.GetCurrentClassLogger().Debug("debug {0}", 1);
            Log<LoggingTests>.Warn("warn {0}", 2);
            Log<string>.Info("info {0}", 3);
            Log<string>.Error(new InvalidOperationException("x"), "error {0}", 4);

            // Log<T> names its logger after the full name of T. The exception is not part of the
            // layout, so the line reads only "error 4".
            Assert.Equal(new[] { "Warn|Diagnostics.Tests.LoggingTests|warn 2", "Error|System.String|error 4" }, Lines("all"));
            Assert.Equal(new[] { "Debug|Diagnostics.Tests.LoggingTests|debug 1", "Warn|Diagnostics.Tests.LoggingTests|warn 2" }, Lines("tests"));
        }

        [Fact]
        public void PredefinedConfigurationsWriteFromTheirLevels()
        {
            // Default writes from Error up and Maintenance from Info up.
            NLog.LogManager.Configuration = PredefinedConfiguration.Default.Config;
            Assert.False(LogManager.GetLogger("x").IsWarnEnabled);
            Assert.True(LogManager.GetLogger("x").IsErrorEnabled);
            NLog.LogManager.Configuration = PredefinedConfiguration.Maintenance.Config;
            Assert.False(LogManager.GetLogger("x").IsDebugEnabled);
            Assert.True(LogManager.GetLogger("x").IsInfoEnabled);
            var target = (NLog.Targets.FileTarget) PredefinedConfiguration.Maintenance.Config.FindTargetByName("logfile");
            // Nothing in the file name depends on the event, so it is rendered with an empty
            // event.
            Assert.EndsWith(@"\Logs\maintenance.logx", target.FileName.Render(NLog.LogEventInfo.CreateNullEvent()));
        }

        [Fact]
        public void TrackingEventLayoutWritesTimeLoggerSequenceMessageAndFormattedMessage()
        {
            Configure("<logger name=\"*\" writeTo=\"t\"/>", Target("t", "${trackingevent}"));
            // This is the Unix time in milliseconds before logging. The first field must fall
            // within the following minute.
            var before = (long) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
            LogManager.GetLogger("L").Info("a {0}", "b");

            string[] fields = Lines("t").Single().Split('|');
            Assert.InRange(long.Parse(fields[0]), before, before + 60000);
            // Field 3 is left unchecked. From field 4 on come the raw template, two empty fields
            // and the formatted text.
            Assert.Equal(new[] { "L", "?" }, fields.Skip(1).Take(2));
            Assert.Equal(new[] { "a {0}", "", "", "a b" }, fields.Skip(4));
        }

        [Fact]
        public void TimerConditionComparesWithTheConfigurationFileAge()
        {
            // The file is set to 5 seconds old, and timer(n) holds once it is older than n
            // seconds. So "Old" with timer(0) is ignored and "Young" with timer(3600) is kept.
            string file = Configure(
                "<logger name=\"Young\" writeTo=\"t\"><filters><when condition=\"timer(3600)\" action=\"Ignore\"/></filters></logger>"
                + "<logger name=\"Old\" writeTo=\"t\"><filters><when condition=\"timer(0)\" action=\"Ignore\"/></filters></logger>",
                Target("t"));
            File.SetLastWriteTime(file, DateTime.Now.AddSeconds(-5));
            // The first candidate does not exist, so the filter has to pass over it and take the
            // real file. LogFileUsed shows which file it took.
            NLog.LogManager.LogFactory.SetCandidateConfigFilePaths(new[] { Path.Combine(_dir, "none.config"), file });
            // Resetting the filter makes it choose the file afresh instead of keeping a choice
            // from an earlier test.
            TimerFilter.Reset();
            try
            {
                LogManager.GetLogger("Young").Info("kept");
                LogManager.GetLogger("Old").Info("ignored");
                Assert.Equal(new[] { "Info|Young|kept" }, Lines("t"));
                Assert.Equal(file, TimerFilter.LogFileUsed);
            }
            finally
            {
                // Restore the candidate paths and the filter state even on failure, since both are
                // global.
                NLog.LogManager.LogFactory.ResetCandidateConfigFilePath();
                TimerFilter.Reset();
            }
        }

        [Fact]
        public void TimerConditionWithoutAConfigurationFileKeepsTheMessage()
        {
            Configure("<logger name=\"Young\" writeTo=\"t\"><filters><when condition=\"timer(3600)\" action=\"Ignore\"/></filters></logger>", Target("t"));
            // No candidate exists, and a timer condition with no file to measure lets the message
            // through.
            NLog.LogManager.LogFactory.SetCandidateConfigFilePaths(new[] { Path.Combine(_dir, "none.config") });
            TimerFilter.Reset();
            try
            {
                LogManager.GetLogger("Young").Info("kept");
                Assert.Equal(new[] { "Info|Young|kept" }, Lines("t"));
            }
            finally
            {
                NLog.LogManager.LogFactory.ResetCandidateConfigFilePath();
                TimerFilter.Reset();
            }
        }

        [Fact]
        public void ColoredConsoleTargetWritesToTheChosenStream()
        {
            var error = new StringWriter();
            TextWriter old = Console.Error;
            Console.SetError(error);
            try
            {
                Configure("<logger name=\"*\" writeTo=\"c\"/>", "<target name=\"c\" type=\"ColoredConsole\" errorStream=\"true\" layout=\"${logger}:${message}\"/>");
                // Through the extension, "ColoredConsole" resolves to the library's own target
                // type.
                Assert.IsType<VALVAVEL.Core.Diagnostics.LoggingV4.Win32.Targets.ColoredConsoleTarget>(NLog.LogManager.Configuration.FindTargetByName("c"));
                LogManager.GetLogger("C").Warn("to stderr");
                // Flush while stderr is still redirected, so the line lands in the StringWriter.
                NLog.LogManager.Flush();
            }
            finally
            {
                Console.SetError(old);
            }
            Assert.Contains("C:to stderr", error.ToString());
        }
    }
}

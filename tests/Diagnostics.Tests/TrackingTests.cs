/*
 * Tests the tracking and remote-test helpers on NLog. Each test instance writes a logging config
 * that sends loggers named Tracking.* to its own temp file with the tracking event layout; Dispose
 * clears the NLog configuration and deletes both files. Analyze flushes NLog, splits each written
 * line on '|' and passes it to TrackAnalyzer, which reports how the line relates to earlier events
 * and the time elapsed. The remote-test parameter tests check the string form and the binary form
 * across cultures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VALVAVEL.Core.Diagnostics.LoggingV4.Config;
using VALVAVEL.Core.Diagnostics.RemoteTestingV4;
using VALVAVEL.Core.Diagnostics.TrackingV4;
using Xunit;

namespace Diagnostics.Tests
{
    public class TrackingTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "track-" + Guid.NewGuid().ToString("N") + ".log");

        public TrackingTests()
        {
            // The config is written next to the log file, so Dispose can delete both by name.
            string config = _file + ".config";
            // The extensions entry names the assembly that the ${trackingevent} layout is expected
            // to come from.
            File.WriteAllText(config, "<logging><extensions><add assembly=\"Valvavel.Core.Diagnostics\"/></extensions><targets>"
                + "<target name=\"t\" type=\"File\" fileName=\"" + _file + "\" layout=\"${trackingevent}\"/></targets>"
                + "<rules><logger name=\"Tracking.*\" writeTo=\"t\"/></rules></logging>");
            NLog.LogManager.Configuration = new XmlLoggingConfiguration(config).Config;
        }

        public void Dispose()
        {
            // The configuration is cleared before the files are deleted, so the file target stops
            // writing to the log file first.
            NLog.LogManager.Configuration = null;
            File.Delete(_file);
            File.Delete(_file + ".config");
        }

        private List<string> Analyze()
        {
            // Flush gets buffered events into the file before it is read.
            NLog.LogManager.Flush();
            var analyzer = new TrackAnalyzer();
            var results = new List<string>();
            foreach (string line in File.ReadAllLines(_file))
            {
                string[] f = line.Split('|');
                // Each result reads State:Message:relation type:elapsed is non-negative, with
                // fields taken from the split line at the TrackInfos indices.
                analyzer.ProcessLine(line, (type, l, elapsed) => results.Add(f[(int) TrackInfos.State] + ":" + f[(int) TrackInfos.Message] + ":" + type + ":" + (elapsed >= 0)));
            }
            return results;
        }

        [Fact]
        public void TrackerEventsAreReadBackWithTheirRelations()
        {
            var trackers = new Trackers();
            // The indexer returns the same tracker for the same name.
            Assert.Same(trackers["Job"], trackers["Job"]);
            // Start and Check on id "a" are related, while Check on "b" has no start and is
            // Unrelated. Stop on "a" gives two results, one against the check and one against the
            // start, and the generic Stop gives an empty message with Unrelated: six results from
            // five calls.
            trackers["Job"].Start("a", "begin {0}", 1).Check("a", "half");
            trackers["Job"].Check("b", "lonely");
            trackers["Job"].Stop("a", "end");
            trackers["Job"].Stop<TrackingTests>();

            Assert.Equal(new[]
            {
                "Start:begin 1:Initial:True", "Check:half:Start:True", "Check:lonely:Unrelated:True",
                "Stop:end:Check:True", "Stop:end:Start:True", "Stop::Unrelated:True"
            }, Analyze());
        }

        [Fact]
        public void ScopeWritesStartChecksAndStopOnDispose()
        {
            // Disposing the scope writes its Stop, which is then reported against both the check
            // and the start.
            using (ITrackerScope scope = new TrackerScopes()["Scope"].Start("go"))
            {
                scope.Check("file.cs", 12, "step {0}", 2);
            }
            NLog.LogManager.Flush();
            string[] lines = File.ReadAllLines(_file);
            // The second line is the check; field 1 is the logger name, which is the tracker name
            // with the Tracking. prefix.
            string[] check = lines[1].Split('|');
            Assert.Equal(new[] { "Tracking.Scope", "Scope", "file.cs", "12", "Check", "step 2" },
                new[] { check[1], check[(int) TrackInfos.Scope], check[(int) TrackInfos.File], check[(int) TrackInfos.Line], check[(int) TrackInfos.State], check[(int) TrackInfos.Message] });
            Assert.Equal(new[] { "Start:go:Initial:True", "Check:step 2:Start:True", "Stop::Check:True", "Stop::Start:True" }, Analyze());
        }

        [Fact]
        public void RemoteTestParametersRoundTripTheirStringForm()
        {
            var parameters = new RemoteTestParameters { { "s", "x" }, { "n", 5 }, { "d", 1.5 }, { "b", true }, { "t", new DateTime(2024, 2, 3, 4, 5, 6) } };
            string text = parameters.ToString();
            // Each entry is written as name|type|value. A DateTime keeps only its date, so its
            // time of day is lost when it is read back.
            Assert.Equal("s|string|x|n|int|5|d|double|1.5|b|bool|true|t|date|2024-02-03", text);

            var back = new RemoteTestResults(text);
            Assert.Equal(new object[] { "x", 5, 1.5, true, new DateTime(2024, 2, 3) }, back.Values);
            // An empty string gives an empty collection.
            Assert.Empty(new RemoteTestParameters(""));
            // A long value is refused with ArgumentOutOfRangeException when the text is built.
            Assert.Throws<ArgumentOutOfRangeException>(() => new RemoteTestParameters { { "l", 5L } }.ToString());
        }

        [Fact]
        public void RemoteTestParametersReadTheirNumbersInAnyCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The number text must still read back as 0.125 under a culture that uses a comma for
            // decimals; finally restores the thread's culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(0.125, new RemoteTestParameters(new RemoteTestParameters { { "ratio", 0.125 } }.ToString())["ratio"]);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RemoteTestParametersSentInOneCultureAreReadInAnother()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            var stream = new MemoryStream();
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                // Written under one culture and read under another, the binary form must keep the
                // double 0.1 + 0.2 exactly, the decimal and the full DateTime with its time.
                formatter.Serialize(stream, new RemoteTestParameters { { "d", 0.1 + 0.2 }, { "m", 1.5m }, { "t", new DateTime(2024, 2, 3, 4, 5, 6) } });
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                stream.Position = 0;
                Assert.Equal(new object[] { 0.1 + 0.2, 1.5m, new DateTime(2024, 2, 3, 4, 5, 6) }, ((RemoteTestParameters) formatter.Deserialize(stream)).Values);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}

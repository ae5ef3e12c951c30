using System;
using System.Collections.Generic;
using Valvavel.Core.Common.ResourceUpdate;
using Xunit;

namespace Core.Tests
{
    public class UpdateManagerTests
    {
        /// <summary>Update steps as a schema owner would write them.</summary>
        public class Steps
        {
            public readonly List<string> Done = new List<string>();

            [UpdateFromVersion("1.0.0.0"), UpdateToVersion("1.1.0.0")]
            public void To11() { Done.Add("1.1"); }

            [UpdateFromVersion("1.1.0.0"), UpdateToVersion("2.0.0.0")]
            public void To20() { Done.Add("2.0"); }

            [UpdateFromVersion("2.0.0.0"), UpdateToVersion("2.1.0.0")]
            public void To21() { Done.Add("2.1"); }

            /// <summary>
            /// A step with no target version is never chosen; "never" must not appear in Done.
            /// </summary>
            [UpdateFromVersion("1.0.0.0")]
            public void NoTarget() { Done.Add("never"); }
        }

        private static ResourceVersion V(string v) { return new ResourceVersion(v); }

        [Fact]
        public void EnsureVersionRunsTheShortestChainOfStepsAndReportsProgress()
        {
            var steps = new Steps();
            var provider = new DefaultUpdateProcedureProvider();
            provider.AddActionObject(steps);
            var progress = new List<string>();
            // Going from 1.0 to 2.1 takes three steps, and each progress report carries the count
            // so far, the total and that step's target.
            new UpdateManager().EnsureVersion(provider, V("1.0.0.0"), V("2.1.0.0"), UpdateCompatibilitySetting.Exact,
                (s, e) => progress.Add(e.Processed + "/" + e.Total + " " + e.ScriptInfo.TargetVersion));
            Assert.Equal(new[] { "1.1", "2.0", "2.1" }, steps.Done);
            Assert.Equal(new[] { "1/3 1.1.0.0", "2/3 2.0.0.0", "3/3 2.1.0.0" }, progress);
        }

        /// <summary>
        /// The current version meeting the target runs nothing. AcceptHigherVersion lets 3.0 stand
        /// for 2.1 but still runs 2.0 to 2.1. OnlyConsiderMajor treats 2.5 as 2.1. The last three
        /// cases fix which steps the backward-compatibility settings choose.
        /// </summary>
        [Theory]
        [InlineData("2.1.0.0", "2.1.0.0", UpdateCompatibilitySetting.Exact, "")]
        [InlineData("2.0.0.0", "2.1.0.0", UpdateCompatibilitySetting.AcceptHigherVersion, "2.1")]
        [InlineData("3.0.0.0", "2.1.0.0", UpdateCompatibilitySetting.AcceptHigherVersion, "")]
        [InlineData("3.0.0.0", "2.0.0.0", UpdateCompatibilitySetting.AcceptHigherVersion | UpdateCompatibilitySetting.OnlyConsiderMajor, "")]
        [InlineData("2.5.0.0", "2.1.0.0", UpdateCompatibilitySetting.OnlyConsiderMajor, "")]
        [InlineData("1.0.0.0", "1.0.7.0", UpdateCompatibilitySetting.UseRevisionBackwardCompatibility, "1.1")]
        [InlineData("1.0.0.0", "1.0.5.0", UpdateCompatibilitySetting.UseMajorVersionBackwardCompatibility, "1.1")]
        [InlineData("1.0.0.0", "2.0.5.0", UpdateCompatibilitySetting.UseRevisionBackwardCompatibility, "1.1 2.0")]
        public void CompatibilitySettingsChooseWhichStepsRun(string from, string to, UpdateCompatibilitySetting setting, string expected)
        {
            var steps = new Steps();
            var provider = new DefaultUpdateProcedureProvider();
            provider.AddActionObject(steps);
            new UpdateManager().EnsureVersion(provider, V(from), V(to), setting);
            Assert.Equal(expected, string.Join(" ", steps.Done));
        }

        [Fact]
        public void MissingStepsHigherVersionsAndCancellingStopTheUpdate()
        {
            var steps = new Steps();
            var provider = new DefaultUpdateProcedureProvider();
            provider.AddActionObject(steps);
            var manager = new UpdateManager();
            // No step starts at 0.9, so no chain exists.
            Assert.Throws<InvalidOperationException>(() => manager.EnsureVersion(provider, V("0.9.0.0"), V("1.1.0.0"), UpdateCompatibilitySetting.Exact));
            // Under Exact, a current version above the target is an error and not a no-op.
            Assert.Throws<InvalidOperationException>(() => manager.EnsureVersion(provider, V("3.0.0.0"), V("2.1.0.0"), UpdateCompatibilitySetting.Exact));
            Assert.Throws<InvalidOperationException>(() => manager.EnsureVersion(provider, V("0.9.0.0"), V("2.1.0.0"), UpdateCompatibilitySetting.UseMajorVersionBackwardCompatibility));
            // The report with Processed 2 comes before the second step runs, so cancelling there
            // leaves only "1.1" done. The refused calls above ran no step at all.
            Assert.Throws<OperationCanceledException>(() => manager.EnsureVersion(provider, V("1.0.0.0"), V("2.0.0.0"), UpdateCompatibilitySetting.Exact,
                (s, e) => e.Cancel = e.Processed == 2));
            Assert.Equal(new[] { "1.1" }, steps.Done);
        }
    }
}

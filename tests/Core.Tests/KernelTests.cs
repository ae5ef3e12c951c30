using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Castle.Core;
using Castle.MicroKernel;
using Valvavel.Core.Common;
using Valvavel.Core.Components;
using Valvavel.Core.Components.Fragments;
using Valvavel.Core.Components.Fragments.Config;
using Xunit;

namespace Core.Tests
{
    public interface ITestKernel { }

    public class Counter
    {
        public int Total;
        public int Add(int a, int b) { Total += a + b; return Total; }
    }

    public class KernelTests
    {
        /// <summary>
        /// Fragment samples are copied beside the test binaries; the bootstrapper test reads them
        /// as well.
        /// </summary>
        internal static string Samples(string sub) { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Samples", sub); }

        private class TestKernel : ITestKernel { }

        [Fact]
        public void RealmRegistersGetsAndTryGetsOneKernelPerInterface()
        {
            IRealm realm = Realm.Default;
            var kernel = new TestKernel();
            ITestKernel found;
            // Before registration, TryGetKernel returns false instead of throwing.
            Assert.False(realm.TryGetKernel(out found));
            realm.RegisterKernel<ITestKernel>(kernel);
            try
            {
                Assert.Same(kernel, realm.GetKernel<ITestKernel>());
                Assert.True(realm.TryGetKernel(out found));
                Assert.Same(kernel, found);
                // A realm holds at most one kernel per interface; a second registration is refused
                // whether it passes a new object or the same one.
                Assert.Throws<ArgumentException>(() => realm.RegisterKernel<ITestKernel>(new TestKernel()));
                Assert.Throws<ArgumentException>(() => realm.RegisterKernel(kernel));
            }
            finally
            {
                // Revoking in finally keeps a failed assertion from leaving the test kernel in the
                // shared Realm.Default.
                realm.RevokeKernelRegistration<ITestKernel>();
            }
            // After revocation GetKernel throws, while TryGetKernel would return false.
            Assert.Throws<KeyNotFoundException>(() => realm.GetKernel<ITestKernel>());
        }

        [Fact]
        public void KernelAddsAndResolvesComponentsAndInvokesTheirMethods()
        {
            var kernel = new Kernel();
            kernel.AddComponent("greeter", typeof(IGreeter), typeof(Greeter));
            // Counter is a singleton, so Total accumulates: 2+3 gives 5, then 5+3+4 gives 12.
            // Method names match without regard to case.
            kernel.AddComponent("counter", typeof(Counter), LifestyleType.Singleton);

            Assert.Equal("Hello, Bo!", kernel.GetService<IGreeter>().Greet("Bo"));
            Assert.IsType<Greeter>(kernel["greeter"]);
            Assert.IsType<Greeter>(kernel[typeof(IGreeter)]);
            Assert.Equal(5, kernel.DynamicInvoke("counter", "add", 2, 3));
            Assert.Equal(12, kernel.DynamicInvoke("counter", "Add", 3, 4));
            // The kernel registers itself under the name "MosaicoKernel".
            Assert.Same(kernel, kernel.GetService<IKernel>("MosaicoKernel"));
            Assert.Throws<Castle.MicroKernel.ComponentNotFoundException>(() => kernel["nothing"]);
        }

        [Fact]
        public void AChildKernelFindsItsParentsComponentsAndReportsUnknownOnesAsMissing()
        {
            var parent = new Kernel();
            var child = new Kernel();
            parent.AddComponent("greeter", typeof(IGreeter), typeof(Greeter));
            parent.AddChildKernel(child);

            // Name lookups on the child fall back to the parent; unknown names or types give null
            // from GetHandler, but Resolve throws.
            Assert.NotNull(child.GetHandler("greeter"));
            Assert.Null(child.GetHandler("nothing"));
            Assert.Null(child.GetHandler(typeof(ICalculator)));
            Assert.Throws<Castle.MicroKernel.ComponentNotFoundException>(() => child.Resolve<IGreeter>("nothing"));
        }

        [Fact]
        public void FragmentsAreReadInDependencyOrderAndTheirComponentsLoadOnFirstUse()
        {
            var kernel = new Kernel();
            // The return value counts the fragments registered from the folder.
            Assert.Equal(2, kernel.GetService<IConfigReader>().RegisterFragments(Samples("Fragments")));

            var registry = kernel.GetService<IRegistry>();
            var greeter = registry.Fragments.Single(f => f.Info.Id == "Core.Tests.Greeter");
            var polite = registry.Fragments.Single(f => f.Info.Id == "Core.Tests.Polite");
            // Polite depends on Greeter, so it sits one level deeper in the hierarchy.
            Assert.Equal(1, greeter.DependentFragments.HierachyLevel);
            Assert.Equal(2, polite.DependentFragments.HierachyLevel);
            Assert.Equal(FragmentLoadState.Extensions, polite.LoadState);
            // Components are not loaded when their fragment is registered.
            Assert.False(greeter.ContainedComponents[0].Loaded);

            // Resolving the dependent component loads the component it depends on as well.
            Assert.Equal("Dear guest. Hello, Ann!", kernel.GetService<IPoliteGreeter>().Greet("Ann"));
            Assert.True(greeter.ContainedComponents[0].Loaded);
            // IPoliteGreeter is not a singleton; each request creates a new instance.
            Assert.NotSame(kernel.GetService<IPoliteGreeter>(), kernel.GetService<IPoliteGreeter>());

            var point = registry.GetExtensionPoint("Core.Tests.Greetings");
            // The extension point has exactly one extender, and it knows the fragment that
            // declared it.
            var extension = Assert.IsType<GreetingExtension>(Assert.Single(point.Extenders));
            Assert.Equal("Good morning", extension.Text);
            Assert.Same(polite, extension.ContainingFragment);
        }

        /// <summary>
        /// Dependency groups match without regard to case; a group no fragment uses registers none.
        /// </summary>
        [Theory]
        [InlineData("Base", 1)]
        [InlineData("base", 1)]
        [InlineData("Other", 0)]
        public void FilterKeepsOnlyFragmentsOfTheAllowedDependencyGroups(string group, int expected)
        {
            var kernel = new Kernel();
            var filter = new ConfigurationFileFilter { FileWildcard = "greeter.frgx" };
            filter.AllowedDependencyGroups.Add(group);
            Assert.Equal(expected, kernel.GetService<IConfigReader>().RegisterFragments(Samples("Fragments"), filter));
        }

        [Fact]
        public void DuplicateFilterEntriesAndMissingFoldersAreRejected()
        {
            var reader = new Kernel().GetService<IConfigReader>();
            var filter = new ConfigurationFileFilter();
            // The same entry twice in a filter list is refused when reading starts.
            filter.AllowedCompanies.Add("A");
            filter.AllowedCompanies.Add("A");
            Assert.Throws<ArgumentException>(() => reader.RegisterFragments(Samples("Fragments"), filter));
            Assert.Throws<ArgumentException>(() => reader.RegisterFragments(Samples("NoSuchFolder")));
        }

        [Fact]
        public void AFragmentWhoseDependencyIsMissingIsRefused()
        {
            var reader = new Kernel().GetService<IConfigReader>();
            // The Polite folder alone lacks the Greeter fragment it depends on; only the message
            // text is fixed, not the exception type.
            var ex = Assert.ThrowsAny<Exception>(() => reader.RegisterFragments(Samples("Fragments/Polite")));
            Assert.Contains("Could not resolve reference", ex.Message);
        }
    }
}

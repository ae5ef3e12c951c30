using System;
using System.Collections.Generic;
using System.IO;
using Castle.MicroKernel;
using Valvavel.Core.Bootstrapping;
using Valvavel.Core.Common;
using Valvavel.Core.Components;
using Xunit;

namespace Core.Tests
{
    public class BootstrapperTests
    {
        // Bootstrapper.Instance can be initialized once per process, so one test walks the whole start.
        [Fact]
        public void BootstrapperCreatesRegistersAndFillsTheKernelsOnce()
        {
            // Bootstrapper.Instance is shared by the whole process, and each of its Initialize
            // calls is accepted only once.
            var bootstrapper = Bootstrapper.Instance;
            var extraPath = Path.Combine(Path.GetTempPath(), "core-tests-path");
            bootstrapper.InitializeSearchPath(new[] { AppDomain.CurrentDomain.BaseDirectory });
            bootstrapper.InitializeEnvironment(new[] { extraPath });
            // The extra folder is put in front of PATH, followed by the path separator.
            Assert.StartsWith(extraPath + Path.PathSeparator, Environment.GetEnvironmentVariable("PATH"));

            // Each key is a fragment file wildcard, and its value lists the folders to search.
            var fragments = new Dictionary<string, IEnumerable<string>> { { "greeter.frgx", new[] { KernelTests.Samples("Fragments") } } };
            bootstrapper.InitializeKernels<Realm>(new[] { new KernelInfo(typeof(IDynamicInvocator), typeof(Kernel), fragments) });

            var kernel = (Kernel)Realm.Default.GetKernel<IDynamicInvocator>();
            Assert.Equal("Hello, Cy!", kernel.GetService<IGreeter>().Greet("Cy"));

            // A second initialization is refused, and the message is compared exactly.
            var again = Assert.Throws<BootstrapperInitializationException>(() => bootstrapper.InitializeKernels<Realm>(new IKernelInfo[0]));
            Assert.Equal("The kernels have already been initialized.", again.Message);
            Assert.Throws<BootstrapperInitializationException>(() => bootstrapper.InitializeSearchPath(new string[0]));
            // Realm.Default is shared with other tests, so the registration must not outlive this
            // test.
            Realm.Default.RevokeKernelRegistration<IDynamicInvocator>();
        }
    }
}

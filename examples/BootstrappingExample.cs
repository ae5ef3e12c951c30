using System;
using System.Collections.Generic;
using System.IO;
using Valvavel.Core.Bootstrapping;
using Valvavel.Core.Common;
using Valvavel.Core.Components;

/// <summary>The bootstrapper creates a kernel, registers it with the realm and registers the fragments of core/.</summary>
public static class BootstrappingExample
{
    public static int Run(string[] args)
    {
        string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "core");
        // The key is the file pattern and the value the folders searched for it, here only core/.
        var fragments = new Dictionary<string, IEnumerable<string>> { { "*.frgx", new[] { folder } } };
        Bootstrapper.Instance.InitializeKernels<Realm>(new[] { new KernelInfo(typeof(IDynamicInvocator), typeof(Kernel), fragments) });

        // The cast assumes the kernel registered for IDynamicInvocator is the Kernel type given in
        // KernelInfo.
        var kernel = (Kernel) Realm.Default.GetKernel<IDynamicInvocator>();
        Console.WriteLine("kernel registered with the realm: {0}", kernel.GetType().FullName);
        Console.WriteLine(kernel.GetService<CoreSample.IClock>().Tell(new DateTime(2024, 5, 1, 7, 15, 0)));
        return 0;
    }
}

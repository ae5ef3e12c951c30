using System;
using System.IO;
using System.Linq;
using Valvavel.Core.Common;
using Valvavel.Core.Components.Fragments;

/// <summary>A kernel reads the fragment file core/clock.frgx and resolves the component it declares.</summary>
public static class CoreExample
{
    public static int Run(string[] args)
    {
        string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "core");
        var kernel = new Kernel();
        int fragments = kernel.GetService<IConfigReader>().RegisterFragments(folder);
        // First and index 0 throw unless at least one fragment with at least one component was
        // read.
        var component = kernel.GetService<IRegistry>().Fragments.First().ContainedComponents[0];
        Console.WriteLine("fragments read: {0}, component '{1}' loaded: {2}", fragments, component.Name, component.Loaded);

        // Loaded is printed before this call and after it, so the output shows whether resolving
        // the service loads the component.
        CoreSample.IClock clock = kernel.GetService<CoreSample.IClock>();
        Console.WriteLine(clock.Tell(new DateTime(2024, 5, 1, 9, 30, 0)));
        Console.WriteLine("component '{0}' loaded: {1}, by name: {2}", component.Name, component.Loaded, kernel.DynamicInvoke("clock", "Tell", new DateTime(2024, 5, 1, 18, 5, 0)));
        return 0;
    }
}

namespace CoreSample
{
    public interface IClock
    {
        string Tell(DateTime time);
    }

    /// <summary>The component declared in core/clock.frgx.</summary>
    public class TalkingClock : IClock
    {
        public string Tell(DateTime time)
        {
            // HH is the 24-hour clock, so 18:05 gives "It is 18:05."
            return string.Format("It is {0:HH:mm}.", time);
        }
    }
}

using System;

namespace Valvavel.Examples
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The first argument picks the example. The full array is passed on, so each example
            // reads its own options from args[1] onward.
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "diagnostics": return DiagnosticsExample.Run(args);
                case "core": return CoreExample.Run(args);
                case "bootstrapping": return BootstrappingExample.Run(args);
                case "presentation": return PresentationExample.Run(args);
                case "vectorgraphics": return VectorGraphicsExample.Run(args);
                case "persistence": return PersistenceExample.Run(args);
                default:
                    Console.Error.WriteLine("usage: Valvavel.Examples.exe diagnostics|core|bootstrapping|presentation|vectorgraphics|persistence");
                    // Exit code 2 marks a usage error, apart from the 1 the vector graphics
                    // example returns for a missing file.
                    return 2;
            }
        }
    }
}

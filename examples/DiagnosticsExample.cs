using System;
using System.IO;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using VALVAVEL.Core.Diagnostics.LoggingV4.Config;
using VALVAVEL.Core.Diagnostics.TrackingV4;

/// <summary>Configures logging from diagnostics/logging.config, logs a line and a tracked job, reads them back.</summary>
public static class DiagnosticsExample
{
    public static int Run(string[] args)
    {
        string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "diagnostics");
        NLog.LogManager.Configuration = new XmlLoggingConfiguration(Path.Combine(folder, "logging.config")).Config;

        Log<Program>.Info("Hello from {0}", "Log<T>");
        new Trackers()["Example"].Start("job", "begin").Stop("job", "end");
        // Flushes before the log files are read back, so buffered entries are already written.
        NLog.LogManager.Flush();

        Console.WriteLine(File.ReadAllText(Path.Combine(folder, "example.log")).Trim());
        var analyzer = new TrackAnalyzer();
        foreach (string line in File.ReadAllLines(Path.Combine(folder, "tracking.log")))
        {
            // Assumes pipe-separated tracking lines; the field at position TrackInfos.State is
            // printed.
            analyzer.ProcessLine(line, (type, l, elapsed) => Console.WriteLine("{0} {1} after {2} ms", l.Split('|')[(int) TrackInfos.State], type, elapsed));
        }
        return 0;
    }

    /// <summary>
    /// Serves only as the type argument of Log&lt;T&gt;.
    /// </summary>
    private class Program { }
}

namespace VALVAVEL.Core.Diagnostics.LoggingV4
{
    /// <summary>
    /// This library's logger: an NLog Logger, created and configured by NLog's LogFactory through
    /// LogManager.
    /// </summary>
    public class Logger : NLog.Logger
    {
    }
}

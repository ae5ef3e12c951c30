namespace VALVAVEL.Core.Diagnostics.LoggingV4
{
    /// <summary>
    /// This library's log levels; Level gives the NLog level each one stands for.
    /// </summary>
    public sealed class LogLevel
    {
        public static readonly LogLevel Trace = new LogLevel(NLog.LogLevel.Trace);
        public static readonly LogLevel Debug = new LogLevel(NLog.LogLevel.Debug);
        public static readonly LogLevel Info = new LogLevel(NLog.LogLevel.Info);
        public static readonly LogLevel Warn = new LogLevel(NLog.LogLevel.Warn);
        public static readonly LogLevel Error = new LogLevel(NLog.LogLevel.Error);
        public static readonly LogLevel Fatal = new LogLevel(NLog.LogLevel.Fatal);
        public static readonly LogLevel Off = new LogLevel(NLog.LogLevel.Off);

        /// <summary>
        /// The constructor is private, so only these seven instances exist and they compare by
        /// reference.
        /// </summary>
        private LogLevel(NLog.LogLevel level)
        {
            Level = level;
        }

        public NLog.LogLevel Level { get; private set; }

        public override string ToString()
        {
            // Prints the NLog level's name.
            return Level.ToString();
        }
    }
}

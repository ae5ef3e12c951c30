namespace Valvavel.Bootstrapper.UI.Common
{
    /// <summary>
    /// Result of locating the database: whether a single place installation on another machine
    /// uses it. Until a check has run, Initialized is false and the result is not used.
    /// </summary>
    public class DBLocateHelper
    {
        private static readonly DBLocateHelper _instance = new DBLocateHelper();

        public static DBLocateHelper Instance => _instance;

        public bool Initialized { get; private set; }

        public bool CheckResult { get; private set; }

        public string MachineName { get; private set; }
    }
}

using System;
using System.IO;

namespace SharpVectors
{
    /// <summary>Where the running program is: the user agent's and user's style sheets sit beside it.</summary>
    public static class ApplicationContext
    {
        public static DirectoryInfo ExecutableDirectory
        {
            get { return new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); }
        }
    }
}

using System;
using System.IO;

namespace Valvavel.Bootstrapper.Engine {
    /// <summary>
    /// Contains methods for process datapaths
    /// </summary>
    public static class DataPath {

        /// <summary>
        /// Determines whether the file path is local.
        /// </summary>
        /// <param name="dataPath">The data path.</param>
        /// <returns>
        ///   <c>true</c> if [is local path] [the specified data path]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsLocalPath(string dataPath) {
            // Null or empty is neither local nor UNC, so every classifier here returns false for
            // it.
            if (IsNullOrEmpty(dataPath))
                return false;

            // Rooted and not starting with two backslashes, so "C:\Data" is local while
            // "\\server\share" is not; a drive-relative form like "\Data" is rooted too and also
            // counts as local.
            return IsPathRooted(dataPath) && !dataPath.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines whether [is unc path] [the specified data path].
        /// </summary>
        /// <param name="dataPath">The data path.</param>
        /// <returns>
        ///   <c>true</c> if [is unc path] [the specified data path]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsUncPath(string dataPath) {
            if (IsNullOrEmpty(dataPath))
                return false;

			// if only both \\ are provided
	        if (dataPath.Equals(@"\\"))
		        return false;

            // A UNC path must be rooted and begin with two backslashes; the bare "\\" was already
            // rejected above.
            return IsPathRooted(dataPath) && dataPath.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines whether the data path is null or a empty string.
        /// </summary>
        /// <param name="dataPath">The data path.</param>
        /// <returns>
        ///   <c>true</c> if [is null or empty] [the specified data path]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNullOrEmpty(string dataPath) {
            return string.IsNullOrEmpty(dataPath);
        }

        /// <summary>
        /// Compares two path with local or unc path.
        /// </summary>
        /// <param name="dataPath1">The data path1.</param>
        /// <param name="dataPath2">The data path2.</param>
        /// <returns>
        ///   <c>true</c> if the are equal, otherwise <c>false</c>.
        /// </returns>
        public static bool Compare(string dataPath1, string dataPath2) {
            // Only paths of the same kind can match, so a local path never equals a UNC path even
            // when both point to the same place. Two null paths also return false.
            if ((IsLocalPath(dataPath1) && IsLocalPath(dataPath2)) || (IsUncPath(dataPath1) && IsUncPath(dataPath2))) {
                // Plain case-insensitive text compare with no normalization, so "C:\Data\" and
                // "C:\Data" are treated as different.
                if (string.Compare(dataPath1, dataPath2, StringComparison.OrdinalIgnoreCase) != 0)
                    return false;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified data path is rooted.
        /// </summary>
        /// <param name="dataPath">The data path.</param>
        /// <returns>
        ///   <c>true</c> if the specified data path is rooted; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsPathRooted(string dataPath) {
            return Path.IsPathRooted(dataPath);
        }
    }
}

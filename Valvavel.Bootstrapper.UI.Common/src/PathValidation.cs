using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Valvavel.Bootstrapper.UI.Common
{
    /// <summary>
    /// Checks of a folder chosen for installation, data or download. The valid characters are given
    /// as a regular expression character set and compared without regard to case.
    /// </summary>
    public static class PathValidation
    {
        /// <summary>
        /// True for a path on a local fixed drive; network paths and removable drives are not local.
        /// </summary>
        public static bool IsLocalPath(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || path.StartsWith(@"\\", StringComparison.Ordinal) || !Path.IsPathRooted(path))
                {
                    return false;
                }
                return new DriveInfo(Path.GetPathRoot(path)).DriveType == DriveType.Fixed;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsPathNotTooLong(string path, int maxLength)
        {
            return path != null && path.Length <= maxLength;
        }

        /// <summary>
        /// True when the path is a drive's root folder itself; the drive's root is handed back.
        /// </summary>
        public static bool IsDirectOnRoot(string path, ref string rootDriveName)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            try
            {
                rootDriveName = Path.GetPathRoot(path);
            }
            catch (ArgumentException)
            {
                return false;
            }
            string folder = path.TrimEnd('\\', '/');
            return folder.Length == 0 || string.Equals(folder, (rootDriveName ?? string.Empty).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Tries to create and delete a file in the path, or in its nearest existing parent folder
        /// when the path does not exist yet.
        /// </summary>
        public static bool HasWriteAccess(string path)
        {
            try
            {
                var directory = new DirectoryInfo(path);
                while (directory != null && !directory.Exists)
                {
                    directory = directory.Parent;
                }
                if (directory == null)
                {
                    return false;
                }
                string testFile = Path.Combine(directory.FullName, Path.GetRandomFileName());
                using (File.Create(testFile, 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool AreCharactersValid(string path, string validCharacters)
        {
            return path != null && Regex.IsMatch(path, "^[" + validCharacters + "]*$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Every character of the path outside the valid set, each named once.
        /// </summary>
        public static string[] GetInvalidCharactersUsedInPath(string path, string validCharacters)
        {
            var valid = new Regex("^[" + validCharacters + "]$", RegexOptions.IgnoreCase);
            return (path ?? string.Empty).Select(c => c.ToString()).Where(c => !valid.IsMatch(c)).Distinct().ToArray();
        }
    }
}

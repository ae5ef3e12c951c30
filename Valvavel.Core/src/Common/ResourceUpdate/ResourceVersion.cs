using System;
using System.Globalization;

namespace Valvavel.Core.Common.ResourceUpdate
{
    /// <summary>
    /// The version of a resource (e.g. a database schema): Major.Minor.Build.Revision, compared part by part.
    /// </summary>
    [Serializable]
    public sealed class ResourceVersion : IComparable<ResourceVersion>
    {
        private readonly Version _version;

        /// <summary>
        /// Needs two to four numeric parts. Parts left out stay -1, so "1.2" has Build -1 and ranks
        /// below "1.2.0".
        /// </summary>
        public ResourceVersion(string version)
        {
            _version = new Version(version);
        }

        /// <summary>
        /// Each part must be 0 or more, otherwise Version throws ArgumentOutOfRangeException.
        /// </summary>
        public ResourceVersion(int major, int minor, int build, int revision)
        {
            _version = new Version(major, minor, build, revision);
        }

        public int Major { get { return _version.Major; } }

        public int Minor { get { return _version.Minor; } }

        public int Build { get { return _version.Build; } }

        public int Revision { get { return _version.Revision; } }

        public int CompareTo(ResourceVersion other)
        {
            // Any instance ranks above null.
            return ReferenceEquals(other, null) ? 1 : _version.CompareTo(other._version);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ResourceVersion;
            // Uses the same rule as ==, so "1.2" and "1.2.0" are not equal.
            return !ReferenceEquals(other, null) && _version.Equals(other._version);
        }

        public override int GetHashCode()
        {
            return _version.GetHashCode();
        }

        public override string ToString()
        {
            return _version.ToString();
        }

        /// <summary>
        /// Two nulls are equal and null ranks below any instance. This lets every operator accept
        /// null on either side.
        /// </summary>
        private static int Compare(ResourceVersion left, ResourceVersion right)
        {
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null) ? 0 : -1;
            return left.CompareTo(right);
        }

        public static bool operator ==(ResourceVersion left, ResourceVersion right) { return Compare(left, right) == 0; }
        public static bool operator !=(ResourceVersion left, ResourceVersion right) { return Compare(left, right) != 0; }
        public static bool operator >(ResourceVersion left, ResourceVersion right) { return Compare(left, right) > 0; }
        public static bool operator <(ResourceVersion left, ResourceVersion right) { return Compare(left, right) < 0; }
        public static bool operator >=(ResourceVersion left, ResourceVersion right) { return Compare(left, right) >= 0; }
        public static bool operator <=(ResourceVersion left, ResourceVersion right) { return Compare(left, right) <= 0; }
    }
}

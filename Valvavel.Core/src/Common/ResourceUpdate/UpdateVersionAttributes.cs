using System;

namespace Valvavel.Core.Common.ResourceUpdate
{
    /// <summary>
    /// Marks an update method with the version it updates from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class UpdateFromVersionAttribute : Attribute
    {
        private readonly ResourceVersion _sourceVersion;

        public UpdateFromVersionAttribute(string sourceVersion)
        {
            _sourceVersion = new ResourceVersion(sourceVersion);
        }

        public ResourceVersion SourceVersion { get { return _sourceVersion; } }
    }

    /// <summary>
    /// Marks an update method with the version it updates to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class UpdateToVersionAttribute : Attribute
    {
        private readonly ResourceVersion _targetVersion;

        public UpdateToVersionAttribute(string targetVersion)
        {
            _targetVersion = new ResourceVersion(targetVersion);
        }

        public ResourceVersion TargetVersion { get { return _targetVersion; } }
    }
}

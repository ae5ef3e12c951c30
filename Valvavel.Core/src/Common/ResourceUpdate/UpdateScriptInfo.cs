namespace Valvavel.Core.Common.ResourceUpdate
{
    /// <summary>
    /// One update step: the method that brings a resource from the source version to the target version.
    /// </summary>
    public class UpdateScriptInfo
    {
        private readonly ResourceVersion _sourceVersion;
        private readonly ResourceVersion _targetVersion;
        private readonly UpdateMethod _method;

        public UpdateScriptInfo(ResourceVersion sourceVersion, ResourceVersion targetVersion, UpdateMethod method)
        {
            _sourceVersion = sourceVersion;
            _targetVersion = targetVersion;
            _method = method;
        }

        public ResourceVersion SourceVersion { get { return _sourceVersion; } }

        public ResourceVersion TargetVersion { get { return _targetVersion; } }

        public UpdateMethod Method { get { return _method; } }
    }
}

using System;

namespace Valvavel.Core.Common.ResourceUpdate
{
    /// <summary>
    /// Announces the update step about to run; setting <see cref="Cancel"/> stops the update before it.
    /// </summary>
    public class UpdateProgressEventArgs : EventArgs
    {
        private readonly int _total;
        private readonly int _processed;
        private readonly UpdateScriptInfo _scriptInfo;

        public UpdateProgressEventArgs(int total, int processed, UpdateScriptInfo scriptInfo)
        {
            _total = total;
            _processed = processed;
            _scriptInfo = scriptInfo;
        }

        public int Total { get { return _total; } }

        public int Processed { get { return _processed; } }

        public UpdateScriptInfo ScriptInfo { get { return _scriptInfo; } }

        public bool Cancel { get; set; }
    }
}

using System;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    /// <summary>
    /// Tells which binding changed; IsIntact is false when the components bound to it must be re-bound.
    /// </summary>
    public class BindingsChangedEventArgs : EventArgs
    {
        private IBinding _changedSource;
        private bool _isIntact;

        public BindingsChangedEventArgs(IBinding changedSource, bool isIntact)
        {
            _changedSource = changedSource;
            _isIntact = isIntact;
        }

        public IBinding ChangedSource
        {
            get { return _changedSource; }
        }

        public bool IsIntact
        {
            get { return _isIntact; }
        }
    }
}

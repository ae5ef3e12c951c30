using System;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    /// <summary>
    /// Tells which action changed; IsIntact is false when the change must reach the bound components.
    /// </summary>
    public class ActionChangedEventArgs : EventArgs
    {
        private IUIAction _changeSource;
        private bool _isIntact;

        public ActionChangedEventArgs(IUIAction changeSource, bool isIntact)
        {
            _changeSource = changeSource;
            _isIntact = isIntact;
        }

        public IUIAction ChangeSource
        {
            get { return _changeSource; }
        }

        public bool IsIntact
        {
            get { return _isIntact; }
        }
    }
}

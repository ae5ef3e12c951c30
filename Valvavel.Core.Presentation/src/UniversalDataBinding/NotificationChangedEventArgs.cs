using System;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    /// <summary>
    /// Tells which notification changed and whether the change leaves its users intact.
    /// </summary>
    public class NotificationChangedEventArgs : EventArgs
    {
        private INotification _changeSource;
        private bool _isIntact;

        public NotificationChangedEventArgs(INotification changeSource, bool isIntact)
        {
            _changeSource = changeSource;
            _isIntact = isIntact;
        }

        public INotification ChangeSource
        {
            get { return _changeSource; }
        }

        public bool IsIntact
        {
            get { return _isIntact; }
        }
    }
}

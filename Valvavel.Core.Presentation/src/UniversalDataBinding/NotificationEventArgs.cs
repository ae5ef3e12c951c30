using System;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    /// <summary>
    /// Names the notification (command) a model asks to run.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        private string _name;

        public NotificationEventArgs(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }
}

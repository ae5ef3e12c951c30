using System;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    /// <summary>
    /// Represents single default action
    /// </summary>
    public abstract class DefaultNotification : INotification, ICommonActivity
    {
        private string _name;
        private bool _isAvailable;

        #region IActivity Members
    
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
        }
    
        /// <summary>
        /// Gets a value indicating whether this instance is available.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is available; otherwise, <c>false</c>.
        /// </value>
        public bool IsAvailable
        {
            get { return _isAvailable; }
            set
            {
                // Changed is raised on every set, even when the value is unchanged. The second
                // argument is false.
                _isAvailable = value;
                ExecuteChanged(new NotificationChangedEventArgs(this, false));
            }
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of command</param>
        /// <param name="isAvailable">Is command available?</param>
        protected DefaultNotification(string name, bool isAvailable)
        {
            _name = name;
            // Assigned directly, so construction raises no Changed event.
            _isAvailable = isAvailable;
        }

        #region INotification Members

        protected virtual void ExecuteChanged(NotificationChangedEventArgs notificationChangedEventArgs)
        {
            if(Changed != null)
                Changed(this, notificationChangedEventArgs);
        }

        /// <summary>
        /// Event to be triggered when an action should be changed
        /// </summary>
        public event EventHandler<NotificationChangedEventArgs> Changed;

        /// <summary>
        /// Executes this instance.
        /// </summary>
        public virtual void Execute()
        {
        }

        #endregion
    }
}

using System;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
	/// <summary>
	/// Implementation of <see cref="DefaultModelBase" /> which supports <see cref="INotificationSupport" />
	/// </summary>
	public class DefaultModelBaseEx : DefaultModelBase, INotificationSupport
	{
		/// <summary>
		/// Executes the specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		public void Execute(string name)
		{
			// With no subscribers the request is dropped. Nothing records it for later.
			if (ExecuteRequest != null)
				ExecuteRequest(this, new NotificationEventArgs(name));
		}

	    /// <summary>
	    /// Event to be triggered when one of the models actions is exectued
	    /// </summary>
	    public event EventHandler<NotificationEventArgs> ExecuteRequest;
	}
}

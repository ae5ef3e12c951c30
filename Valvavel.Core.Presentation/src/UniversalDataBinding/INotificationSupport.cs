/*
 * Runs a notification by name and exposes an ExecuteRequest event.
 */
namespace Valvavel.Core.Presentation.UniversalDataBinding
{
	public interface INotificationSupport
	{
		void Execute(string name);
		event System.EventHandler<NotificationEventArgs> ExecuteRequest;
	}

}

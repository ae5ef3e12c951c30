/*
 * An activity that also raises Changed with notification-specific event arguments.
 */
namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    public interface INotification : ICommonActivity
	{
		event System.EventHandler<NotificationChangedEventArgs> Changed;
	}
}

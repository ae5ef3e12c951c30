/*
 * String-keyed notifications with a single Changed event for the whole dictionary.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    public interface INotificationDictionary : IDictionary<string, INotification>
	{
		event System.EventHandler<NotificationChangedEventArgs> Changed;
	}
}

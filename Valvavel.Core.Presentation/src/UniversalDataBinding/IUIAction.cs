/*
 * An activity that raises Changed with action-specific arguments, mirroring INotification.
 */
namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    public interface IUIAction : ICommonActivity
	{
		event System.EventHandler<ActionChangedEventArgs> Changed;
	}
}

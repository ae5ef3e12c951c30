/*
 * Connects a model's actions, bindings and notifications to Windows Forms components: it runs
 * actions and commands by name, refreshes or rebinds named bindings, binds a component from a
 * binding spec string, and updates the model.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    public interface IBindingRuntime
	{
		IActionDictionary ActionDictionary { get; }
		IBindingDictionary BindingDictionary { get; }
		INotificationDictionary NotificationDictionary { get; set; }
		IModel Model { get; set; }

		void RunAction(string actionName);
		void RunCommand(string commandName);

		void RegisterPropertyExtender(Component component);

		void UpdateBinding(string bindingName);
		void MakeReBinding(string bindingName);
		void PerformDependentBinding(string bindingName, bool makeReBinding);

		void PerformWinFormDataBinding(Component component, string bindingSpec);
		void UpdateModel();

		/// <summary>
		/// These methods have EventHandler signatures, so they can be subscribed to the Changed and
		/// execute events of the dictionaries, notifications and model provider.
		/// </summary>
		void ActionsChanged(object sender, ActionChangedEventArgs e);
		void ActionExecute(object sender, ActionEventArgs e);
		void BindingsChanged(object sender, BindingsChangedEventArgs e);
		void CommandsChanged(object sender, NotificationChangedEventArgs e);
		void CommandExecute(object sender, NotificationEventArgs e);
		void ModelChanged(object sender, ModelChangedEventArgs e);

	}
}

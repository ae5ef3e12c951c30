/*
 * Internal contract for attaching a binding spec string to a component and reading it back,
 * holding a model provider and notification dictionary, and running actions, commands and binding
 * updates by name.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    internal interface ILuxDataBinding
    {
        string GetLuxDataBinding(Component component);
        void SetLuxDataBinding(Component c, string bindingSpec);
        IModelProvider ModelProvider { get; set; }
        INotificationDictionary NotificationDictionary { get; set; }
        void RunAction(string actionName);
        void RunCommand(string commandName);
        void UpdateBinding(string bindingName);
        void MakeReBinding(string bindingName);
        void DependentBinding(string bindingName, bool makeReBinding);
	}
}

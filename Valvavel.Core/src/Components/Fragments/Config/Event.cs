using System;

using Valvavel.Core.Common;

namespace Valvavel.Core.Components.Fragments.Config
{
	/// <summary>
	/// A configured event whose Action names a component and method to call through the kernel.
	/// </summary>
	public class Event
	{
		private string _name;
		private string _action;
		private string _handler;
		private ParameterCollection _parameters = new ParameterCollection();
		
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string Handler
		{
			get { return _handler; }
			set { _handler = value; }
		}

		public string Action
		{
			get { return _action; }
			set { _action = value; }
		}

		public ParameterCollection Parameters
		{
			get { return _parameters; }
		}

		/// <summary>
		/// Invokes an event (with Handler DynamicInvoke and specified action). Returns value of method that was invoked or throws exception on error.
		/// </summary>
		/// <param name="kernel">kernel used to invoke (usually DynamicInvoke)</param>
		/// <returns>value of 'component.method' method</returns>
		public object Invoke(IDynamicInvocator kernel)
		{
			if (kernel == null)
				throw new ArgumentNullException("kernel");

			string component;
			string method;
			object[] parameters;

			this.RewriteParams(out component, out method, out parameters);

			return kernel.DynamicInvoke(component, method, parameters);
		}

		/// <summary>
		/// Invokes an event (with Handler DynamicInvoke and specified action) asynchronously.
		/// This method does not block execution.
		/// </summary>
		/// <param name="kernel">kernel used to invoke</param>
		public void InvokeAsync(IDynamicInvocator kernel)
		{
			if (kernel == null)
				throw new ArgumentNullException("kernel");

			string component;
			string method;
			object[] parameters;

			this.RewriteParams(out component, out method, out parameters);

			kernel.DynamicInvokeAsync(component, method, parameters);
		}

		private void RewriteParams(out string component, out string method, out object[] parameters)
		{
			// DynamicInvoke is the only supported Handler; anything else throws.
			if (this.Handler != "DynamicInvoke")
				throw new NotSupportedException("Only DynamicInvoke");

			// The text after the last dot is the method, the rest is the component, e.g.
			// "Ui.Shell.Refresh" gives component "Ui.Shell" and method "Refresh". An Action with
			// no dot gives an empty component.
			string[] splitAction = Action.Split('.');

			component = string.Join(".", splitAction, 0, splitAction.Length - 1);
			method = splitAction[splitAction.Length - 1];
			// Parameters are type-cast in list order and passed positionally, so their order in
			// the XML sets argument order.
			parameters = Parameters.ConvertToArray();
		}

		/// <summary>
		/// Returns a convenient EventHandler delegate
		/// </summary>
		/// <param name="ev">event to wrap</param>
		public static EventHandler GetEventHandler(Event ev, IDynamicInvocator kernel)
		{
			// The event and kernel are captured now; sender and arguments are ignored.
			return delegate (object sender, EventArgs arguments)
			{
				ev.Invoke(kernel);
			};
		}
	}

	/// <summary>
	/// Lookup by name is a linear scan returning the first match or null; duplicate names shadow
	/// later entries.
	/// </summary>
	public class EventCollection : System.Collections.Generic.List<Event>
	{
		public Event this[string name]
		{
			get { return GetByName(name); }
		}

		public Event GetByName(string name)
		{
			foreach (Event ev in this)
			{
				if (ev.Name == name)
					return ev;
			}

			return null;
		}
	}
}

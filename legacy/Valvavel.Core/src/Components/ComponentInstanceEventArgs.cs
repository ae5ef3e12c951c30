using System;
using Valvavel.Core.Components.Model;

namespace Valvavel.Core.Components
{
	/// <summary>
	/// Carries a component model together with an instance created for it.
	/// </summary>
	public class ComponentInstanceEventArgs : EventArgs
	{

		#region Private Variables (2)

		private ComponentModel _model;
		private object _instance; 

		#endregion Private Variables


		#region Public Properties (2)

		/// <value>The instance.</value>
		public Object Instance {
			get { return _instance; }
			set { _instance = value; }
		}

		/// <value>The model.</value>
		public ComponentModel Model {
			get { return _model; }
			set { _model = value; }
		} 

		#endregion Public Properties


		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentInstanceEventArgs"/> class.
		/// </summary>
		/// <param name="model">The model.</param>
		/// <param name="instance">The instance.</param>
		public ComponentInstanceEventArgs(ComponentModel model, Object instance) {
			// No null checks here; the instance is held as a plain object with no tie to the
			// model's type.
			this._model = model;
			this._instance = instance;
		} 

		#endregion Constructors
	}
}

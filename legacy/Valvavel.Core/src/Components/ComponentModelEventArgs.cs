using System;
using Valvavel.Core.Components.Model;

namespace Valvavel.Core.Components
{
	/// <summary>
	/// Carries only the component model that the event concerns.
	/// </summary>
	public class ComponentModelEventArgs : EventArgs
	{
		#region Private Variables (1)

		private ComponentModel _model; 

		#endregion Private Variables


		#region Public Properties (1)

		/// <value>The model.</value>
		public ComponentModel Model {
			get { return _model; }
			set { _model = value; }
		} 

		#endregion Public Properties


		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentModelEventArgs"/> class.
		/// </summary>
		public ComponentModelEventArgs(ComponentModel model) {
			// A null model is accepted and stored unchanged.
			this._model = model;
		} 

		#endregion Constructors
	}
}

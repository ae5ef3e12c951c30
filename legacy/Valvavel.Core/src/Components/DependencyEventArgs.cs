using Valvavel.Core.Components.Model;
using System;

namespace Valvavel.Core.Components
{
	/// <summary>
	/// Links a client component to one of its dependency models and the object supplied for that
	/// dependency.
	/// </summary>
	public class DependencyEventArgs : EventArgs
	{

		#region Private Variables (3)

		private ComponentModel _client;
		private DependencyModel _model;
		private Object _dependency;

		#endregion Private Variables


		#region Public Properties (3)

		/// <summary>
		/// Gets or sets the client.
		/// </summary>
		/// <value>The client.</value>
		public ComponentModel Client {
			get { return _client; }
			set { _client = value; }
		}

		/// <summary>
		/// Gets or sets the dependency model.
		/// </summary>
		/// <value>The model.</value>
		public DependencyModel Model {
			get { return _model; }
			set { _model = value; }
		}

		/// <summary>
		/// Gets or sets the dependency.
		/// </summary>
		/// <value>The dependency.</value>
		public Object Dependency {
			get { return _dependency; }
			set { _dependency = value; }
		}

		#endregion Public Properties


		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="DependencyEventArgs"/> class.
		/// </summary>
		public DependencyEventArgs(ComponentModel client, DependencyModel model, Object dependency) {
			// Argument order is client, then model, then dependency object. None is checked for
			// null, and Dependency may hold any object.
			this._client = client;
			this._model = model;
			this._dependency = dependency;
		}

		#endregion Constructors
	}
}

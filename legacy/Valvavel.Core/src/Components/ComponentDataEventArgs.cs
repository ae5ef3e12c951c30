using System;

namespace Valvavel.Core.Components
{
	/// <summary>
	/// Provides component's key and handler to handlers.
	/// </summary>
	public class ComponentDataEventArgs : EventArgs
	{

		#region Private Variables (2)

		/// <summary>
		/// Both fields stay writable through the public setters after construction.
		/// </summary>
		private string _key;
		private IHandler _handler; 

		#endregion Private Variables


		#region Public Properties (2)

		/// <summary>
		/// Gets or sets the key of registered component. 
		/// </summary>
		/// <value>The key.</value>
		public String Key {
			get { return _key; }
			set { _key = value; }
		}

		/// <summary>
		/// Gets or sets the handler of registered component. 
		/// </summary>
		/// <value>The handler.</value>
		public IHandler Handler {
			get { return _handler; }
			set { _handler = value; }
		} 

		#endregion Public Properties


		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentDataEventArgs"/> class.
		/// </summary>
		public ComponentDataEventArgs(String key, IHandler handler) {
			// Neither argument is checked, so a null key or handler is stored as given.
			this._key = key;
			this._handler = handler;
		} 

		#endregion Constructors
	}
}

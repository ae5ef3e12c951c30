/*
 * Event data pairing a handler with a flag saying whether its state changed. Both values come from
 * the constructor but keep public setters, so any code holding the instance can replace them.
 */
using System;

namespace Valvavel.Core.Components
{

	public class ComponentHandlerChangedEventArgs : EventArgs
	{

		#region Private Variables (2)

		private IHandler _handler;
		private bool _stateChanged;

		#endregion Private Variables


		#region Public Properties (2)

		/// <summary>
		/// Indicates handler state is changed.
		/// </summary>
		/// <value>The state changed.</value>
		public bool StateChanged {
			get { return _stateChanged; }
			set { _stateChanged = value; }
		}

		public IHandler Handler {
			get { return _handler; }
			set { _handler = value; }
		}

		#endregion Public Properties


		#region Constructors (1)

		public ComponentHandlerChangedEventArgs(IHandler handler, bool stateChanged) {
			_handler = handler;
			_stateChanged = stateChanged;
		}
		#endregion Constructors
	}
}

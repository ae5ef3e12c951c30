using System;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces
{
	/// <summary>
	/// Describes one attribute change. Values arrive boxed, so compare them with Equals: two boxes
	/// of the same float are different references.
	/// </summary>
	public class SvgAttributeChangedEventArgs : EventArgs
	{
		#region Private Fields

		private object _oldValue;
		private object _newValue;
		/// <summary>
		/// The constructor overwrites this default, so a null name passed in stays null.
		/// </summary>
		private string _attributeName = string.Empty;
		#endregion

		#region Constructor

		public SvgAttributeChangedEventArgs(object oldvalue, object newvalue, string attributename)
		{
			_oldValue = oldvalue;
			_newValue = newvalue;
			_attributeName = attributename;
		}



		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the old value.
		/// </summary>
		/// <value>The old value.</value>
		public object OldValue
		{
			get
			{
				return _oldValue;
			}
			set
			{
				_oldValue = value;
			}
		}

		/// <summary>
		/// Gets or sets the new value.
		/// </summary>
		/// <value>The new value.</value>
		public object NewValue
		{
			get
			{
				return _newValue;
			}
			set
			{
				_newValue = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the attribute.
		/// </summary>
		/// <value>The name of the attribute.</value>
		public string AttributeName
		{
			get
			{
				return _attributeName;
			}
			set
			{
				_attributeName = value;
			}
		}
		#endregion
	}
}

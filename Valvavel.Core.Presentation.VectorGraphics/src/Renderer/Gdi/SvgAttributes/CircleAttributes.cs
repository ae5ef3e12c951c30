/*
 * Holds a circle's centre and radius on top of the shared CommonAttributes state. Each setter
 * stores the new value first and then calls OnChanged with the old value, the new value and the
 * property name, so listeners see the updated field.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
	#region Using directives

	using System;
	using System.Drawing.Drawing2D;

	using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
	using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
	using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

	#endregion Using directives

	[Serializable]
	public class CircleAttributes : CommonAttributes
	{
		#region Class Variables

		private float _cx;
		private float _cy;
		private float _r;

		#endregion Class Variables

		#region Constructor

		public CircleAttributes() :
			   base()
		{
			this._cx = 0;
			this._cy = 0;
			this._r = 0;
		}

		/// <summary>
		/// Chains to the parameterless constructor so base() runs and the fields are zeroed before
		/// being overwritten.
		/// </summary>
		public CircleAttributes(float cx, float cy, float r) :
			   this()
		{
			this._cx = cx;
			this._cy = cy;
			this._r = r;
		}

		#endregion Constructor

		#region Properties

		public float Cx
		{
			get
			{
				return this._cx;
			}
			set
			{
				// The old value is captured before overwriting so the event arguments can carry
				// both values.
				object _tempValue = this._cx;
				this._cx = value;
				this.OnChanged(new SvgAttributeChangedEventArgs(_tempValue, value, "Cx"));
			}
		}

		public float Cy
		{
			get
			{
				return this._cy;
			}
			set
			{
				object _tempValue = this._cy;
				this._cy = value;
				this.OnChanged(new SvgAttributeChangedEventArgs(_tempValue, value, "Cy"));
			}
		}

		public float R
		{
			get
			{
				return this._r;
			}
			set
			{
				object _tempValue = this._r;
				this._r = value;
				this.OnChanged(new SvgAttributeChangedEventArgs(_tempValue, value, "R"));
			}
		}

		#endregion Properties

	} // class CircleAttributes
}

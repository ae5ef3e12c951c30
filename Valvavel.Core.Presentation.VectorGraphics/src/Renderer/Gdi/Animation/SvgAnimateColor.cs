/*
 * Animates colours by splitting each colour into red, green and blue channel strings, which the
 * base class interpolates as numbers and this class reassembles into an rgb() value.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Animation
{
	public class SvgAnimateColor : SvgCommonAnimation
	{
		public SvgAnimateColor(string nodetype)
		: base(nodetype)
		{
            _attributes = new SvgAttributes.AnimateColorAttributes();
		}
		
		public new SvgAttributes.AnimateColorAttributes Attributes 
		{ 
			get {return (SvgAttributes.AnimateColorAttributes)_attributes;}
			set { _attributes = value;}
		}

		public override void SetAttributesFromDom<T>(T svgEl)
		{
            base.SetAttributesFromDom(svgEl);	
			InitializeTemporaryFields(svgEl as SvgElement);
		}
		
		/// <summary>
		/// An empty value yields a single empty string instead of three channels; otherwise a
		/// colour with R 255, G 128, B 0 becomes "255", "128", "0".
		/// </summary>
		protected override string[] ParseValue(string val)
		{
			if (val == "")
			{
				return new string[]{""};
			}
			RgbColor rgbColor = new RgbColor(val);
			return new string[]{rgbColor.GdiColor.R.ToString(), 
								rgbColor.GdiColor.G.ToString(),
								rgbColor.GdiColor.B.ToString()};
		}

		/// <summary>
		/// Wraps the base-formatted channel list in rgb(...), so the interpolated channels form a
		/// colour again.
		/// </summary>
		protected override string BuildValue(params float[] val)
		{
			return "rgb(" + base.BuildValue(val) + ")";
		}
	}
}

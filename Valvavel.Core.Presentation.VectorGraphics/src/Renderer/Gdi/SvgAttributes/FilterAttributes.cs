/*
 * Holds the region, resolution and unit settings of a filter as a whole, as opposed to a single
 * primitive. No setter checks its value. The constructor places the region origin at 0, 0 and
 * leaves size and resolution at the lowest value of their types.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region FilterAttributes

    [System.Serializable()]
    public class FilterAttributes : CommonAttributes
    {
        private float _x;
        private float _y;
        private float _width;
        private float _height;
        private int _filterResX;
        private int _filterResY;
        private SvgUnitType _filterUnits;
        private SvgUnitType _primitiveUnits;

        /// <summary>
        /// Width and height start at float.MinValue and both resolutions at int.MinValue instead of
        /// a real size, so reading them before they are set gives those values, not 0. Filter units
        /// default to ObjectBoundingBox and primitive units to UserSpaceOnUse.
        /// </summary>
        public FilterAttributes()
        {
            _x = 0;
            _y = 0;
            _width = float.MinValue;
            _height = float.MinValue;
            _filterResX = int.MinValue;
            _filterResY = int.MinValue;
            _primitiveUnits = SvgUnitType.UserSpaceOnUse;
            _filterUnits = SvgUnitType.ObjectBoundingBox;
        }

        public float x
        {
            get { return _x; }
            set { _x = value; }
        }
        public float y
        {
            get { return _y; }
            set { _y = value; }
        }
        public float width
        {
            get { return _width; }
            set { _width = value; }
        }
        public float height
        {
            get { return _height; }
            set { _height = value; }
        }
        /// <summary>
        /// An integer resolution that reads int.MinValue until assigned. filterResY behaves the
        /// same way.
        /// </summary>
        public int filterResX
        {
            get { return _filterResX; }
            set { _filterResX = value; }
        }
        public int filterResY
        {
            get { return _filterResY; }
            set { _filterResY = value; }
        }
        public SvgUnitType primitiveUnits
        {
            get { return _primitiveUnits; }
            set { _primitiveUnits = value; }
        }
        public SvgUnitType filterUnits
        {
            get { return _filterUnits; }
            set { _filterUnits = value; }
        }
    }

    #endregion    
}

/*
 * Serves as the base of the filter primitive attribute classes. It adds a region (X, Y, Width,
 * Height) and the names of the primitive's input and result to CommonAttributes, and the
 * subclasses add their own settings on top.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region FilterPrimitiveAttributes

    [System.Serializable()]
    public class FilterPrimitiveAttributes : CommonAttributes
    {
        private float _x;
        private float _y;
        private float _width;
        private float _height;
        private string _result;
        private string _in;

        /// <summary>
        /// The region origin starts at 0, 0, while width and height start at float.MinValue, so an
        /// unset size reads as float.MinValue. The input and result names start as empty strings
        /// rather than null.
        /// </summary>
        public FilterPrimitiveAttributes()
        {
            _x = 0;
            _y = 0;
            _width = float.MinValue;
            _height = float.MinValue;
            _result = string.Empty;
            _in = string.Empty;
        }

        public float X
        {
            get { return _x; }
            set { _x = value; }
        }
        public float Y
        {
            get { return _y; }
            set { _y = value; }
        }
        public float Width
        {
            get { return _width; }
            set { _width = value; }
        }
        public float Height
        {
            get { return _height; }
            set { _height = value; }
        }
        public string Result
        {
            get { return _result; }
            set { _result = value; }
        }
        /// <summary>
        /// Separate from the In1 and In2 properties that some subclasses declare, so setting one
        /// does not change the other.
        /// </summary>
        public string In
        {
            get { return _in; }
            set { _in = value; }
        }
    }
    #endregion    
}

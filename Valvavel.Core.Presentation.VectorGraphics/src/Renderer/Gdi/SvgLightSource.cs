/*
 * Prepares per-pixel vectors for lighting filters from an image's alpha channel. DoLighting first
 * builds a scaled alpha height map. For every pixel it then derives a surface normal with Sobel
 * kernels, a light direction and a light colour vector. Subclasses can override the per-pixel
 * methods to change the light geometry. Width, Height, DX, DY, SurfaceScale and LightingColor must
 * be set before DoLighting runs.
 */
using System;
using System.Drawing;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using System.Drawing.Imaging;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    public abstract class SvgLightSource : SvgFilterPrimitive
    {
        /// <summary>
        /// The per-pixel arrays are indexed [x, y]: surface normal, direction to the light, and
        /// light colour.
        /// </summary>
        protected Vector[,] _n;
        protected Vector[,] _l;
        protected Vector[,] _light;
        protected float[,] _aIn;

        /// <summary>
        /// Step in pixels between neighbours sampled by the Sobel kernels.
        /// </summary>
        protected int _dx;
        protected int _dy;
        protected float _sc;
        protected int _height;
        protected int _width;
        protected Color _lightingColor;

        public SvgLightSource(string nodeType)
            : base(nodeType)
        {
           
        }

        /// <summary>
        /// By default the light points straight out of the surface, (0,0,1), at every pixel.
        /// </summary>
        protected virtual void GetLVector(int x, int y)
        {
            _l[x, y].X = 0;
            _l[x, y].Y = 0;
            _l[x, y].Z = 1;
        }
        
        /// <summary>
        /// The colour is kept as R, G, B components in the range 0–255 and is the same for every
        /// pixel.
        /// </summary>
        protected virtual void GetLightVector(int x, int y)
        {
            _light[x, y].X = _lightingColor.R;
            _light[x, y].Y = _lightingColor.G;
            _light[x, y].Z = _lightingColor.B;
        }

        
        /// <summary>
        /// Neighbours outside the image are skipped, and SetPositionFromRect has already matched
        /// the kernels and factors to edge or corner pixels. X and Y are accumulated into _n, so
        /// they must start at zero. For a flat alpha region the gradients are 0 and, with a
        /// positive scale, the normal normalises to (0,0,1).
        /// </summary>
        protected virtual void GetNVector(int x, int y, SobelMatrix sm)
        {
            for (int j = -1; j < 2; j++)
            {
                for (int i = -1; i < 2; i++)
                {
                    if (x + _dx * i >= 0 && x + _dx * i < _width && y + _dy * j >= 0 && y + _dy * j < _height)
                    {
                        _n[x, y].X += sm.Kx[i + 1, j + 1] * _aIn[x + i * _dx, y + j * _dy];
                        _n[x, y].Y += sm.Ky[i + 1, j + 1] * _aIn[x + i * _dx, y + j * _dy];
                    }
                }
            }

            _n[x, y].X *= -_sc * sm.FactorX(_dx);
            _n[x, y].Y *= -_sc * sm.FactorY(_dy);
            _n[x, y].Z = 255 * _sc;
            _n[x, y].Normalize();
        }

        /// <summary>
        /// pIn is read as 4 bytes per pixel, row by row, with alpha at byte 3. The sign of the
        /// surface scale is applied to the height map here, and _sc is made positive afterwards.
        /// For example, a scale of −2 with alpha 255 gives a height of −510 and leaves _sc at 2 for
        /// GetNVector.
        /// </summary>
        protected virtual void DoAlphaImage(byte[] pIn)
        {
            _aIn = new float[_width, _height];
            int pos = 0;
            for (int i = 0; i < _height; i++)
            {
                for (int j = 0; j < _width; j++)
                {
                    _aIn[j, i] = _sc * pIn[pos + 3];
                    pos += 4;
                }
            }
            _sc = Math.Abs(_sc);
        }

        public Vector[,] N
        {
            get { return _n; }
            set { _n = value; }
        }

        public Vector[,] L
        {
            get { return _l; }
            set { _l = value; }
        }


        public Vector[,] Light
        {
            get { return _light; }
            set { _light = value; }
        }

        public float[,] AIn
        {
            get { return _aIn; }
            set { _aIn = value; }
        }

        public int DX
        {
            get { return _dx; }
            set { _dx = value; }
        }

        public int DY
        {
            get { return _dy; }
            set { _dy = value; }
        }

        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public float SurfaceScale
        {
            get { return _sc; }
            set { _sc = value; }
        }

        public Color LightingColor
        {
            get { return _lightingColor; }
            set { _lightingColor = value; }
        }

        public void DoLighting(byte[] pIn)
        {
            // This must run first because it creates _aIn and makes _sc positive, and GetNVector
            // relies on both. pIn needs at least Width × Height × 4 bytes.
            DoAlphaImage(pIn);
            _n = new Vector[_width, _height];
            _l = new Vector[_width, _height];
            _light = new Vector[_width, _height];
            SobelMatrix matrixE = new SobelMatrix();
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    matrixE.SetPositionFromRect(x, y, _width, _height);
                    GetNVector(x, y, matrixE);
                    GetLVector(x, y);
                    GetLightVector(x, y);
                }
            }
        }
    }
}

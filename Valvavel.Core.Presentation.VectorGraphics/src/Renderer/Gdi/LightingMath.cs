using System;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    /// <summary>A 3D vector of the lighting filters (a value type, so arrays of it need no setup).</summary>
    [Serializable]
    public struct Vector
    {
        public float X;
        public float Y;
        public float Z;

        public Vector(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>Scales the vector to length 1; a zero vector stays zero.</summary>
        public void Normalize()
        {
            float length = (float)Math.Sqrt(X * X + Y * Y + Z * Z);
            if (length > 0)
            {
                X /= length;
                Y /= length;
                Z /= length;
            }
        }

        public static float Dot(Vector a, Vector b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        public static Vector operator +(Vector a, Vector b)
        {
            return new Vector(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }
    }

    /// <summary>
    /// The Sobel kernels the lighting filters take the surface normal with (SVG 1.1, 15.14):
    /// interior pixels use the full 3x3 kernels, edge and corner pixels the one-sided ones with
    /// their own factors. Kx and Ky are indexed [x + 1, y + 1].
    /// </summary>
    public class SobelMatrix
    {
        private readonly float[,] _kx = new float[3, 3];
        private readonly float[,] _ky = new float[3, 3];
        private bool _hasLeft, _hasRight, _hasTop, _hasBottom;

        public float[,] Kx { get { return _kx; } }
        public float[,] Ky { get { return _ky; } }

        /// <summary>Chooses the kernels for the pixel (x, y) of a width x height image.</summary>
        public void SetPositionFromRect(int x, int y, int width, int height)
        {
            _hasLeft = x > 0;
            _hasRight = x < width - 1;
            _hasTop = y > 0;
            _hasBottom = y < height - 1;
            Array.Clear(_kx, 0, 9);
            Array.Clear(_ky, 0, 9);

            // Columns subtracted and added for the x derivative, rows for the y derivative.
            int minusX = _hasLeft ? 0 : 1, plusX = _hasRight ? 2 : 1;
            int minusY = _hasTop ? 0 : 1, plusY = _hasBottom ? 2 : 1;
            for (int row = 0; row < 3; row++)
            {
                if ((row == 0 && !_hasTop) || (row == 2 && !_hasBottom)) continue;
                float weight = row == 1 ? 2 : 1;
                _kx[minusX, row] -= weight;
                _kx[plusX, row] += weight;
            }
            for (int column = 0; column < 3; column++)
            {
                if ((column == 0 && !_hasLeft) || (column == 2 && !_hasRight)) continue;
                float weight = column == 1 ? 2 : 1;
                _ky[column, minusY] -= weight;
                _ky[column, plusY] += weight;
            }
        }

        /// <summary>The factor of the x derivative, divided by the kernel unit length dx.</summary>
        public float FactorX(int dx)
        {
            float factor = (_hasLeft && _hasRight) ? ((_hasTop && _hasBottom) ? 1f / 4f : 1f / 3f)
                                                   : ((_hasTop && _hasBottom) ? 1f / 2f : 2f / 3f);
            return factor / Math.Max(1, dx);
        }

        /// <summary>The factor of the y derivative, divided by the kernel unit length dy.</summary>
        public float FactorY(int dy)
        {
            float factor = (_hasTop && _hasBottom) ? ((_hasLeft && _hasRight) ? 1f / 4f : 1f / 3f)
                                                   : ((_hasLeft && _hasRight) ? 1f / 2f : 2f / 3f);
            return factor / Math.Max(1, dy);
        }
    }
}

using System;
using System.Drawing;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    public enum SvgMarkerPosition { Start, Mid, End }

    /// <summary>
    /// A shape that carries markers: its vertices and the directions of its segments there.
    /// </summary>
    public interface ISharpMarkerHost
    {
        PointF[] MarkerPositions { get; }
        float GetStartAngle(int index);
        float GetEndAngle(int index);
    }
}

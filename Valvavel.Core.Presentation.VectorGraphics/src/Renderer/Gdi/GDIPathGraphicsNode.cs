using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    /// <summary>
    /// A node drawn as one GDI+ path: filled with the fill paint, then stroked with the stroke
    /// paint, then its markers. A set Fill brush or Stroke pen wins over the paint read from the
    /// document.
    /// </summary>
    [Serializable]
    public class GDIPathGraphicsNode : GraphicsNode
    {
        public GDIPathGraphicsNode(string nodeType) : base(nodeType)
        {
        }

        protected override void DrawNode(ISvgRenderer renderer)
        {
            GdiRenderer gdiRenderer = renderer as GdiRenderer;
            IDrawingAttribute attr = GetDrawingAttribute();
            if (gdiRenderer == null || attr == null)
            {
                return;
            }
            GraphicsPath gp = GetGraphicsPath();
            if (gp == null)
            {
                return;
            }
            using (gp)
            {
                GraphicsWrapper gr = gdiRenderer.GraphicsWrapper;
                Brush brush = attr.Fill ?? attr.FillPaintServer.GetBrush(gp);
                if (brush != null)
                {
                    gr.FillPath(this, brush, gp);
                }
                Pen pen = attr.Stroke ?? attr.StrokePaintServer.GetPen(gp);
                if (pen != null)
                {
                    gr.DrawPath(this, pen, gp);
                }

                // Shapes with vertices carry their markers at the start, middle and end vertices.
                ISharpMarkerHost host = this as ISharpMarkerHost;
                IMarkerAttribute markers = attr as IMarkerAttribute;
                if (host != null && markers != null && host.MarkerPositions.Length > 0)
                {
                    if (markers.MarkerStart != null)
                        markers.MarkerStart.PaintMarker(gdiRenderer, gr, SvgMarkerPosition.Start, this);
                    if (markers.MarkerMid != null)
                        markers.MarkerMid.PaintMarker(gdiRenderer, gr, SvgMarkerPosition.Mid, this);
                    if (markers.MarkerEnd != null)
                        markers.MarkerEnd.PaintMarker(gdiRenderer, gr, SvgMarkerPosition.End, this);
                }
            }
        }
    }
}

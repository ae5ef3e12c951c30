using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    /// <summary>
    /// Linear and radial gradients. The brush is made for the bounds of the painted path; pad
    /// spreading is done by stretching the gradient over the whole bounds with the end colours.
    /// </summary>
    [Serializable]
    public class GradientPaintServer : PaintServer
    {
        [NonSerialized]
        private SvgGradientElement _gradientElement;
        [NonSerialized]
        private Brush _brush;

        public GradientPaintServer(SvgGradientElement gradientElement)
        {
            _gradientElement = gradientElement;
        }

        public GradientPaintServer(Brush brush)
        {
            _brush = brush;
        }

        /// <summary>
        /// Each call gives a new brush that the caller disposes; a brush-only server hands out
        /// clones. Null means nothing is painted: no stops, an empty box in bounding-box units, or
        /// a singular transform.
        /// </summary>
        public override Brush GetBrush(RectangleF bounds)
        {
            if (_gradientElement == null)
            {
                return _brush == null ? null : (Brush)_brush.Clone();
            }
            // Offsets are needed for more than one stop; a single stop fills with its colour.
            List<KeyValuePair<float, Color>> stops = ReadStops();
            if (stops.Count == 0)
            {
                return null;
            }
            if (stops.Count == 1)
            {
                return new SolidBrush(stops[0].Value);
            }
            // Any value but exactly "userSpaceOnUse" means bounding-box units, which is also the
            // default.
            bool boundingBox = _gradientElement.GetInheritedAttribute("gradientUnits") != "userSpaceOnUse";
            // A zero-width or zero-height box would make the box matrix singular.
            if (boundingBox && (bounds.Width <= 0 || bounds.Height <= 0))
            {
                return null;
            }
            // Gradient space to user space: first gradientTransform, then the bounding box.
            Matrix toUser = new SvgTransformList(_gradientElement.GetInheritedAttribute("gradientTransform")).TotalMatrix.ToMatrix();
            if (boundingBox)
            {
                // Maps the unit square onto the box. For bounds (10, 20, 200, 100), the point
                // (0.5, 0.5) lands on (110, 70).
                toUser.Multiply(new Matrix(bounds.Width, 0, 0, bounds.Height, bounds.X, bounds.Y), MatrixOrder.Append);
            }
            if (!toUser.IsInvertible)
            {
                return null;
            }
            // The bounds' corners are carried into gradient space, so coverage can be measured
            // against the gradient's own coordinates.
            Matrix toGradient = toUser.Clone();
            toGradient.Invert();
            PointF[] corners = new PointF[] {
                new PointF(bounds.Left, bounds.Top), new PointF(bounds.Right, bounds.Top),
                new PointF(bounds.Right, bounds.Bottom), new PointF(bounds.Left, bounds.Bottom) };
            toGradient.TransformPoints(corners);

            string spread = _gradientElement.GetInheritedAttribute("spreadMethod");
            Brush brush = _gradientElement is SvgRadialGradientElement
                ? CreateRadialBrush(stops, boundingBox, corners, spread)
                : CreateLinearBrush(stops, boundingBox, corners, spread);
            // Both brushes are built in gradient space; appending toUser places them in user
            // space.
            if (brush is LinearGradientBrush)
            {
                ((LinearGradientBrush)brush).MultiplyTransform(toUser, MatrixOrder.Append);
            }
            else if (brush is PathGradientBrush)
            {
                ((PathGradientBrush)brush).MultiplyTransform(toUser, MatrixOrder.Append);
            }
            return brush;
        }

        /// <summary>
        /// An empty value falls back to the given default, for example "100%" for x2.
        /// </summary>
        private float ReadCoordinate(string name, string defaultValue, bool boundingBox, SvgLengthDirection direction)
        {
            string value = _gradientElement.GetInheritedAttribute(name);
            if (string.IsNullOrEmpty(value))
            {
                value = defaultValue;
            }
            value = value.Trim();
            if (boundingBox)
            {
                return value.EndsWith("%") ? SvgNumber.ParseToFloat(value) : (float)new SvgLength(_gradientElement, name, direction, value).Value;
            }
            return (float)new SvgLength(_gradientElement, name, direction, value).Value;
        }

        private Brush CreateLinearBrush(List<KeyValuePair<float, Color>> stops, bool bbox, PointF[] corners, string spread)
        {
            PointF p1 = new PointF(ReadCoordinate("x1", "0%", bbox, SvgLengthDirection.Horizontal), ReadCoordinate("y1", "0%", bbox, SvgLengthDirection.Vertical));
            PointF p2 = new PointF(ReadCoordinate("x2", "100%", bbox, SvgLengthDirection.Horizontal), ReadCoordinate("y2", "0%", bbox, SvgLengthDirection.Vertical));
            float dx = p2.X - p1.X, dy = p2.Y - p1.Y;
            float lengthSquared = dx * dx + dy * dy;
            // Coincident end points make the gradient degenerate; the last stop's colour fills the
            // area.
            if (lengthSquared == 0)
            {
                return new SolidBrush(stops[stops.Count - 1].Value);
            }
            // For pad, the range widens to the corners' projections on the gradient line. Corners
            // at t=-0.5 and t=1.5 move offset 0 to 0.25 and offset 1 to 0.75, and CreateBlend pads
            // the ends with the end colours.
            float tMin = 0, tMax = 1;
            if (spread != "reflect" && spread != "repeat")
            {
                foreach (PointF c in corners)
                {
                    float t = ((c.X - p1.X) * dx + (c.Y - p1.Y) * dy) / lengthSquared;
                    tMin = Math.Min(tMin, t);
                    tMax = Math.Max(tMax, t);
                }
            }
            PointF start = new PointF(p1.X + tMin * dx, p1.Y + tMin * dy);
            PointF end = new PointF(p1.X + tMax * dx, p1.Y + tMax * dy);
            LinearGradientBrush brush = new LinearGradientBrush(start, end, stops[0].Value, stops[stops.Count - 1].Value);
            brush.InterpolationColors = CreateBlend(stops, offset => (offset - tMin) / (tMax - tMin), false);
            // Pad also tiles, but its range already covers the bounds, so no repeat is visible.
            brush.WrapMode = spread == "reflect" ? WrapMode.TileFlipXY : WrapMode.Tile;
            return brush;
        }

        private Brush CreateRadialBrush(List<KeyValuePair<float, Color>> stops, bool bbox, PointF[] corners, string spread)
        {
            float cx = ReadCoordinate("cx", "50%", bbox, SvgLengthDirection.Horizontal);
            float cy = ReadCoordinate("cy", "50%", bbox, SvgLengthDirection.Vertical);
            float r = ReadCoordinate("r", "50%", bbox, SvgLengthDirection.Viewport);
            string fxValue = _gradientElement.GetInheritedAttribute("fx");
            string fyValue = _gradientElement.GetInheritedAttribute("fy");
            float fx = string.IsNullOrEmpty(fxValue) ? cx : ReadCoordinate("fx", fxValue, bbox, SvgLengthDirection.Horizontal);
            float fy = string.IsNullOrEmpty(fyValue) ? cy : ReadCoordinate("fy", fyValue, bbox, SvgLengthDirection.Vertical);
            // A zero or negative radius fills with the last stop's colour.
            if (r <= 0)
            {
                return new SolidBrush(stops[stops.Count - 1].Value);
            }
            // The circle grows until it covers the bounds; the stops shrink by the same factor,
            // and the ring outside the real radius takes the last colour (pad).
            float k = 1;
            // k is how far the radius must grow to reach the farthest corner, and never less than
            // 1. With r=10 and the farthest corner 25 away, k=2.5; the 1% margin makes it 2.525,
            // so the corners fall inside the circle.
            foreach (PointF c in corners)
            {
                float d = (float)Math.Sqrt((c.X - cx) * (c.X - cx) + (c.Y - cy) * (c.Y - cy));
                k = Math.Max(k, d / r);
            }
            k *= 1.01f;
            GraphicsPath circle = new GraphicsPath();
            circle.AddEllipse(cx - r * k, cy - r * k, 2 * r * k, 2 * r * k);
            PathGradientBrush brush = new PathGradientBrush(circle);
            brush.CenterPoint = new PointF(fx, fy);
            brush.CenterColor = stops[0].Value;
            brush.SurroundColors = new Color[] { stops[stops.Count - 1].Value };
            // Path gradient positions run from the outline (0) to the centre (1).
            brush.InterpolationColors = CreateBlend(stops, offset => 1 - offset / k, true);
            return brush;
        }

        /// <summary>
        /// Needs at least one stop. Positions are clamped to 0..1 and sorted. GDI+ requires the
        /// first position at 0 and the last at 1, so the end colours are repeated there when
        /// missing.
        /// </summary>
        private static ColorBlend CreateBlend(List<KeyValuePair<float, Color>> stops, Func<float, float> position, bool reverse)
        {
            List<KeyValuePair<float, Color>> entries = new List<KeyValuePair<float, Color>>();
            foreach (KeyValuePair<float, Color> stop in stops)
            {
                entries.Add(new KeyValuePair<float, Color>(Math.Max(0, Math.Min(1, position(stop.Key))), stop.Value));
            }
            entries.Sort((a, b) => a.Key.CompareTo(b.Key));
            if (entries[0].Key > 0)
            {
                entries.Insert(0, new KeyValuePair<float, Color>(0, entries[0].Value));
            }
            if (entries[entries.Count - 1].Key < 1)
            {
                entries.Add(new KeyValuePair<float, Color>(1, entries[entries.Count - 1].Value));
            }
            ColorBlend blend = new ColorBlend(entries.Count);
            for (int i = 0; i < entries.Count; i++)
            {
                blend.Positions[i] = entries[i].Key;
                blend.Colors[i] = entries[i].Value;
            }
            return blend;
        }

        /// <summary>Offsets (0..1, never decreasing) and colours with stop-opacity as alpha.</summary>
        private List<KeyValuePair<float, Color>> ReadStops()
        {
            // Offsets are clamped to 0..1 and never fall below the one before: 0.5 then 0.3 gives
            // 0.5, 0.5.
            List<KeyValuePair<float, Color>> stops = new List<KeyValuePair<float, Color>>();
            float last = 0;
            foreach (SvgStopElement stop in _gradientElement.Stops)
            {
                string offsetValue = stop.GetAttribute("offset");
                float offset = string.IsNullOrEmpty(offsetValue) ? 0 : SvgNumber.ParseToFloat(offsetValue);
                offset = Math.Max(last, Math.Min(1, Math.Max(0, offset)));
                last = offset;
                Color color;
                try
                {
                    color = RgbColor.Parse(stop.GetPropertyValue("stop-color"));
                }
                catch (FormatException)
                {
                    color = Color.Black;
                }
                string opacityValue = stop.GetPropertyValue("stop-opacity");
                float opacity = string.IsNullOrEmpty(opacityValue) ? 1 : SvgNumber.ParseToFloat(opacityValue);
                // Opacity scales the colour's own alpha: 0.5 with alpha 255 gives 127.5, which
                // rounds to 128.
                int alpha = (int)Math.Round(Math.Max(0, Math.Min(1, opacity)) * color.A);
                stops.Add(new KeyValuePair<float, Color>(offset, Color.FromArgb(alpha, color)));
            }
            return stops;
        }
    }

    /// <summary>
    /// A clip path: the union of the outlines of its shapes, each with its own transform.
    /// </summary>
    [Serializable]
    public class ClipPathServer : PaintServer
    {
        private readonly ClipPathAtributes _attributes = new ClipPathAtributes();
        [NonSerialized]
        private readonly SvgClipPathElement _clipPathElement;

        public ClipPathServer(SvgClipPathElement clipPathElement)
        {
            _clipPathElement = clipPathElement;
            // Only the exact "objectBoundingBox" selects box units. A null element gives user
            // space.
            if (clipPathElement != null && clipPathElement.GetAttribute("clipPathUnits") == "objectBoundingBox")
            {
                _attributes.ClipPathUnits = SvgUnitType.ObjectBoundingBox;
            }
            else
            {
                _attributes.ClipPathUnits = SvgUnitType.UserSpaceOnUse;
            }
        }

        public ClipPathAtributes Attributes
        {
            get { return _attributes; }
        }

        public override Brush GetBrush(RectangleF bounds)
        {
            return null;
        }

        /// <summary>The clip outline, or null when the clip path has no shapes.</summary>
        public GraphicsPath GetGraphicsPath()
        {
            if (_clipPathElement == null)
            {
                return null;
            }
            // Each shape's own transform is applied before its outline is added. The clip path's
            // transform then applies to the whole.
            GraphicsPath result = new GraphicsPath();
            GdiRenderer renderer = new GdiRenderer();
            foreach (XmlNode child in _clipPathElement.ChildNodes)
            {
                SvgElement element = child as SvgElement;
                RenderingNode node = element == null ? null : renderer.GetRenderingNode(element);
                if (node == null)
                {
                    continue;
                }
                node.SetAttributesFromDom(element);
                GraphicsPath path = node.GetGraphicsPath();
                if (path == null)
                {
                    continue;
                }
                Matrix transform = node.GetTransform();
                if (transform != null)
                {
                    path.Transform(transform);
                }
                // With connect false, each shape stays a separate figure. The source path is
                // disposed once it has been copied.
                result.AddPath(path, false);
                path.Dispose();
            }
            Matrix own = new SvgTransformList(_clipPathElement.GetAttribute("transform")).TotalMatrix.ToMatrix();
            result.Transform(own);
            // Checked after the transform, so a clip with no shapes yields null rather than an
            // empty path.
            if (result.PointCount == 0)
            {
                result.Dispose();
                return null;
            }
            return result;
        }
    }

    /// <summary>
    /// A pattern: its content rendered once onto a tile, used as a texture brush.
    /// </summary>
    [Serializable]
    public class PatternPaintServer : PaintServer
    {
        [NonSerialized]
        private readonly SvgPatternElement _patternElement;
        [NonSerialized]
        private Brush _brush;

        public PatternPaintServer(SvgPatternElement patternElement)
        {
            _patternElement = patternElement;
        }

        public PatternPaintServer(Brush brush)
        {
            _brush = brush;
        }

        /// <summary>
        /// Follows the pattern's reference chain, and the first pattern that has the attribute
        /// wins. The 16-link limit ends circular references. The result is empty when no pattern
        /// has the attribute.
        /// </summary>
        private string ReadAttribute(string name)
        {
            SvgPatternElement element = _patternElement;
            for (int depth = 0; element != null && depth < 16; depth++)
            {
                if (element.HasAttribute(name))
                {
                    return element.GetAttribute(name);
                }
                element = new SvgURIReference(element).ReferencedNode as SvgPatternElement;
            }
            return string.Empty;
        }

        /// <summary>
        /// The first pattern in the chain with element children supplies the content; otherwise
        /// this pattern's own children are used.
        /// </summary>
        private SvgPatternElement ContentElement
        {
            get
            {
                SvgPatternElement element = _patternElement;
                for (int depth = 0; element != null && depth < 16; depth++)
                {
                    foreach (XmlNode child in element.ChildNodes)
                    {
                        if (child is SvgElement)
                        {
                            return element;
                        }
                    }
                    element = new SvgURIReference(element).ReferencedNode as SvgPatternElement;
                }
                return _patternElement;
            }
        }

        /// <summary>
        /// Empty gives 0. In bounding-box units the number is multiplied by size, so 0.25 of a box
        /// 200 wide gives 50.
        /// </summary>
        private float ReadLength(string name, bool boundingBox, float size, SvgLengthDirection direction)
        {
            string value = ReadAttribute(name);
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }
            if (boundingBox)
            {
                return (value.Trim().EndsWith("%") ? SvgNumber.ParseToFloat(value) : (float)new SvgLength(_patternElement, name, direction, value).Value) * size;
            }
            return (float)new SvgLength(_patternElement, name, direction, value).Value;
        }

        public override Brush GetBrush(RectangleF bounds)
        {
            if (_patternElement == null)
            {
                return _brush == null ? null : (Brush)_brush.Clone();
            }
            // Bounding-box units are the default for any value but exactly "userSpaceOnUse".
            bool boundingBox = ReadAttribute("patternUnits") != "userSpaceOnUse";
            float x = ReadLength("x", boundingBox, bounds.Width, SvgLengthDirection.Horizontal) + (boundingBox ? bounds.X : 0);
            float y = ReadLength("y", boundingBox, bounds.Height, SvgLengthDirection.Vertical) + (boundingBox ? bounds.Y : 0);
            float width = ReadLength("width", boundingBox, bounds.Width, SvgLengthDirection.Horizontal);
            float height = ReadLength("height", boundingBox, bounds.Height, SvgLengthDirection.Vertical);
            // A tile with no area paints nothing.
            if (width <= 0 || height <= 0)
            {
                return null;
            }
            Matrix content = new Matrix();
            string viewBox = ReadAttribute("viewBox");
            if (!string.IsNullOrEmpty(viewBox))
            {
                // A valid viewBox wins over patternContentUnits. Matrix.Scale and Translate
                // prepend, so content is shifted by the viewBox origin first. A 10×10 viewBox in a
                // 40×20 tile scales by (4, 2), and (5, 5) maps to (20, 10).
                RectangleF vb = new SvgRect(viewBox).ToRectangleF();
                if (vb.Width > 0 && vb.Height > 0)
                {
                    content.Scale(width / vb.Width, height / vb.Height);
                    content.Translate(-vb.X, -vb.Y);
                }
            }
            else if (ReadAttribute("patternContentUnits") == "objectBoundingBox")
            {
                content.Scale(bounds.Width, bounds.Height);
            }

            // The tile size is rounded up and at least 1 pixel: a width of 12.3 gives 13.
            int tileWidth = Math.Max(1, (int)Math.Ceiling(width));
            int tileHeight = Math.Max(1, (int)Math.Ceiling(height));
            GdiRenderer renderer = new GdiRenderer();
            renderer.CurrentViewBox = new RectangleF(0, 0, tileWidth, tileHeight);
            ContainerElements.SvgG group = new ContainerElements.SvgG("g");
            float[] m = content.Elements;
            // Invariant culture keeps decimal commas out of the matrix text.
            group.GroupTransform = new SvgAnimatedTransformList(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "matrix({0},{1},{2},{3},{4},{5})", m[0], m[1], m[2], m[3], m[4], m[5]));
            foreach (XmlNode child in ContentElement.ChildNodes)
            {
                SvgElement element = child as SvgElement;
                RenderingNode node = element == null ? null : renderer.GetRenderingNode(element);
                if (node != null)
                {
                    group.SetChildNode(node);
                    node.SetAttributesFromDom(element);
                }
            }
            // The content is rendered again on every GetBrush call.
            Bitmap tile = renderer.Render(group, RectangleF.Empty);
            TextureBrush brush = new TextureBrush(tile, WrapMode.Tile);
            Matrix placement = new SvgTransformList(ReadAttribute("patternTransform")).TotalMatrix.ToMatrix();
            // Translate prepends, so the tile first moves to (x, y), and patternTransform applies
            // after that.
            placement.Translate(x, y);
            brush.Transform = placement;
            return brush;
        }
    }
}

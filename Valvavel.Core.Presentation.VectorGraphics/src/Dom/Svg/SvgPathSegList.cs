using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    public interface ISvgPathSegList
    {
        int NumberOfItems { get; }
        ISvgPathSeg GetItem(int index);
    }

    public interface ISvgPathSeg
    {
        char PathSegTypeAsLetter { get; }
    }

    /// <summary>
    /// The segments of a path's d attribute. Every segment knows the one before it, so it can
    /// give its absolute end point and the control points in absolute coordinates.
    /// </summary>
    [Serializable]
    public class SvgPathSegList : ISvgPathSegList
    {
        private readonly List<SvgPathSeg> _segments = new List<SvgPathSeg>();
        private string _pathText;
        private readonly bool _readOnly;

        public SvgPathSegList(string d, bool readOnly)
        {
            _readOnly = readOnly;
            _pathText = d ?? string.Empty;
            ParseString(_pathText);
        }

        public string PathText
        {
            get { return _pathText; }
        }

        public int NumberOfItems
        {
            get { return _segments.Count; }
        }

        public ISvgPathSeg GetItem(int index)
        {
            return _segments[index];
        }

        /// <summary>Reads the path data again; a fault in the data ends the path there.</summary>
        public void ParseString(string d)
        {
            // Numbers that follow a segment without a new letter repeat the last command, e.g.
            // "M10 20 30 40" gives a moveto to (10,20) and a lineto to (30,40).
            _segments.Clear();
            _pathText = d ?? string.Empty;
            PathDataReader reader = new PathDataReader(_pathText);
            char command = '\0';
            SvgPathSeg last = null;
            while (true)
            {
                char next = reader.PeekCommand();
                if (next != '\0')
                {
                    command = reader.ReadCommand();
                }
                else if (command == '\0' || !reader.HasNumber())
                {
                    break;
                }
                // The case of the letter decides relative. It is read before the switch because a
                // moveto rewrites the command.
                bool relative = char.IsLower(command);
                SvgPathSeg seg;
                try
                {
                    switch (char.ToUpper(command))
                    {
                        case 'M':
                            seg = new SvgPathSegMoveto(relative, reader.Read(), reader.Read());
                            // Further coordinate pairs after a moveto are linetos.
                            command = relative ? 'l' : 'L';
                            break;
                        case 'L':
                            seg = new SvgPathSegLineto(relative, 'L', reader.Read(), reader.Read());
                            break;
                        case 'H':
                            // Unused coordinates of H, V and the smooth and quadratic forms are
                            // passed as 0; those segments work out the real values from their
                            // neighbours.
                            seg = new SvgPathSegLineto(relative, 'H', reader.Read(), 0);
                            break;
                        case 'V':
                            seg = new SvgPathSegLineto(relative, 'V', 0, reader.Read());
                            break;
                        case 'C':
                            seg = new SvgPathSegCurveto(relative, 'C', reader.Read(), reader.Read(), reader.Read(), reader.Read(), reader.Read(), reader.Read());
                            break;
                        case 'S':
                            seg = new SvgPathSegCurveto(relative, 'S', 0, 0, reader.Read(), reader.Read(), reader.Read(), reader.Read());
                            break;
                        case 'Q':
                            seg = new SvgPathSegCurveto(relative, 'Q', reader.Read(), reader.Read(), 0, 0, reader.Read(), reader.Read());
                            break;
                        case 'T':
                            seg = new SvgPathSegCurveto(relative, 'T', 0, 0, 0, 0, reader.Read(), reader.Read());
                            break;
                        case 'A':
                            // Flags are one character each, so they may run into the next number:
                            // "a5 5 0 1110 10" reads large-arc 1, sweep 1 and end (10,10).
                            seg = new SvgPathSegArc(relative, reader.Read(), reader.Read(), reader.Read(),
                                reader.ReadFlag(), reader.ReadFlag(), reader.Read(), reader.Read());
                            break;
                        case 'Z':
                            seg = new SvgPathSegClosePath(relative);
                            // After closepath, a command letter must follow; bare numbers end the
                            // path.
                            command = '\0';
                            break;
                        default:
                            return;
                    }
                }
                catch (FormatException)
                {
                    // Bad data ends the path here. Earlier segments are kept and the one being
                    // read is dropped, e.g. "M0 0 L10" keeps only the moveto.
                    return;
                }
                // PreviousSeg must be set before the first AbsXY read, because the end point is
                // cached from it.
                seg.PreviousSeg = last;
                // Reading AbsXY now caches each end point in path order. Later reads then step
                // back one segment instead of recursing through the whole path.
                PointF abs = seg.AbsXY;
                _segments.Add(seg);
                last = seg;
                if (command == '\0' && reader.PeekCommand() == '\0')
                {
                    break;
                }
            }
        }

        /// <summary>The end point of each segment, in order.</summary>
        public PointF[] Points
        {
            get
            {
                PointF[] points = new PointF[_segments.Count];
                for (int i = 0; i < _segments.Count; i++)
                {
                    points[i] = _segments[i].AbsXY;
                }
                return points;
            }
        }

        /// <summary>The index of the segment in which the given length along the path falls.</summary>
        public int GetPathSegAtLength(float distance)
        {
            // Lengths add up in order. A distance of 0 or less gives index 0, one past the total
            // gives the last index, and an empty list gives -1. E.g. with lengths 0, 10 and 5, a
            // distance of 12 gives 2.
            float length = 0;
            for (int i = 0; i < _segments.Count; i++)
            {
                length += _segments[i].Length;
                if (distance <= length)
                {
                    return i;
                }
            }
            return _segments.Count - 1;
        }

        /// <summary>Direction (degrees) in which the segment at index starts.</summary>
        public float GetStartAngle(int index)
        {
            // An index out of range gives 0 rather than throwing.
            if (index < 0 || index >= _segments.Count) return 0;
            return _segments[index].StartAngle;
        }

        /// <summary>Direction (degrees) in which the segment at index ends.</summary>
        public float GetEndAngle(int index)
        {
            if (index < 0 || index >= _segments.Count) return 0;
            return _segments[index].EndAngle;
        }

        /// <summary>
        /// Reads the path data left to right; every method skips separators first.
        /// </summary>
        private sealed class PathDataReader
        {
            private readonly string _s;
            private int _pos;

            public PathDataReader(string s)
            {
                _s = s;
            }

            private void SkipSeparators()
            {
                // Whitespace and commas both separate numbers and commands.
                while (_pos < _s.Length && (char.IsWhiteSpace(_s[_pos]) || _s[_pos] == ','))
                {
                    _pos++;
                }
            }

            public char PeekCommand()
            {
                SkipSeparators();
                if (_pos < _s.Length && "MmLlHhVvCcSsQqTtAaZz".IndexOf(_s[_pos]) >= 0)
                {
                    return _s[_pos];
                }
                return '\0';
            }

            public char ReadCommand()
            {
                SkipSeparators();
                return _s[_pos++];
            }

            public bool HasNumber()
            {
                SkipSeparators();
                // A number may start with a sign, a dot or a digit.
                return _pos < _s.Length && ("+-.".IndexOf(_s[_pos]) >= 0 || char.IsDigit(_s[_pos]));
            }

            public float Read()
            {
                // The grammar is an optional sign, digits with at most one dot, then an optional
                // exponent. A second dot starts a new number, so "0.5.5" reads 0.5 and then .5.
                SkipSeparators();
                int start = _pos;
                if (_pos < _s.Length && (_s[_pos] == '+' || _s[_pos] == '-')) _pos++;
                bool dot = false;
                while (_pos < _s.Length && (char.IsDigit(_s[_pos]) || (_s[_pos] == '.' && !dot)))
                {
                    if (_s[_pos] == '.') dot = true;
                    _pos++;
                }
                if (_pos < _s.Length && (_s[_pos] == 'e' || _s[_pos] == 'E'))
                {
                    int save = _pos;
                    _pos++;
                    if (_pos < _s.Length && (_s[_pos] == '+' || _s[_pos] == '-')) _pos++;
                    if (_pos < _s.Length && char.IsDigit(_s[_pos]))
                    {
                        while (_pos < _s.Length && char.IsDigit(_s[_pos])) _pos++;
                    }
                    else
                    {
                        // An e with no digits after it is left unread and ends the number.
                        _pos = save;
                    }
                }
                if (start == _pos)
                {
                    throw new FormatException("Number expected in path data at " + start);
                }
                // Invariant culture makes the dot the decimal mark. A lone sign passes the check
                // above and fails here with FormatException.
                return float.Parse(_s.Substring(start, _pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            public bool ReadFlag()
            {
                SkipSeparators();
                if (_pos < _s.Length && (_s[_pos] == '0' || _s[_pos] == '1'))
                {
                    return _s[_pos++] == '1';
                }
                throw new FormatException("Flag expected in path data at " + _pos);
            }
        }
    }

    [Serializable]
    public abstract class SvgPathSeg : ISvgPathSeg
    {
        private SvgPathSeg _previousSeg;
        protected readonly bool _relative;

        protected SvgPathSeg(bool relative)
        {
            _relative = relative;
        }

        public SvgPathSeg PreviousSeg
        {
            get { return _previousSeg; }
            set { _previousSeg = value; }
        }

        public abstract char PathSegTypeAsLetter { get; }

        /// <summary>The current point before this segment.</summary>
        protected PointF PrevPoint
        {
            // Before the first segment the current point is (0,0).
            get { return _previousSeg == null ? PointF.Empty : _previousSeg.AbsXY; }
        }

        protected PointF ToAbs(float x, float y)
        {
            if (_relative)
            {
                PointF p = PrevPoint;
                return new PointF(p.X + x, p.Y + y);
            }
            return new PointF(x, y);
        }

        /// <summary>
        /// Not serialized, so after deserialization the end point is worked out again from the
        /// chain.
        /// </summary>
        [NonSerialized]
        private bool _absCached;
        private PointF _abs;

        protected abstract PointF CalcAbsXY { get; }

        /// <summary>The absolute end point; worked out once, in path order.</summary>
        public PointF AbsXY
        {
            get
            {
                // Cached on first read and not recomputed if PreviousSeg changes later.
                if (!_absCached)
                {
                    _abs = CalcAbsXY;
                    _absCached = true;
                }
                return _abs;
            }
        }

        /// <summary>Start point of the current subpath (where closepath returns to).</summary>
        internal PointF SubpathStart
        {
            get
            {
                SvgPathSeg seg = this;
                // Walks back to the nearest moveto; with none, the start is (0,0).
                while (seg != null && !(seg is SvgPathSegMoveto))
                {
                    seg = seg._previousSeg;
                }
                return seg == null ? PointF.Empty : seg.AbsXY;
            }
        }

        public virtual float StartAngle
        {
            get { return Angle(PrevPoint, AbsXY); }
        }

        public virtual float EndAngle
        {
            get { return Angle(PrevPoint, AbsXY); }
        }

        /// <summary>The point at the given length along this segment (straight between its ends).</summary>
        public virtual PointF GetPointAtLength(float distance)
        {
            PointF a = PrevPoint, b = AbsXY;
            float length = Length;
            // t is clamped to [0,1], and a zero-length segment gives its start point. E.g. from
            // (0,0) to (10,0), distance 4 gives (4,0).
            float t = length == 0 ? 0 : Math.Max(0, Math.Min(1, distance / length));
            return new PointF(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
        }

        public virtual float Length
        {
            get
            {
                PointF a = PrevPoint, b = AbsXY;
                return (float)Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
            }
        }

        protected static float Angle(PointF from, PointF to)
        {
            // Degrees between -180 and 180 with y pointing down, so (0,0) to (0,1) gives 90, which
            // points down on screen.
            return (float)(Math.Atan2(to.Y - from.Y, to.X - from.X) * 180.0 / Math.PI);
        }
    }

    [Serializable]
    public class SvgPathSegMoveto : SvgPathSeg
    {
        private readonly float _x, _y;

        public SvgPathSegMoveto(bool relative, float x, float y) : base(relative)
        {
            _x = x;
            _y = y;
        }

        public override char PathSegTypeAsLetter { get { return _relative ? 'm' : 'M'; } }

        protected override PointF CalcAbsXY
        {
            get
            {
                // A relative moveto at the start of the path is taken as absolute.
                if (PreviousSeg == null) return new PointF(_x, _y);
                return ToAbs(_x, _y);
            }
        }

        /// <summary>
        /// A moveto jumps, so it adds nothing to the path length.
        /// </summary>
        public override float Length { get { return 0; } }
    }

    [Serializable]
    public class SvgPathSegLineto : SvgPathSeg
    {
        private readonly char _type;
        private readonly float _x, _y;

        public SvgPathSegLineto(bool relative, char type, float x, float y) : base(relative)
        {
            _type = type;
            _x = x;
            _y = y;
        }

        public override char PathSegTypeAsLetter { get { return _relative ? char.ToLower(_type) : _type; } }

        protected override PointF CalcAbsXY
        {
            get
            {
                PointF p = PrevPoint;
                switch (_type)
                {
                    // H keeps the previous y and V keeps the previous x; the relative forms add to
                    // them.
                    case 'H': return new PointF(_relative ? p.X + _x : _x, p.Y);
                    case 'V': return new PointF(p.X, _relative ? p.Y + _y : _y);
                    default: return ToAbs(_x, _y);
                }
            }
        }
    }

    /// <summary>
    /// Cubic and quadratic Béziers (C, S, Q, T); quadratic ones are given as the equivalent
    /// cubic, and the smooth forms reflect the previous control point.
    /// </summary>
    [Serializable]
    public class SvgPathSegCurveto : SvgPathSeg
    {
        private readonly char _type;
        private readonly float _x1, _y1, _x2, _y2, _x, _y;

        public SvgPathSegCurveto(bool relative, char type, float x1, float y1, float x2, float y2, float x, float y)
            : base(relative)
        {
            _type = type;
            _x1 = x1; _y1 = y1; _x2 = x2; _y2 = y2; _x = x; _y = y;
        }

        public override char PathSegTypeAsLetter { get { return _relative ? char.ToLower(_type) : _type; } }

        protected override PointF CalcAbsXY
        {
            get { return ToAbs(_x, _y); }
        }

        private bool IsQuadratic
        {
            get { return _type == 'Q' || _type == 'T'; }
        }

        /// <summary>The quadratic control point (Q and T only).</summary>
        internal PointF QuadraticControl
        {
            get
            {
                if (_type == 'Q') return ToAbs(_x1, _y1);
                SvgPathSegCurveto prev = PreviousSeg as SvgPathSegCurveto;
                PointF p = PrevPoint;
                // T reflects the previous quadratic control point about the current point, e.g.
                // current (10,0) and previous control (5,5) give (15,-5). After anything other
                // than Q or T, the control is the current point.
                if (prev != null && prev.IsQuadratic)
                {
                    PointF c = prev.QuadraticControl;
                    return new PointF(2 * p.X - c.X, 2 * p.Y - c.Y);
                }
                return p;
            }
        }

        public PointF CubicX1Y1
        {
            get
            {
                PointF p = PrevPoint;
                switch (_type)
                {
                    case 'C':
                        return ToAbs(_x1, _y1);
                    case 'S':
                        {
                            SvgPathSegCurveto prev = PreviousSeg as SvgPathSegCurveto;
                            // S reflects only the second control point of a previous C or S. After
                            // any other segment, Q or T included, the first control is the current
                            // point.
                            if (prev != null && !prev.IsQuadratic)
                            {
                                PointF c = prev.CubicX2Y2;
                                return new PointF(2 * p.X - c.X, 2 * p.Y - c.Y);
                            }
                            return p;
                        }
                    default:
                        {
                            // Quadratic to cubic: each cubic control lies 2/3 of the way from its
                            // end toward the quadratic control. E.g. start (0,0), control (3,3)
                            // and end (6,0) give (2,2) and (4,2).
                            PointF q = QuadraticControl;
                            return new PointF(p.X + 2f / 3f * (q.X - p.X), p.Y + 2f / 3f * (q.Y - p.Y));
                        }
                }
            }
        }

        public PointF CubicX2Y2
        {
            get
            {
                if (_type == 'C' || _type == 'S')
                {
                    return ToAbs(_x2, _y2);
                }
                PointF q = QuadraticControl;
                PointF e = AbsXY;
                return new PointF(e.X + 2f / 3f * (q.X - e.X), e.Y + 2f / 3f * (q.Y - e.Y));
            }
        }

        public override float StartAngle
        {
            get
            {
                PointF c = CubicX1Y1;
                // When a control point coincides with its end, the tangent is taken toward the
                // other control point instead.
                return c == PrevPoint ? Angle(PrevPoint, CubicX2Y2) : Angle(PrevPoint, c);
            }
        }

        public override float EndAngle
        {
            get
            {
                PointF c = CubicX2Y2;
                return c == AbsXY ? Angle(CubicX1Y1, AbsXY) : Angle(c, AbsXY);
            }
        }

        private PointF PointAt(float t)
        {
            PointF p0 = PrevPoint, p1 = CubicX1Y1, p2 = CubicX2Y2, p3 = AbsXY;
            float u = 1 - t;
            return new PointF(
                u * u * u * p0.X + 3 * u * u * t * p1.X + 3 * u * t * t * p2.X + t * t * t * p3.X,
                u * u * u * p0.Y + 3 * u * u * t * p1.Y + 3 * u * t * t * p2.Y + t * t * t * p3.Y);
        }

        /// <summary>The point at the given length along the curve (measured in 20 pieces).</summary>
        public override PointF GetPointAtLength(float distance)
        {
            PointF last = PrevPoint;
            float length = 0;
            for (int i = 1; i <= 20; i++)
            {
                PointF pt = PointAt(i / 20f);
                float piece = (float)Math.Sqrt((pt.X - last.X) * (pt.X - last.X) + (pt.Y - last.Y) * (pt.Y - last.Y));
                // piece > 0 skips zero-length chords, so there is no division by zero. Within a
                // chord t is interpolated linearly, so the point is approximate.
                if (length + piece >= distance && piece > 0)
                {
                    float t = (i - 1 + (distance - length) / piece) / 20f;
                    return PointAt(t);
                }
                length += piece;
                last = pt;
            }
            // A distance beyond the measured length gives the end point.
            return AbsXY;
        }

        /// <summary>Length measured along the curve in 20 straight pieces.</summary>
        public override float Length
        {
            get
            {
                PointF p0 = PrevPoint, p1 = CubicX1Y1, p2 = CubicX2Y2, p3 = AbsXY;
                // Uses the same 20 samples as GetPointAtLength, so distances from Length line up
                // with it.
                float length = 0;
                PointF last = p0;
                for (int i = 1; i <= 20; i++)
                {
                    float t = i / 20f, u = 1 - t;
                    PointF pt = new PointF(
                        u * u * u * p0.X + 3 * u * u * t * p1.X + 3 * u * t * t * p2.X + t * t * t * p3.X,
                        u * u * u * p0.Y + 3 * u * u * t * p1.Y + 3 * u * t * t * p2.Y + t * t * t * p3.Y);
                    length += (float)Math.Sqrt((pt.X - last.X) * (pt.X - last.X) + (pt.Y - last.Y) * (pt.Y - last.Y));
                    last = pt;
                }
                return length;
            }
        }
    }

    /// <summary>Centre, corrected radii and angles of an arc segment (SVG implementation notes F.6).</summary>
    public struct CalculatedArcValues
    {
        public float CorrRx;
        public float CorrRy;
        public float Cx;
        public float Cy;
        public float AngleStart;
        public float AngleExtent;
    }

    [Serializable]
    public class SvgPathSegArc : SvgPathSeg
    {
        private readonly float _r1, _r2, _angle, _x, _y;
        private readonly bool _largeArcFlag, _sweepFlag;

        public SvgPathSegArc(bool relative, float r1, float r2, float angle, bool largeArcFlag, bool sweepFlag, float x, float y)
            : base(relative)
        {
            // Radii are stored as absolute values, so the sign of r1 and r2 does not matter.
            _r1 = Math.Abs(r1);
            _r2 = Math.Abs(r2);
            _angle = angle;
            _largeArcFlag = largeArcFlag;
            _sweepFlag = sweepFlag;
            _x = x;
            _y = y;
        }

        public override char PathSegTypeAsLetter { get { return _relative ? 'a' : 'A'; } }
        public float R1 { get { return _r1; } }
        public float R2 { get { return _r2; } }
        public float Angle { get { return _angle; } }

        protected override PointF CalcAbsXY
        {
            get { return ToAbs(_x, _y); }
        }

        /// <summary>
        /// Converts the endpoint form to the centre form: radii scaled up when too small, the
        /// centre, the start angle and the swept extent, all in GDI+ degrees (clockwise, y down).
        /// </summary>
        public CalculatedArcValues GetCalculatedArcValues()
        {
            return ArcValues;
        }

        public CalculatedArcValues ArcValues
        {
            get
            {
                CalculatedArcValues values = new CalculatedArcValues();
                PointF p1 = PrevPoint, p2 = AbsXY;
                double phi = _angle * Math.PI / 180.0;
                double cos = Math.Cos(phi), sin = Math.Sin(phi);
                // Half the chord, rotated into the ellipse's axes as (x1p, y1p).
                double dx2 = (p1.X - p2.X) / 2.0, dy2 = (p1.Y - p2.Y) / 2.0;
                double x1p = cos * dx2 + sin * dy2;
                double y1p = -sin * dx2 + cos * dy2;

                double rx = _r1, ry = _r2;
                double lambda = (x1p * x1p) / (rx * rx) + (y1p * y1p) / (ry * ry);
                // Radii too small to reach both ends are scaled by sqrt(lambda) so they just fit.
                // E.g. from (0,0) to (10,0) with rx = ry = 1: x1p = -5, lambda = 25, the radii
                // become 5, num is 0 and the centre is the midpoint (5,0).
                if (lambda > 1)
                {
                    double s = Math.Sqrt(lambda);
                    rx *= s;
                    ry *= s;
                }

                double num = rx * rx * ry * ry - rx * rx * y1p * y1p - ry * ry * x1p * x1p;
                double den = rx * rx * y1p * y1p + ry * ry * x1p * x1p;
                // After scaling, num can go slightly negative from rounding, hence the clamp. den
                // is 0 when both ends coincide, which puts the centre there.
                double coef = den == 0 ? 0 : Math.Sqrt(Math.Max(0, num / den));
                // Equal flags put the centre on the other side of the chord.
                if (_largeArcFlag == _sweepFlag)
                {
                    coef = -coef;
                }
                double cxp = coef * rx * y1p / ry;
                double cyp = -coef * ry * x1p / rx;

                double cx = cos * cxp - sin * cyp + (p1.X + p2.X) / 2.0;
                double cy = sin * cxp + cos * cyp + (p1.Y + p2.Y) / 2.0;

                double ux = (x1p - cxp) / rx, uy = (y1p - cyp) / ry;
                double vx = (-x1p - cxp) / rx, vy = (-y1p - cyp) / ry;
                // Angles are measured in the ellipse's own axes, before the rotation by Angle.
                double start = Math.Atan2(uy, ux);
                double extent = Math.Atan2(ux * vy - uy * vx, ux * vx + uy * vy);
                // Atan2 gives an extent between -180 and 180 degrees. A full turn is added or
                // taken away so its sign follows the sweep flag: positive when the flag is set,
                // negative when it is clear.
                if (!_sweepFlag && extent > 0)
                {
                    extent -= 2 * Math.PI;
                }
                else if (_sweepFlag && extent < 0)
                {
                    extent += 2 * Math.PI;
                }

                values.CorrRx = (float)rx;
                values.CorrRy = (float)ry;
                values.Cx = (float)cx;
                values.Cy = (float)cy;
                values.AngleStart = (float)(start * 180.0 / Math.PI);
                values.AngleExtent = (float)(extent * 180.0 / Math.PI);
                return values;
            }
        }
    }

    [Serializable]
    public class SvgPathSegClosePath : SvgPathSeg
    {
        public SvgPathSegClosePath(bool relative) : base(relative)
        {
        }

        public override char PathSegTypeAsLetter { get { return _relative ? 'z' : 'Z'; } }

        protected override PointF CalcAbsXY
        {
            get { return SubpathStart; }
        }
    }
}

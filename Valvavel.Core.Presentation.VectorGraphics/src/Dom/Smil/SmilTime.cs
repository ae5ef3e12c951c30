using System;
using System.Diagnostics;
using System.Drawing;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Smil
{
    /// <summary>The document clock the animations are sampled with.</summary>
    public class TimeContainer
    {
        private readonly Stopwatch _stopwatch = new Stopwatch();

        public void Reset()
        {
            _stopwatch.Reset();
        }

        public void Start()
        {
            _stopwatch.Start();
        }

        public void Stop()
        {
            _stopwatch.Stop();
        }

        public bool IsRunning
        {
            get { return _stopwatch.IsRunning; }
        }

        public TimeSpan Elapsed
        {
            get { return _stopwatch.Elapsed; }
        }

        public double ElapsedSeconds
        {
            get { return _stopwatch.Elapsed.TotalSeconds; }
        }
    }

    /// <summary>A time interval in seconds; End may be infinite.</summary>
    public class Interval
    {
        private readonly double _begin;
        private readonly double _end;

        public Interval(double begin, double end)
        {
            _begin = begin;
            _end = end;
        }

        public double Begin { get { return _begin; } }
        public double End { get { return _end; } }
        public double Duration { get { return _end - _begin; } }

        /// <summary>True for begin &lt;= time &lt; end.</summary>
        public bool InInterval(double time)
        {
            return time >= _begin && time < _end;
        }
    }

    /// <summary>The timing of one animation: its simple duration and its active interval.</summary>
    public interface ITimeControl
    {
        void Initialize();
        double SimpleDuration { get; }
        Interval ActiveInterval { get; }
        void FireActiveDurationBegin();
        void FireSimpleDurationRestart();
        void FireActiveDurationEnd();
    }

    /// <summary>A cubic Bézier from (0,0) to (1,1) with two control points (keySplines).</summary>
    public class Bezier
    {
        private readonly PointF _p1;
        private readonly PointF _p2;

        public Bezier(float x1, float y1, float x2, float y2)
        {
            _p1 = new PointF(x1, y1);
            _p2 = new PointF(x2, y2);
        }

        public PointF PointOnCubicBezier(float t)
        {
            float u = 1 - t;
            float b1 = 3 * u * u * t, b2 = 3 * u * t * t, b3 = t * t * t;
            return new PointF(b1 * _p1.X + b2 * _p2.X + b3, b1 * _p1.Y + b2 * _p2.Y + b3);
        }
    }
}

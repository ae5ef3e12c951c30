/*
 * Drives the SVG animations on a timer. Each tick runs on a thread-pool thread, waits for any pass
 * in progress, evaluates every registered animation at the time container's elapsed seconds, and
 * re-renders the document when something changed. Animations are grouped by the node they target.
 * Per-animation state records whether each animation was active on the last pass and where it was
 * in its simple duration. That state is indexed by an animation's position in
 * _animationElementList, so it is reallocated whenever an animation is added or the animations are
 * cleared.
 */
using System;
using System.Collections.Generic;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Smil;
using System.Timers;
using Valvavel.Core.Presentation.VectorGraphics.Dom;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering
{
    /// <summary>
    /// <para>
    /// <see cref="GraphicsAnimationServer"/> is class used to process the animations contained in an
    /// SVG document.
    /// </para>
    /// <para>
    /// The animation process is performed independant of the main thread, however the animation
    /// data is accessible via a temporary buffer until the animation process finishes (usually
    /// immediately). 
    /// </para>
    /// 
    /// </summary>
    public class GraphicsAnimationServer : IGraphicsAnimationServer, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Timer period in milliseconds, so a tick is requested every millisecond.
        /// </summary>
        private const double TimerInterval = 1;

        /// <summary>
        /// Set while ProcessAnimationAt runs and cleared in its finally block; waitForProcessing
        /// spins on it so Stop, Restart and Dispose wait for an in-flight pass.
        /// </summary>
        private bool _processing = false;
        /// <summary>
        /// Serialises ProcessAnimationAt so timer ticks and direct calls never evaluate animations
        /// concurrently.
        /// </summary>
        private readonly object _passLock = new object();
        /// <summary>
        /// Distinct target nodes; position i here corresponds to _dependencies[i].
        /// </summary>
        private List<RenderingNode> _animatedElementList;
        /// <summary>
        /// Position in this list is the key shared by _dependencies, _active, _prevSD and
        /// _prevValues.
        /// </summary>
        private List<ISvgCommonAnimation> _animationElementList;
        private List<int>[] _dependencies = new List<int>[0];
        private float[][] _prevValues;
        /// <summary>
        /// True if the animation was inside its active interval on the previous pass, so begin and
        /// end fire once per entry and exit.
        /// </summary>
        private bool[] _active;
        /// <summary>
        /// Offset into the simple duration seen on the previous pass; a smaller new offset means
        /// the duration wrapped, which is reported as a repeat.
        /// </summary>
        private double[] _prevSD;

        private Timer _timer;
        /// <summary>
        /// Source of elapsed time; SyncOn can replace it and Dispose nulls it.
        /// </summary>
        private TimeContainer _timeContainer;
        /// <summary>
        /// Used by flush to reach the document; taken from the first animation added and kept by
        /// Clear.
        /// </summary>
        private RenderingNode _root = null;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicsAnimationServer"/> class.
        /// </summary>
        public GraphicsAnimationServer()
        {
            _animatedElementList = new List<RenderingNode>();
            _animationElementList = new List<ISvgCommonAnimation>();
            // Runs with both lists empty so every state array exists, with length zero, before the
            // first tick.
            buildDependencies();

            _timer = new Timer(TimerInterval);
            _timer.AutoReset = true;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so passes run off the
            // caller's thread.
            _timer.Elapsed += processTimer;

            _timeContainer = new TimeContainer();
            // The clock starts at zero but does not run until Start.
            _timeContainer.Reset();
        }

        private void processTimer(object sender, ElapsedEventArgs e)
        {
            // A tick can still arrive after Dispose has nulled the container; such ticks do
            // nothing.
            if (_timeContainer != null)
            {
                waitForProcessing();
                // Renders only when the pass reports that some animation was active or just ended.
                if (ProcessAnimationAt(_timeContainer.ElapsedSeconds))
                {
                    flush();
                }                
            }
        }

        private void flush()
        {
            // Re-renders the whole graphics tree of the root's document through its window's
            // renderer; a root that is not an SvgSvgElement renders nothing, and any exception is
            // discarded, leaving the timer running.
            if (_root != null)
            {
                try
                {
                    if (_root.DomNode is SvgSvgElement)
                    {
                        SvgSvgElement svg = (_root.DomNode as SvgSvgElement);
                        svg.OwnerDocument.Window.Renderer.Render(svg.OwnerDocument.GraphicsTreeRoot);
                    }
                }
                catch { }
            }
        }
        
        /// <summary>
        /// Every animation restarts inactive with a previous offset of 0, and Reset is called on
        /// each.
        /// </summary>
        private void resetProcValues()
        {
            _prevValues = new float[_animationElementList.Count][];
            for (int i = 0; i < _prevValues.Length; ++i)
                _prevValues[i] = new float[1];
            _prevSD = new double[_animationElementList.Count];
            _active = new bool[_animationElementList.Count];
            foreach (ISvgCommonAnimation anim in _animationElementList)
                anim.Reset();
        }

        /// <summary>
        /// Example: animations A0 and A2 targeting n1 and A1 targeting n2 give _dependencies =
        /// [[0,2],[1]].
        /// </summary>
        private void buildDependencies()
        {
            resetProcValues();
            // For each animated element create a list (vector) for dependencies
            _dependencies = new List<int>[_animatedElementList.Count];
            for (int i = 0; i < _animatedElementList.Count; ++i)
                _dependencies[i] = new List<int>();
            // Add the animation elements to the animated element they act upon
            for (int i = 0; i < _animationElementList.Count; ++i)
            {
                _dependencies[_animatedElementList.IndexOf(_animationElementList[i].TargetNode)].Add(i);
                if (_root == null) _root = _animationElementList[i].GetRoot();
            }
        }

        /// <summary>
        /// Spins without taking _passLock.
        /// </summary>
        private void waitForProcessing()
        {
            while (_processing) ;
        }

        /// <summary>
        /// Subtracts element-wise in place over the shorter length and returns `from`, e.g. {5,3,1}
        /// minus {2,1} gives {3,2,1}.
        /// </summary>
        private float[] subtract(float[] from, float[] what)
        {
            int len = Math.Min(from.Length, what.Length);
            for (int i = 0; i < len; ++i)
                from[i] -= what[i];
            return from;
        }

        /// <summary>
        /// Euclidean length of the values, e.g. (3,4) gives 5; no values gives 0.
        /// </summary>
        private double animVector(params float[] values)
        {
            double value = 0;
            foreach (float f in values)
                value += Math.Pow(f, 2);
            return Math.Pow(value, 0.5);
        }

        #region Public Interface Accessors

        public TimeSpan Elapsed
        {
            get { return _timeContainer.Elapsed; }
        }

        public bool IsRunning
        {
            get 
            {
                // Reflects only the timer, not whether the time container is running.
                return _timer.Enabled;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Removes all the animations currently held.
        /// </summary>
        public void Clear()
        {
            _animatedElementList.Clear();
            _animationElementList.Clear();
            // Rebuilding also resets the state of every animation.
            buildDependencies();
        }

        /// <summary>
        /// Add a <see cref="ISvgCommonAnimation"/> item to the animations held.
        /// </summary>
        /// <param name="item"></param>
        public bool Add(ISvgCommonAnimation item)
        {
            // Returns false for an animation already held; a target shared by several animations
            // is stored once, so they share one dependency list.
            if (_animationElementList.Contains(item))
                return false;
            _animationElementList.Add(item);
            if (!_animatedElementList.Contains(item.TargetNode))
                _animatedElementList.Add(item.TargetNode);
            // Each successful add resets progress and calls Reset on every animation, not just the
            // new one.
            buildDependencies();
            return true;
        }


        /// <summary>
        /// Add a DOM element to the animations held.
        /// </summary>
        /// <param name="item"></param>
        public bool Add(ISvgElement item)
        {
            SvgDocument doc = item.OwnerDocument;
            if (doc != null && item is ISvgAnimationElement)
            {
                // Finds the graph node linked to the element in the document's graphics tree and
                // casts it to an animation.
                ISvgCommonAnimation anim = (ISvgCommonAnimation) doc.GraphicsTreeRoot.GetGraphNodeByDomLink(item);
                if (anim != null)
                    return Add(anim);
            }
            // Reached when there is no owner document, the element is not an animation element, or
            // no node was found.
            return false;            
        }

        /// <summary>
        /// Start the animation process, in a seperate thread.
        /// </summary>
        public void Start()
        {
            // The clock is started before the timer so the first tick reads a running clock.
            _timeContainer.Start();
            _timer.Start();
        }

        /// <summary>
        /// Restarts the animation process.
        /// </summary>
        public void Restart()
        {
            // Captured before Stop, which stops the clock and would change IsRunning.
            bool running = _timeContainer.IsRunning;
            if (_timeContainer.IsRunning)
                this.Stop();            
            waitForProcessing();            
            _timeContainer.Reset();            
            // Clock and per-animation state are reset together so the next pass sees every
            // animation as not yet begun.
            resetProcValues();            
            if (running)
                this.Start(); //...start animation again.
            else                
            {
                // When stopped, evaluates and renders the frame at time 0 once so the display
                // shows the reset state.
                ProcessAnimationAt(0);
                flush();
            }
        }

        /// <summary>
        /// Stop the animation process, in a seperate thread.
        /// </summary>
        public void Stop()
        {
            // Order matters: stop new ticks, wait for an in-flight pass, then stop the clock.
            _timer.Stop();
            waitForProcessing();
            _timeContainer.Stop();
        }

        /// <summary>
        /// Clear the animations and stop the process.
        /// </summary>
        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
            waitForProcessing();

            // Ticks already queued see the null container in processTimer and return.
            _timeContainer = null;
            _animatedElementList = null;
            _animationElementList = null;
            _dependencies = null;
            _prevSD = null;
            _prevValues = null;
            _root = null;
            _active = null;
        }

        /// <summary>
        /// Syncronise the <see cref="GraphicsAnimationServer"/> with a provided <see cref="TimeContainer"/>.
        /// </summary>
        public void SyncOn(TimeContainer tc)
        {
            // The previous container is neither stopped nor reset, and the new one is not started;
            // Elapsed and later ticks read the new one.
            _timeContainer = tc;
        }

        /// <summary>
        /// Updates the animation to provide the current animated state.
        /// </summary>
        /// <param name="time">The time in seconds after the last <see cref="TimeContainer.Reset()"></see>.</param>
        /// <returns>Returns true if a redraw is needed.</returns>
        public bool ProcessAnimationAt(double time)
        {
            lock (_passLock)
            {
            _processing = true;
            double timeVal = time;
            bool returnVal = false;
            try
            {
            // Visits animations grouped by target in the order targets were first added, then in
            // add order within a target.
            for (int j = 0; j < _dependencies.Length; ++j)
            {
                for (int i = 0; i < _dependencies[j].Count; ++i)
                {
                    int index = _dependencies[j][i];
                    ISvgCommonAnimation anim = _animationElementList[index];
                    Interval interval = anim.TimeControl.ActiveInterval;
                    double sd = anim.TimeControl.SimpleDuration;


                    if (interval.InInterval(timeVal))
                    {
                        // Example: begin 2 s, simple duration 3 s, time 9.5 gives relative 7.5 and
                        // sdtime 1.5.
                        double relativeAnimTime = timeVal - interval.Begin;
                        double sdtime = relativeAnimTime % sd;
                        // First pass inside the interval fires the active-duration begin, then
                        // OnBegin.
                        if (!_active[index])
                        {
                            _active[index] = true;
                            anim.TimeControl.FireActiveDurationBegin();
                            anim.OnBegin(interval.Begin);
                        }
                        // Example: a previous offset of 2.9 and a new offset of 0.1 (relative 6.1)
                        // fire a restart and OnRepeat(2).
                        if (_prevSD[index] > sdtime)
                        {
                            anim.TimeControl.FireSimpleDurationRestart();
                            anim.OnRepeat(Math.Truncate(relativeAnimTime / sd));
                        }

                        _prevSD[index] = sdtime;

                        // Receives the offset in the simple duration and the time since begin.
                        anim.AnimationFunction(sdtime, relativeAnimTime, true, true);

                        // Any animation inside its interval requests a redraw, even if its value
                        // did not change.
                        returnVal = true;

                    }
                    else if (_active[index])
                    {
                        // Leaving the interval fires OnEnd, then the active-duration end, each
                        // once; the order is the reverse of begin.
                        _active[index] = false;
                        anim.OnEnd(interval.End);
                        anim.TimeControl.FireActiveDurationEnd();
                        returnVal = true;
                    }


                }
            }

            }
            finally
            {
                // Cleared even when an animation throws, so threads in waitForProcessing are
                // released; the exception still propagates.
                _processing = false;
            }
            return returnVal;
            }
        }

        #endregion
    }
}

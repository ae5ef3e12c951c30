/*
 * Keeps the timers behind setTimeout and setInterval in a static table, keyed by the id handed
 * back to scripts. Start builds a monitor, registers it and starts its Windows Forms timer. Stop
 * and Reset take monitors out of the table and dispose their timers. On each tick a one-shot timer
 * first removes itself, then runs its code with the document's redraw suspended.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.JScript;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    /// <summary>
    /// The timers of setTimeout and setInterval. They tick on the thread that shows the
    /// document (a Windows Forms timer), run their code (script text or a function) with redraw
    /// suspended, and are all stopped when a document is loaded anew (Reset).
    /// </summary>
    public class ScriptTimerMonitor
    {
        /// <summary>
        /// Shared by the monitors of every window, so Reset stops all timers, not only those of one
        /// window.
        /// </summary>
        private static readonly Dictionary<long, ScriptTimerMonitor> timers = new Dictionary<long, ScriptTimerMonitor>();
        /// <summary>
        /// Ids start at 1 and only grow, so 0 never names a timer and a stopped timer's id is not
        /// handed out again.
        /// </summary>
        private static long lastId;

        private readonly long id;
        private readonly ScriptEngine engine;
        private readonly ISvgWindow window;
        private readonly object code;
        private readonly bool repeat;
        private readonly Timer timer;

        private ScriptTimerMonitor(long id, ScriptEngine engine, ISvgWindow window, object code, ulong delay, bool repeat)
        {
            this.id = id;
            this.engine = engine;
            this.window = window;
            this.code = code;
            this.repeat = repeat;
            timer = new Timer();
            // Timer.Interval takes an int of at least 1, so the delay is clamped: 0 becomes 1 ms
            // and 5000000000 becomes 2147483647.
            timer.Interval = (int)System.Math.Max(1, System.Math.Min(delay, int.MaxValue));
            timer.Tick += OnTick;
        }

        public static long Start(ScriptEngine engine, ISvgWindow window, object code, ulong delay, bool repeat)
        {
            long id = ++lastId;
            ScriptTimerMonitor monitor = new ScriptTimerMonitor(id, engine, window, code, delay, repeat);
            timers[id] = monitor;
            monitor.timer.Start();
            return id;
        }

        public static void Stop(long id)
        {
            ScriptTimerMonitor monitor;
            if (timers.TryGetValue(id, out monitor))
            {
                timers.Remove(id);
                monitor.timer.Stop();
                monitor.timer.Dispose();
            }
        }

        public static void Reset()
        {
            foreach (long id in new List<long>(timers.Keys))
            {
                Stop(id);
            }
        }

        private void OnTick(object sender, System.EventArgs e)
        {
            // Stopping first makes a one-shot timer fire once even if its code throws, and a
            // clearTimeout from inside it finds nothing.
            if (!repeat)
            {
                Stop(id);
            }
            SvgSvgElement root = window.Document == null ? null : window.Document.RootElement;
            // The suspend id is used only when root is not null; otherwise 0 is kept and nothing
            // is unsuspended.
            int suspendId = root == null ? 0 : root.SuspendRedraw(60000);
            try
            {
                Closure closure = code as Closure;
                if (closure != null)
                {
                    // A function passed from script is called on its parent scope with no
                    // arguments.
                    closure.Invoke(closure.GetParent(), new object[0]);
                }
                else
                {
                    engine.Execute(System.Convert.ToString(code));
                }
            }
            catch
            {
                // A failing timer script does not stop the document; like event handlers, its
                // error is dropped.
            }
            finally
            {
                if (root != null)
                {
                    root.UnsuspendRedraw(suspendId);
                }
            }
        }
    }
}

namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    /// <summary>The window as scripts see it (their global object): its document, alert and timers.</summary>
    public class ScriptableSvgWindow : ScriptableAbstractView, IScriptableSvgWindow
    {
        private readonly ScriptEngine engine;

        public ScriptableSvgWindow(object baseObject, ScriptEngine engine)
            : base(baseObject)
        {
            this.engine = engine;
            SetWrapper(baseObject, this);
        }

        public long innerWidth
        {
            get { return ((Dom.Svg.ISvgWindow)baseObject).InnerWidth; }
        }

        public long innerHeight
        {
            get { return ((Dom.Svg.ISvgWindow)baseObject).InnerHeight; }
        }

        public void alert(string message)
        {
            ((Dom.Svg.ISvgWindow)baseObject).Alert(message);
        }

        /// <summary>Runs code (script text or a function) once after delay milliseconds; gives the timer's id.</summary>
        public long setTimeout(object code, ulong delay)
        {
            return ScriptTimerMonitor.Start(engine, (Dom.Svg.ISvgWindow)baseObject, code, delay, false);
        }

        public long setInterval(object code, ulong delay)
        {
            return ScriptTimerMonitor.Start(engine, (Dom.Svg.ISvgWindow)baseObject, code, delay, true);
        }

        public void clearTimeout(long id)
        {
            ScriptTimerMonitor.Stop(id);
        }

        public void clearInterval(long id)
        {
            ScriptTimerMonitor.Stop(id);
        }
    }
}

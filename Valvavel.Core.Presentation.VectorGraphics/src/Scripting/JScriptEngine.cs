using Microsoft.JScript;

namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    /// <summary>
    /// The ECMAScript engine of a document: besides "window", its scripts see the window's
    /// members (document, alert, the timer functions) as globals, and an event handler
    /// attribute sees its event as "evt".
    /// </summary>
    public class JScriptEngine : VsaScriptEngine
    {
        private const string InitCode =
            "var document = window.document;\n" +
            "function alert(message) { window.alert(String(message)); }\n" +
            "function setTimeout(code, delay) { return window.setTimeout(code, delay); }\n" +
            "function setInterval(code, delay) { return window.setInterval(code, delay); }\n" +
            "function clearTimeout(id) { window.clearTimeout(id); }\n" +
            "function clearInterval(id) { window.clearInterval(id); }\n";

        public JScriptEngine(Dom.Svg.ISvgWindow window)
            : base(window)
        {
        }

        public override void Initialise()
        {
            base.Initialise();
            Eval.JScriptEvaluate(InitCode, engine);
        }

        /// <summary>Runs an event handler attribute's code with its event as evt.</summary>
        public object Evaluate(string script, object evt)
        {
            engine.GetMainScope().SetMemberValue("evt", ScriptableObject.CreateWrapper(evt));
            return Eval.JScriptEvaluate(script, engine);
        }
    }
}

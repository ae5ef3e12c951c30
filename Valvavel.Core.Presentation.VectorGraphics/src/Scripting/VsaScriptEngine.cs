using Microsoft.JScript;
using Microsoft.JScript.Vsa;

namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    /// <summary>
    /// A script engine run by a JScript engine (VsaEngine): the window wrapper is its global
    /// "window"; code runs in the engine's global scope.
    /// </summary>
    public class VsaScriptEngine : ScriptEngine
    {
        protected VsaEngine engine;

        public VsaScriptEngine(object scriptGlobal)
            : base(scriptGlobal)
        {
        }

        public override void Initialise()
        {
            engine = VsaEngine.CreateEngine();
            engine.GetMainScope().SetMemberValue("window", scriptGlobal);
        }

        public override void Execute(string code)
        {
            Eval.JScriptEvaluate(code, engine);
        }

        public override void Close()
        {
            if (engine != null)
            {
                engine.Close();
                engine = null;
            }
        }
    }
}

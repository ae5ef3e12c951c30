/*
 * Base for script engines; the constructor wraps the given global object in a ScriptableSvgWindow
 * bound to this engine and stores it in scriptGlobal.
 */
using System.Runtime.CompilerServices;

namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
	public abstract class ScriptEngine
	{
		protected object scriptGlobal;
		
		public abstract void Execute(string code);
		
		public abstract void Initialise();
		
		public abstract void Close();
		
		protected ScriptEngine(object scriptGlobal)
		{
			this.scriptGlobal = new ScriptableSvgWindow(scriptGlobal, this);
		}
	}
}

/*
 * Handles a DOM event by running an attribute's script text through the JScript engine, with the
 * event passed in. The engine, attribute and window are fixed at construction, and the window's
 * document root keeps redraw suspended while each script runs.
 */
using System;

using Valvavel.Core.Presentation.VectorGraphics.Dom;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Events;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

using Microsoft.JScript;

namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
	public class ScriptEventMonitor
	{
		private IAttribute att;
		private VsaScriptEngine engine;
		private ISvgWindow window;

		public ScriptEventMonitor(VsaScriptEngine engine, IAttribute att, ISvgWindow window)
		{
			this.att = att;
			this.engine = engine;
			this.window = window;
		}
		
		public void EventHandler(IEvent evt)
		{
			// Any exception, including one thrown by the script, is swallowed here, so event
			// dispatch goes on.
			try
			{
				// Redraw is suspended for up to 60000 ms while the handler runs, so its changes
				// show in one redraw afterwards.
				int timoutTime = window.Document.RootElement.SuspendRedraw(60000);
				try
				{
					((JScriptEngine) engine).Evaluate(att.Value, evt);
				}
				finally
				{
					// This runs in finally so redraw resumes even when the script throws.
					window.Document.RootElement.UnsuspendRedraw(timoutTime);
				}
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
			catch
			{
			}
		}
	}
}

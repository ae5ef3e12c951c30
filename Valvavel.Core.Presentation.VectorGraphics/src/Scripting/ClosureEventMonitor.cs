/*
 * Lets a JScript closure act as a DOM event handler. A static table keeps one monitor per closure,
 * so repeated CreateMonitor calls return the same instance. EventHandler wraps the event for
 * script and invokes the closure with its parent scope.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;

using Microsoft.JScript;
using Microsoft.JScript.Vsa;
using Closure = Microsoft.JScript.Closure;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Events;


namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
	public class ClosureEventMonitor
	{
		private static Hashtable monitorMap = new Hashtable();

		public static ClosureEventMonitor CreateMonitor(Closure clo)
		{
			ClosureEventMonitor monitor = (ClosureEventMonitor) monitorMap[clo];
			if(monitor == null) 
			{
				monitor = new ClosureEventMonitor(clo);
				monitorMap[clo] = monitor;
			}
			return (monitor);
		}

		public static ClosureEventMonitor Find(Closure clo)
		{
			return ((ClosureEventMonitor) monitorMap[clo]);
		}

		public static void Clear()
		{
			monitorMap.Clear();
		}

		private Closure closure;
		
		public ClosureEventMonitor(Closure closure)
		{
			this.closure = closure;
		}

		public void EventHandler(IEvent evt)
		{
			
			VsaEngine eng = closure.engine;
			// Any exception from the script is discarded and does not reach the caller.
			try
			{
				object[] argArray = new object[] {
													 ScriptableObject.CreateWrapper(evt)
												 };

				eng.GetMainScope();
				closure.Invoke(closure.GetParent(), argArray);
			}
			catch
			{
			}
		}
	}
}

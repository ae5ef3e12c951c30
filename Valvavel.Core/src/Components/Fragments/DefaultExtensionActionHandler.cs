/*
 * Fires named events on the extensions attached to one extension point. The constructor looks the
 * point up by ID through the kernel's IRegistry and throws if none exists. The invoke methods walk
 * Extenders, cast each entry to DefaultExtension and call its event of the given name if present,
 * optionally filtered by a predicate on the extension or on one of its parameters.
 */
using System;
using System.Collections.Generic;

using Valvavel.Core.Common;
using Valvavel.Core.Components.Fragments.Config;

namespace Valvavel.Core.Components.Fragments
{
	public class DefaultExtensionActionHandler
	{
		private ExtensionPoint _extensionPoint;
		private Kernel _kernel;

		protected ExtensionPoint ExtensionPointRef
		{
			get { return _extensionPoint; }
		}

		protected Kernel KernelRef
		{
			get { return _kernel; }
		}

		public DefaultExtensionActionHandler(Kernel kernel, string extensionPointID)
		{
			_kernel = kernel;
			IRegistry registry = kernel[typeof(IRegistry)] as IRegistry;
			_extensionPoint = registry.GetExtensionPoint(extensionPointID);

			if (_extensionPoint == null)
			{
				throw new KeyNotFoundException("Extension point with ID '" + extensionPointID + "' not found!");
			}
		}

		/// <summary>
		/// Events run synchronously in Extenders order; an exception from one event stops the loop
		/// for the rest.
		/// </summary>
		public void InvokeEvent(string eventName)
		{
			foreach (Extension ext in _extensionPoint.Extenders)
			{
				DefaultExtension defExt = (DefaultExtension)ext;
				Event e = defExt.Events[eventName];
				if (e != null)
				{
					e.Invoke(_kernel);
				}
			}
		}

		public static void InvokeEvent(Kernel kernel, string extensionPoint, string eventName)
		{
			var actionHandler = new DefaultExtensionActionHandler(kernel, extensionPoint);
			actionHandler.InvokeEvent(eventName);
		}

		public void InvokeEventWhen(string eventName, Predicate<DefaultExtension> predicate)
		{
			foreach (DefaultExtension ext in _extensionPoint.Extenders)
			{
				if (predicate(ext))
				{
					Event ev = ext.Events[eventName];
					if (ev != null)
					{
						ev.Invoke(_kernel);
					}
				}
			}
		}

		/// <summary>
		/// The parameter is read with defaultValue used when an extension lacks it, so with
		/// defaultValue false the predicate sees false for a missing flag.
		/// </summary>
		public void InvokeEventWhen(string eventName, string parameterName, object defaultValue, Predicate<object> predicate)
		{
			foreach (DefaultExtension ext in _extensionPoint.Extenders)
			{
				object prmVal = ext.Parameters.GetByName(parameterName, defaultValue);
				if (predicate(prmVal))
				{
					Event ev = ext.Events[eventName];
					if (ev != null)
					{
						ev.Invoke(_kernel);
					}
				}
			}
		}

		public void InvokeEventWhenEqual(string eventName, string parameterName, object defaultValue, object valueToCompare)
		{
			InvokeEventWhen(eventName, parameterName, defaultValue, ParameterEquals(valueToCompare));
		}

		/// <summary>
		/// Uses object.Equals, so two nulls match and boxed values compare by value: a parameter
		/// converted to Int32 5 equals 5 but not 5L.
		/// </summary>
		public static Predicate<object> ParameterEquals(object obj2)
		{
			return delegate (object val)
			{
				return object.Equals(val, obj2);
			};
		}
	}
}

/*
 * Fixes the '/' that separates atom path segments and the "Version" key name.
 */
using System;

namespace Valvavel.Core.Atoms
{
	public abstract class AtomEnvironment
	{
		public static Char PathSeparator
		{
			get
			{
				return '/';
			}
		}

		public static String VersionKey
		{
			get
			{
				return "Version";
			}
		}

		protected AtomEnvironment()
		{
		}
	}
}

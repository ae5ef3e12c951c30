/*
 * Holds entity contexts by string key and locates the one flagged as default, caching it.
 */
using System;
using System.Collections.Generic;

using VALVAVEL.Core.Diagnostics;
using Valvavel.Core.Persistence.Configuration;

namespace Valvavel.Core.Persistence.Runtime
{
	[Serializable()]
	internal class EntityContextDictionary : Dictionary<string, IEntityContext>
	{
		#region Private Fields

		private IEntityContext _defaultContext;

		#endregion




		/// <summary>
		/// Returns the default context.
		/// </summary>
		public IEntityContext DefaultContext
		{
			get
			{
				// Scans only while nothing is cached; later changes to the dictionary keep a found
				// default, and with none flagged, null is returned and each call rescans.
				if (_defaultContext == null)
				{
					foreach (KeyValuePair<string, IEntityContext> aPair in this)
					{
						IEntityContext aContext = aPair.Value;
						if (aContext.IsDefault)
						{
							if (_defaultContext != null)
							{
								throw new AmbiguousEntityContextException("More than one default context defined!");
							}
							else
							{
								_defaultContext = aContext;
							}
						}
					}
				}

				return _defaultContext;
			}
		}
	}
}

/*
 * Exposes a dictionary of attributes that maps string names to string values.
 */
using System.Collections.Generic;


namespace Valvavel.Core.Common.XmlMapper
{
	public interface IAttributeHandler
	{
		IDictionary<string, string> Attributes { get; }
	}
}

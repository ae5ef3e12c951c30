/*
 * Exposes a CSS rule list to script under DOM-style lowercase names. item returns the rule at an
 * index wrapped as a scriptable rule, or null when the list yields null; length passes the count
 * through.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;

namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
	public class ScriptableCssRuleList:ScriptableObject, IScriptableCssRuleList
	{
		public ScriptableCssRuleList(object baseObject):base(baseObject)
		{
		}

		public IScriptableCssRule item(ulong index)
		{
			object ret = (((ICssRuleList) baseObject)[index]);
			if(ret == null)
			{
				return(null);
			}
			return((IScriptableCssRule) CreateWrapper(ret));
		}

		public ulong length
		{
			get
			{
				return(((ICssRuleList) baseObject).Length);
			}
		}
	}
}

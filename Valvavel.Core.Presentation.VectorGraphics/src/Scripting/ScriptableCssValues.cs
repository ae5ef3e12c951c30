/*
 * Wraps CSS rules, values and style declarations and animated SVG attribute values for scripts.
 * Each member casts the wrapped object to its DOM type and passes the read or write through.
 * ScriptableObject.CreateWrapper finds these classes as Scriptable plus the wrapped class's name,
 * which is why each has a constructor taking one object.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    /// <summary>A style rule as scripts see it.</summary>
    public class ScriptableCssStyleRule : ScriptableObject, IScriptableCssRule
    {
        public ScriptableCssStyleRule(object baseObject) : base(baseObject) { }

        public string cssText
        {
            // If the wrapped object is not an ICssRule the cast throws InvalidCastException; the
            // same holds for every cast in these classes.
            get { return ((ICssRule)baseObject).CssText; }
        }
    }

    /// <summary>A property value as scripts see it.</summary>
    public class ScriptableCssValue : ScriptableObject, IScriptableCssValue
    {
        public ScriptableCssValue(object baseObject) : base(baseObject) { }

        public string cssText
        {
            get { return ((ICssValue)baseObject).CssText; }
        }
    }

    /// <summary>Style declarations as scripts see them.</summary>
    public class ScriptableCssStyleDeclaration : ScriptableObject, IScriptableCssStyleDeclaration
    {
        public ScriptableCssStyleDeclaration(object baseObject) : base(baseObject) { }

        public string getPropertyValue(string propertyName)
        {
            // The name is passed on unchanged, so matching rules such as case are the
            // declaration's.
            return ((ICssStyleDeclaration)baseObject).GetPropertyValue(propertyName);
        }
    }

    /// <summary>An attribute string as scripts see it.</summary>
    public class ScriptableSvgAnimatedString : ScriptableObject, IScriptableSvgAnimatedString
    {
        public ScriptableSvgAnimatedString(object baseObject) : base(baseObject) { }

        public string baseVal
        {
            get { return ((ISvgAnimatedString)baseObject).BaseVal; }
            // The only setter here: assigning from script writes the DOM attribute's base value,
            // while animVal stays read-only.
            set { ((ISvgAnimatedString)baseObject).BaseVal = value; }
        }

        public string animVal
        {
            get { return ((ISvgAnimatedString)baseObject).AnimVal; }
        }
    }

    /// <summary>An attribute boolean as scripts see it.</summary>
    public class ScriptableSvgAnimatedBoolean : ScriptableObject, IScriptableSvgAnimatedBoolean
    {
        public ScriptableSvgAnimatedBoolean(object baseObject) : base(baseObject) { }

        public bool baseVal
        {
            // Casts to the class SvgAnimatedBoolean, not an interface, so only that class or a
            // subclass can be wrapped here.
            get { return ((SvgAnimatedBoolean)baseObject).BaseVal; }
        }

        public bool animVal
        {
            get { return ((SvgAnimatedBoolean)baseObject).AnimVal; }
        }
    }
}

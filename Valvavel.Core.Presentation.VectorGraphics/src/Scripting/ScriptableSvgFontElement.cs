using System;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    /// <summary>
    /// Script-facing wrapper for a font element. Each member casts baseObject to a DOM interface,
    /// so the wrapped object must implement ISvgStylable and ISvgExternalResourcesRequired, or the
    /// getter throws InvalidCastException.
    /// </summary>
    public class ScriptableSvgFontElement : ScriptableSvgElement, IScriptableSvgFontElement
    {
        #region Constructors

        public ScriptableSvgFontElement(object baseObject)
            : base(baseObject)
        {
        }

        #endregion

        #region IScriptableSvgFontElement Members

        /// <summary>
        /// If there is no such property or if its value cannot be resolved, then the author's preference is evaluated.
        /// If the author has not set a preference, then evaluate the user's preference.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        /// <exception cref="DOMException">
        /// SYNTAX_ERR: Raised if name is not a valid CSS property name.
        /// </exception>
        public IScriptableCssValue getPresentationAttribute(string name)
        {
            // A null result is passed through as null rather than wrapped, so scripts see null for
            // an unknown or unresolved property.
            object returnValue = ((ISvgStylable)baseObject).GetPresentationAttribute(name);
            if (returnValue == null)
                return null;
            return (IScriptableCssValue)ScriptableObject.CreateWrapper(returnValue);
        }

        /// <summary>
        /// <p>
        /// Corresponds to attribute externalResourcesRequired on
        /// the given element. 
        /// </p>
        /// <p>
        /// Type: IScriptableSvgAnimatedBoolean
        /// </p>
        /// </summary>
        public IScriptableSvgAnimatedBoolean externalResourcesRequired
        {
            get
            {
                return (IScriptableSvgAnimatedBoolean)ScriptableObject.CreateWrapper(((ISvgExternalResourcesRequired)baseObject).ExternalResourcesRequired);
            }
        }

        /// <summary>
        /// <p>
        /// Corresponds to attribute class on the given element. 
        /// </p>
        /// <p>
        /// Type: IScriptableSvgAnimatedString
        /// </p>
        /// </summary>
        public IScriptableSvgAnimatedString className
        {
            get
            {
                object returnValue = ((ISvgStylable)baseObject).ClassName;
                // A missing class attribute object comes back as null, not an empty wrapper.
                if (returnValue == null)
                    return null;
                return (IScriptableSvgAnimatedString)ScriptableObject.CreateWrapper(returnValue);
            }
        }

        /// <summary>
        /// <p>
        /// Corresponds to attribute style on the given element. 
        /// </p>
        /// <p>
        /// Type: IScriptableCssStyleDeclaration
        /// </p>
        /// </summary>
        public IScriptableCssStyleDeclaration style
        {
            get
            {
                object returnValue = ((ISvgStylable)baseObject).Style;
                // Null style is returned as null; CreateWrapper is only reached with a real
                // object.
                if (returnValue == null)
                    return null;
                return (IScriptableCssStyleDeclaration)ScriptableObject.CreateWrapper(returnValue);
            }
        }

        #endregion
    }
}

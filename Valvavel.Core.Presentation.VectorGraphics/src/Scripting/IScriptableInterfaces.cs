/*
 * Declares the interfaces of the objects scripts see in place of DOM objects. Each of them extends
 * IScriptableObject, directly or through another, so BaseObject always gives back the wrapped DOM
 * object. A view and its document reach each other through document and defaultView. The rest add
 * no members and only mark which kind of DOM object a wrapper stands for.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    public interface IScriptableObject
    {
        /// <summary>
        /// The DOM object behind the wrapper; ScriptableObject returns the object it was
        /// constructed with.
        /// </summary>
        object BaseObject { get; }
    }

    public interface IScriptableAbstractView : IScriptableObject
    {
        /// <summary>
        /// Together with defaultView on the document view, a view and its document point at each
        /// other.
        /// </summary>
        IScriptableDocumentView document { get; }
    }

    public interface IScriptableDocumentView : IScriptableObject
    {
        IScriptableAbstractView defaultView { get; }
    }

    public interface IScriptableSvgWindow : IScriptableAbstractView
    {
    }

    public interface IScriptableSvgDocument : IScriptableDocumentView
    {
    }

    public interface IScriptableSvgElement : IScriptableObject
    {
    }

    public interface IScriptableEvent : IScriptableObject
    {
    }

    public interface IScriptableMouseEvent : IScriptableEvent
    {
    }

    public interface IScriptableCssRule : IScriptableObject
    {
    }

    public interface IScriptableCssRuleList : IScriptableObject
    {
    }

    /// <summary>
    /// These element kinds carry no members of their own, so scripts reach their data only through
    /// BaseObject.
    /// </summary>
    public interface IScriptableSvgDefinitionSrcElement : IScriptableSvgElement { }
    public interface IScriptableSvgFontFaceElement : IScriptableSvgElement { }
    public interface IScriptableSvgFontFaceFormatElement : IScriptableSvgElement { }
    public interface IScriptableSvgFontFaceNameElement : IScriptableSvgElement { }
    public interface IScriptableSvgFontFaceSrcElement : IScriptableSvgElement { }
    public interface IScriptableSvgFontFaceUriElement : IScriptableSvgElement { }
    public interface IScriptableSvgHKernElement : IScriptableSvgElement { }
    public interface IScriptableSvgVKernElement : IScriptableSvgElement { }
    public interface IScriptableSvgMetadataElement : IScriptableSvgElement { }
}

namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    public interface IScriptableCssValue : IScriptableObject { }
    public interface IScriptableCssStyleDeclaration : IScriptableObject { }
    public interface IScriptableSvgAnimatedString : IScriptableObject { }
    public interface IScriptableSvgAnimatedBoolean : IScriptableObject { }
    public interface IScriptableSvgFontElement : IScriptableSvgElement { }
    public interface IScriptableSvgGlyphElement : IScriptableSvgElement { }
    public interface IScriptableSvgMissingGlyphElement : IScriptableSvgElement { }
}

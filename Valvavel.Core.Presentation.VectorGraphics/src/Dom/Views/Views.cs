namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Views
{
    /// <summary>
    /// A view onto a document; Document leads back to that document.
    /// </summary>
    public interface IAbstractView
    {
        IDocumentView Document { get; }
    }

    public interface IDocumentView
    {
        IAbstractView DefaultView { get; }
    }
}

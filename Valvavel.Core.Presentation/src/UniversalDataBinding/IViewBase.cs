/*
 * A view exposes its DataBindingComponent through a read-only property.
 */
namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    public interface IViewBase
    {
        DataBindingComponent DataBindingComponent { get; }
    }
}

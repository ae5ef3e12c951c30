/*
 * A named, executable activity whose availability can be read and set.
 */
namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    public interface ICommonActivity 
    {
        string Name { get; }
        bool IsAvailable { get; set; }
    
        void Execute();
    }
}

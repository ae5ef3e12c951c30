using System;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    /// <summary>
    /// Defines a service for a component that has an IModel.
    /// </summary>
    public interface IModelProvider
    {
        /// <summary>
        /// Raised when the model is replaced.
        /// </summary>
        event EventHandler<ModelChangedEventArgs> ModelChanged;

        IModel Model { get; set; }

        /// <summary>
        /// Takes the previous model so handlers can detach from it.
        /// </summary>
        void ExecuteModelChanged(IModel previousModel);
    }
}

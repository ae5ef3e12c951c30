using System;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    /// <summary>
    /// Raised by an <see cref="IModelProvider"/> when its model is replaced; carries the model it had before.
    /// </summary>
    public class ModelChangedEventArgs : EventArgs
    {
        private IModel _previousModel;

        public ModelChangedEventArgs(IModel previousModel)
        {
            _previousModel = previousModel;
        }

        public IModel PreviousModel
        {
            get { return _previousModel; }
        }
    }
}

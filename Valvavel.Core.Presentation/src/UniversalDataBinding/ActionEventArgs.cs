using System;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    /// <summary>
    /// Names the action a component event asks to run.
    /// </summary>
    public class ActionEventArgs : EventArgs
    {
        private string _name;

        public ActionEventArgs(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }
}

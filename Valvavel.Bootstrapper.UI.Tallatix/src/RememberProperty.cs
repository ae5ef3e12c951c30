namespace Valvavel.Bootstrapper.UI.Tallatix
{
    /// <summary>
    /// Enthält Propertys die beim Cascade vorgemerkt werden sollen.
    /// </summary>
    public class RememberProperty : IRememberProperty
    {
        /// <summary>
        /// Fixed at construction; it serves both as the dictionary key and as the registry value
        /// name.
        /// </summary>
        private string _name;

        /// <summary>
        /// Die RemeberProperty-Instanz.
        /// </summary>
        /// <param name="name"></param>
        public RememberProperty(string name)
        {
            _name = name;
        }

        #region IRememberProperty Members

        /// <summary>
        /// Der Name des Propertys.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Der Wert des WiX-Propertys.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gibt wieder ob das Property gefunden wurde.
        /// </summary>
        public bool Found
        {
            get
            {
                // Found depends only on Value being non-null, whatever its type or content.
                return Value != null;
            }
        }

        /// <summary>
        /// Wird true wenn der Wert im bootstrapper verändert wurde.
        /// </summary>
        public bool Modified { get; set; }
        #endregion
    }
}

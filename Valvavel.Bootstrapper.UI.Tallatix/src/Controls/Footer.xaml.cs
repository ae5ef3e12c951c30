namespace Valvavel.Bootstrapper.UI.Tallatix.Controls
{
    /// <summary>
    /// A page's footer: the installation hints and the options, left and right buttons, whose text,
    /// command, state and visibility follow the page's button properties.
    /// </summary>
    public partial class Footer
    {
        public Footer()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a XAML control that only loads its markup.
 */
using System.Windows.Controls;

namespace Valvavel.Bootstrapper.UI.Common.Controls
{
    public partial class PageName
    {
        public PageName()
        {
            InitializeComponent();
        }
    }
}

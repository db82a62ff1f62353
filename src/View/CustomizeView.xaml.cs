/*
 * Code-behind for the customize screen; the constructor only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Intel.SELVILIN.Bootstrapper.UX.View
{
    /// <summary>
    /// Interaction logic for CustomizeView.xaml
    /// </summary>
    public partial class CustomizeView : UserControl, IComponentConnector
    {
        public CustomizeView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the finalize screen; the constructor only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Intel.SELVILIN.Bootstrapper.UX.View
{
    /// <summary>
    /// Interaction logic for FinalizeView.xaml
    /// </summary>
    public partial class FinalizeView : UserControl, IComponentConnector
    {
        public FinalizeView()
        {
            InitializeComponent();
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Intel.SELVILIN.Bootstrapper.UX.View
{
    /// <summary>
    /// Interaction logic for ModifyView.xaml
    /// </summary>
    public partial class ModifyView : UserControl, IComponentConnector
    {
        /// <summary>
        /// Code-behind for the modify screen; the constructor only loads the layout defined in its
        /// XAML.
        /// </summary>
        public ModifyView()
        {
            InitializeComponent();
        }
    }
}

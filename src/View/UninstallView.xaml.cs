/*
 * Code-behind for an uninstall user control that only loads its XAML-defined content when
 * constructed.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Controls;

namespace Intel.SELVILIN.Bootstrapper.UX.View
{
    /// <summary>
    /// Interaction logic for UninstallView.xaml
    /// </summary>
    public partial class UninstallView : UserControl
    {
        public UninstallView()
        {
            InitializeComponent();
        }
    }
}

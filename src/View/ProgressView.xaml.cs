/*
 * Code-behind for a progress user control that only builds its XAML-declared element tree when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Intel.SELVILIN.Bootstrapper.UX.Models;
using Intel.SELVILIN.Bootstrapper.UX.ViewModel;


namespace Intel.SELVILIN.Bootstrapper.UX.View
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    public partial class ProgressView : UserControl
    {
        public ProgressView()
        {
            // Named elements from the markup exist only after this call.
            InitializeComponent();
        }
    }
}

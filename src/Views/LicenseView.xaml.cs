/*
 * Window that shows an RTF file in a FlowDocument reader, with text direction taken from the
 * current UI culture, and closes from a button. If the file cannot be opened or loaded, the
 * exception is swallowed and the window opens with no document loaded.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Markup;
using System.IO;
using System.Globalization;

namespace Intel.SELVILIN.Bootstrapper.UX.Views
{
    /// <summary>
    /// Interaction logic for LicenseView.xaml
    /// </summary>
    public partial class LicenseView : Window, IComponentConnector
    {
        public LicenseView(string FilePath)
        {
            InitializeComponent();
            try
            {
                // FileShare.Read lets other readers keep the file open while it loads.
                using (FileStream file = File.Open(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    FlowDocument document = new FlowDocument();
                    // Both the document and its reader get the direction; the window's own
                    // direction is set when it loads.
                    document.FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                    FlowDocReader.FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                    var txtrg = new TextRange(document.ContentStart, document.ContentEnd);
                    txtrg.Load(file, DataFormats.Rtf);
                    FlowDocReader.Document = document;
                }
            }
            catch (Exception)
            {
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }
}

/*
 * Hosts the main installer window around a view model supplied by the caller. The constructor
 * loads the markup, makes the view model the data context, and takes the reading direction from
 * localization. It also fills the document-links paragraph and the window buttons with localized
 * text from the view model's model. Loading the window closes the splash screen, and closing it
 * shuts down the dispatcher. The handlers enable the view model's panels when the title slide-in
 * finishes, let the window be dragged, and turn commands off.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Input;
using Intel.SELVILIN.Bootstrapper.UX.ViewModel;
using Intel.SELVILIN.Bootstrapper.UX.Models;
using Intel.SELVILIN.Bootstrapper.UX;

namespace Intel.SELVILIN.Bootstrapper.UX.View
{
	/// <summary>
	/// Interaction logic for RalraNexView.xaml
	/// </summary>
	public partial class RalraNexView : Window
	{
        private RalraNexViewModel _viewModel;

		public RalraNexView(RalraNexViewModel viewModel)
		{
            try 
            {
                this.InitializeComponent();
            }
            catch (Exception)
            {
            }
            
			_viewModel = viewModel;
			// Bindings in the markup resolve against the view model from here on.
			this.DataContext = _viewModel;
			this.FlowDirection = WxlLocalization.FlowDirection;
			// The splash screen closes only once Loaded fires, after the window has been laid out,
			// not during construction.
			this.Loaded += (sender, e) => _viewModel.Model.Engine.CloseSplashScreen();
            // Stopping the dispatcher ends this thread's message loop, so closing the window ends
            // the UI.
            Closed += (sender, e) => { this.Dispatcher.InvokeShutdown(); };

            // DocumentLinks :  Release Notes | User Guide | EULA
            initializeDocLinks();

            // The window bar's buttons have no view model text to bind to, so their localized
            // texts are set here, like the document links above.
            btnMinimize.Content = _viewModel.Model.GetLocalizedString("IDS_BootStrapper_Minimize");
            btnClose.Content = _viewModel.Model.GetLocalizedString("IDS_BootStrapper_Close");
        }

        /// <summary>
        /// All three links are added only when the release notes command can execute; otherwise the
        /// paragraph keeps only its markup content.
        /// </summary>
        private void initializeDocLinks() 
        {
            var linkBrush = new SolidColorBrush(Color.FromRgb(0xAA, 0xD7, 0xF3));
            if (_viewModel.ReleaseNotesCommand.CanExecute(null))
            {
                var hlReleaseNotes = new Hyperlink()
                { 
                    Foreground = linkBrush,
                    Command = _viewModel.ReleaseNotesCommand
				};
                hlReleaseNotes.Inlines.Add(new Run(_viewModel.Model.GetLocalizedString("IDS_BootStrapper_ReleaseNotesLink")));
				paraDocumentLinks.Inlines.Add(hlReleaseNotes);
                // Separators go between links, so none follows the last one.
                paraDocumentLinks.Inlines.Add(new Run(" | "));

                var hlUserGuide = new Hyperlink()
                { 
                    Foreground = linkBrush,
                    Command = _viewModel.UserGuideCommand
                };
                hlUserGuide.Inlines.Add(new Run(_viewModel.Model.GetLocalizedString("IDS_BootStrapper_UserGuideLink")));
				paraDocumentLinks.Inlines.Add(hlUserGuide);
                paraDocumentLinks.Inlines.Add(new Run(" | "));

                var hlEula = new Hyperlink() {
                    Foreground = linkBrush,
                    Command = _viewModel.LicenseCommand
                };
                hlEula.Inlines.Add(new Run(_viewModel.Model.GetLocalizedString("IDS_BootStrapper_EulaDocLink")));
				paraDocumentLinks.Inlines.Add(hlEula);
            }
        }

		#region Action Handlers

        private void slideInTitleComplete(object sender, EventArgs e) 
        {
            _viewModel.EnableUIPanels();
        }

        private void Background_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the button state is checked
            // first.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        /// <summary>
        /// Marking the query handled stops it routing further, so commands bound here stay
        /// disabled.
        /// </summary>
        private void CommandBinding_ExecuteDisabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
        }
        #endregion //Action Handlers

        private void Window_Loaded(object sender, RoutedEventArgs e) { }
    }
}

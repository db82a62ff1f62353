/*
 * Code-behind for the install screen. When the view first gets its InstallViewModel, it rebuilds
 * the EULA checkbox text from a localized string. The part between [link] and [/link] becomes a
 * hyperlink that runs the view model's license command. After the screen loads, it either shows
 * the telemetry opt-in dialog or deletes the telemetry file, depending on the model's
 * TelemetryOptIn setting.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Common.Configurations;
using Intel.SELVILIN.Bootstrapper.UX.Models;
using Intel.SELVILIN.Bootstrapper.UX.ViewModel;
using Intel.SELVILIN.Bootstrapper.UX.Views;
using Microsoft.Deployment.WindowsInstaller;

namespace Intel.SELVILIN.Bootstrapper.UX.View
{
    /// <summary>
    /// Interaction logic for InstallView.xaml
    /// </summary>
    public partial class InstallView : UserControl, IComponentConnector
    {
        /// <summary>
        /// Set once the EULA text is built, so initializeEulaPrompt runs its body at most once.
        /// </summary>
        private bool bHasBeenLoaded = false;

        public InstallView()
        {
            InitializeComponent();
            // The DataContextChanged handler is attached here, before the DataTemplate that
            // creates this view gives it the InstallViewModel, so that first DataContext builds
            // the EULA link text and shows the opt-in dialog.
            DataContextChanged += InstallView_DataContextChanged;
        }

        private void initializeOptIn()
        {
            InstallViewModel installViewModel = DataContext as InstallViewModel;
            if (installViewModel != null)
            {
                // Because && binds tighter than ||, the dialog shows for a null, empty or any
                // non-"NO" value. Only "no" in any letter case skips the dialog and removes the
                // telemetry file.
                if (!String.IsNullOrEmpty(installViewModel.Model.TelemetryOptIn) &&
                    installViewModel.Model.TelemetryOptIn.ToUpper() != "NO" ||
                    String.IsNullOrEmpty(installViewModel.Model.TelemetryOptIn))
                {
                    OptInView optIn = new OptInView();
                    optIn.ShowDialog();
                }
                else
                {
                    try
                    {
                        if (File.Exists(ConfigurationHelper.TELEMETRY_FILE_PATH))
                        {
                            File.Delete(ConfigurationHelper.TELEMETRY_FILE_PATH);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Opt-Out Telemetry Failed , ex = {0}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Runs once: the handler removes itself, so later DataContext changes have no effect.
        /// The DataTemplate's DataContext arrives during layout, where WPF suspends the dispatcher
        /// and a modal dialog would throw, so the opt-in dialog is queued to open once the screen
        /// has loaded.
        /// </summary>
        void InstallView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            initializeEulaPrompt();
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(initializeOptIn));
            DataContextChanged -= InstallView_DataContextChanged;
        }

        private void initializeEulaPrompt()
        {
            // The check compares the simple type name only, so a type derived from
            // InstallViewModel does not pass it.
            if (!bHasBeenLoaded &&
                DataContext != null &&
                String.Compare(DataContext.GetType().Name,"InstallViewModel")==0)
            {
                bHasBeenLoaded = true;

                InstallViewModel ivm = (InstallViewModel) DataContext;

                string license = ivm.Model.GetLocalizedString("IDS_BootStrapper_EulaLink");
                // This local foreground takes precedence over any Foreground set by
                // EulaHyperlinkStyle.
                SolidColorBrush blue = new SolidColorBrush(Color.FromRgb(170,215,243));

                string prefix = null;
                string linkMsg = null;
                string remainder = null;

                int prefixEnd = -1, linkMsgEnd = -1;
                // Trace for "Accept the [link]license[/link] terms": prefixEnd=11, link text
                // starts at 17, [/link] is at 24, linkMsgEnd=31. This gives prefix "Accept the ",
                // link "license" and remainder " terms". 6 and 7 are the tag lengths.
                int linkBeginIndex = license.IndexOf("[link]");
                if (linkBeginIndex >= 0)
                {
                    prefixEnd = linkBeginIndex;
                    linkBeginIndex += 6;
                }
                int linkEndIndex = license.IndexOf("[/link]");
                if (linkEndIndex >= 0)
                    linkMsgEnd = linkEndIndex + 7;

                // Each part stays null when its tag is missing. A string with no tags at all
                // leaves the checkbox with an empty TextBlock.
                if (prefixEnd >= 0)
                    prefix = license.Substring(0, prefixEnd);
                if (linkBeginIndex >= 0 && linkEndIndex >= linkBeginIndex)
                    linkMsg = license.Substring(linkBeginIndex, linkEndIndex - linkBeginIndex);
                // remainder stays null when [/link] ends the string.
                if (linkMsgEnd > 0 && linkMsgEnd < license.Length)
                    remainder = license.Substring(linkMsgEnd);

                TextBlock tb = new TextBlock();
                tb.TextWrapping = TextWrapping.Wrap;
                if (prefix != null)
                {
                    var preRun = new Run(prefix);
                    preRun.Style = this.Resources["EulaCheckBoxTextStyle"] as Style;
                    tb.Inlines.Add(preRun);
                }
                if (linkMsg != null)
                {
                    var link = new Hyperlink();
                    link.Style = this.Resources["EulaHyperlinkStyle"] as Style;
                    link.Foreground = blue;
                    link.Command = ivm.LicenseCommand;
                    link.Inlines.Add(linkMsg);
                    tb.Inlines.Add(link);
                }
                if (remainder != null)
                {
                    var postRun = new Run(remainder);
                    postRun.Style = this.Resources["EulaCheckBoxTextStyle"] as Style;
                    tb.Inlines.Add(postRun);
                }
                EulaCheckBox.Content = tb;

            }
        }

    }
}

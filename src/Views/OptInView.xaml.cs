/*
 * Shows a dialog that records a usage-data choice as the presence or absence of a file at
 * ConfigurationHelper.TELEMETRY_FILE_PATH. The title, texts and flow direction come from
 * WxlLocalization in the constructor. Each button handler logs any exception and then closes the
 * window.
 */
using System;
using System.IO;
using System.Windows;
using Common.Configurations;
using Intel.SELVILIN.Bootstrapper.UX.Models;

namespace Intel.SELVILIN.Bootstrapper.UX.Views
{
    /// <summary>
    /// Asks whether to send usage data: yes writes the opt-in file, no deletes it.
    /// </summary>
    public partial class OptInView : Window
    {
        public OptInView()
        {
            InitializeComponent();
            Title = WxlLocalization.GetString("IDS_OptIn_Title");
            OptInMessage.Text = WxlLocalization.GetString("IDS_OptIn_Message");
            btnYes.Content = WxlLocalization.GetString("IDS_OptIn_Yes");
            btnNo.Content = WxlLocalization.GetString("IDS_OptIn_No");
            FlowDirection = WxlLocalization.FlowDirection;
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // CreateDirectory does nothing when the folder already exists; WriteAllText below
                // would throw if the folder were missing.
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigurationHelper.TELEMETRY_FILE_PATH));
                // Writes an empty file and replaces any earlier one.
                File.WriteAllText(ConfigurationHelper.TELEMETRY_FILE_PATH, "");
            }
            catch (Exception ex)
            {
                Log.Error("Opt-In Telemetry Failed , ex = {0}", ex);
            }
            // Close sits after the catch, so the dialog closes even when the file could not be
            // written.
            Close();
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Skipping the delete when there is no file also avoids the exception File.Delete
                // throws when the folder itself is missing.
                if (File.Exists(ConfigurationHelper.TELEMETRY_FILE_PATH))
                {
                    File.Delete(ConfigurationHelper.TELEMETRY_FILE_PATH);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Opt-Out Telemetry Failed , ex = {0}", ex);
            }
            Close();
        }
    }
}

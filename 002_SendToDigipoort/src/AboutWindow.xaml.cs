/*
 * Shows the about box. The title carries the major and minor file version of the running assembly,
 * and a text box shows its full assembly version. The hyperlink and the OK button both close the
 * window; the hyperlink first starts a process with the link's address.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Media.Effects;
using System.Windows.Navigation;

namespace SendToDigipoort
{
    /// <summary>
    /// AboutWindow
    /// </summary>
    public partial class AboutWindow : System.Windows.Window
    {
        #region Member Functions

        public AboutWindow()
		{
			this.InitializeComponent();

            Assembly oAssembly = Assembly.GetExecutingAssembly();
            FileVersionInfo oFileVersionInfo = FileVersionInfo.GetVersionInfo(oAssembly.Location);

            SendToDigipoortTitle.Content = string.Format("Send To Digipoort {0}.{1} - A bridge to Digipoort", oFileVersionInfo.FileMajorPart, oFileVersionInfo.FileMinorPart);
            VersionNumberTextBox.Text = oAssembly.GetName().Version.ToString();

		}

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Passes the link's address to Process.Start and then closes the about box.
            Process.Start(e.Uri.ToString());
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}

/*
 * Dialog for editing login, proxy and document-generation preferences held in two settings objects
 * passed in by the caller. The constructor copies the stored values into the check boxes and radio
 * buttons. Choosing the manual proxy option enables the proxy detail fields and refills them from
 * the stored values. Nothing is written back until Save and Close, which maps the controls onto
 * the same two objects and sets DialogResult to true. Closing any other way leaves both objects
 * unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using SendToDigipoort.Classes;

namespace SendToDigipoort
{
    /// <summary>
    ///     SettingsWindow
    /// </summary>
    public partial class SettingsWindow : System.Windows.Window
    {
        #region Members

        /// <summary>
        /// Its programSettings holds the login and proxy values that this window reads and
        /// overwrites.
        /// </summary>
        private readonly Classes.Users _clsUserList;
        private readonly Classes.UserSettings _clsUserSettings;

        #endregion Members

        #region Member Methods and Event Handlers

        public SettingsWindow(Classes.Users clsUserList, Classes.UserSettings clsUserSettings)
        {

            InitializeComponent();

            _clsUserList = clsUserList;
            _clsUserSettings = clsUserSettings;

            // Setting Login related check boxes.
            if (_clsUserList.programSettings.saveLoginDetails)
            {
                SaveLoginDetailsCheckBox.IsChecked = true;
            }

            // Setting Proxy related radio buttons.
            switch (_clsUserList.programSettings.proxyChoice)
            {
                // An empty choice selects the system-settings option, the same as "0". A value
                // other than "", "0", "1" or "2" leaves the radio buttons as the XAML sets them.
                case (""):
                    {
                        UseSystemSettingsRadioButton.IsChecked = true;
                        break;
                    }
                case ("0"):
                    {
                        UseSystemSettingsRadioButton.IsChecked = true;
                        SetupProxyRadioButton.IsChecked = false;
                        NoProxyRadioButton.IsChecked = false;
                        break;
                    }
                case ("1"):
                    {
                        UseSystemSettingsRadioButton.IsChecked = false;
                        SetupProxyRadioButton.IsChecked = true;
                        NoProxyRadioButton.IsChecked = false;
                        // If the Checked handler is wired, setting IsChecked also calls
                        // toggleProxyDetails. Calling it again only reloads the same stored
                        // values.
                        toggleProxyDetails(true);
                        break;
                    }
                case ("2"):
                    {
                        UseSystemSettingsRadioButton.IsChecked = false;
                        SetupProxyRadioButton.IsChecked = false;
                        NoProxyRadioButton.IsChecked = true;
                        break;
                    }
            }

            // Setting User Settings related check boxes.
            switch (_clsUserSettings.userSettingsChoice)
            {
                // An empty choice disables the whole document-generation group. The save handler
                // then skips that group, so the stored choice stays empty.
                case (""):
                    {
                        DocumentGenerationGrid.IsEnabled = false;
                        break;
                    }
                // Any other value, such as "0", leaves the check box as the XAML sets it.
                case ("1"):
                    {
                        SaveSettingsCheckBox.IsChecked = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// With true, the stored proxy values are copied into the fields before the grid is
        /// enabled. With false, the grid is only disabled and anything typed in the fields stays.
        /// </summary>
        private void toggleProxyDetails(bool bStatus)
        {
            if (bStatus)
            {
                setProxyFields();
                ProxyDetailsGrid.IsEnabled = true;
            }
            else
            {
                ProxyDetailsGrid.IsEnabled = false;
            }
        }

        private void SaveAndCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Set Login settings.
            if (SaveLoginDetailsCheckBox.IsChecked == true)
            {
                _clsUserList.programSettings.saveLoginDetails = true;
            }
            else
            {
                _clsUserList.programSettings.saveLoginDetails = false;
                // Turning off remembered logins also clears the stored login name and password.
                _clsUserList.programSettings.defaultLogin = string.Empty;
                _clsUserList.programSettings.defaultPassword = string.Empty;
            }

            // Set Document Generation settings.
            if (DocumentGenerationGrid.IsEnabled)
            {
                // Runs only if the group was enabled when the window opened, that is, if the
                // stored choice was not empty.
                if (SaveSettingsCheckBox.IsChecked == true)
                {
                    _clsUserSettings.userSettingsChoice = "1";
                }
                else
                {
                    _clsUserSettings.userSettingsChoice = "0";
                }
            }

            // Setting Proxy settings.
            if (UseSystemSettingsRadioButton.IsChecked == true)
            {
                _clsUserList.programSettings.proxyChoice = "0";
                // For the system-settings and no-proxy options, the stored address, port, username
                // and password are all cleared.
                setProxySettings(string.Empty, string.Empty, string.Empty, string.Empty);
            }
            else if (SetupProxyRadioButton.IsChecked == true)
            {
                _clsUserList.programSettings.proxyChoice = "1";

                // Save details.
                setProxySettings(ProxyAddressTextBox.Text, ProxyPortTextBox.Text, ProxyUsernameTextBox.Text, ProxyPasswordTextBox.Password);
            }
            else
            {
                // Also reached if none of the three radio buttons is checked, so that case is
                // saved as "2".
                _clsUserList.programSettings.proxyChoice = "2";
                setProxySettings(string.Empty, string.Empty, string.Empty, string.Empty);
            }

            // The caller sees true only on this path; any other close leaves the settings objects
            // as they were.
            DialogResult = true;
        }

        private void SetupProxyRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            toggleProxyDetails(true);
        }

        private void UseSystemSettingsRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            toggleProxyDetails(false);
        }

        private void NoProxyRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            toggleProxyDetails(false);
        }

        private void setProxySettings(string strAddress, string strPort, string strUsername, string strPassword)
        {
            _clsUserList.programSettings.proxyAddress = strAddress;
            _clsUserList.programSettings.proxyPort = strPort;
            _clsUserList.programSettings.proxyUsername = strUsername;
            // A password is kept only with a non-empty username. For example, port "8080", an
            // empty username and a typed password store an empty password.
            if (strUsername != string.Empty)
            {
                _clsUserList.programSettings.proxyPassword = strPassword;
            }
            else
            {
                _clsUserList.programSettings.proxyPassword = string.Empty;
            }
        }

        /// <summary>
        /// Called each time the manual option is checked, so switching away and back overwrites
        /// unsaved edits in the fields.
        /// </summary>
        private void setProxyFields()
        {
            ProxyAddressTextBox.Text = _clsUserList.programSettings.proxyAddress;
            ProxyPortTextBox.Text = _clsUserList.programSettings.proxyPort;
            ProxyUsernameTextBox.Text = _clsUserList.programSettings.proxyUsername;
            ProxyPasswordTextBox.Password = _clsUserList.programSettings.proxyPassword;
        }
        #endregion Member Functions

       
    }
}

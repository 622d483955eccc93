/*
 * Runs the main window. The user logs in through the SOAP service, generates an XBRL document from
 * a chosen source file, reviews its audit report, deposits it and then follows the status of the
 * deposits. An empty _strUserName means nobody is logged in, and toggleLoggedIn switches the
 * buttons between the two states. Per-user settings and transactions come from
 * DatabaseActionsTransmissionState, and loadTransactions rebuilds the grid from the stored
 * transactions after every change. Most click handlers catch every exception and pass it to
 * showError together with the log entry type of their step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Microsoft.Win32;
using SendToDigipoort.Classes;

namespace SendToDigipoort
{
    /// <summary>
    /// SendToDigipoortWindow: logs in at XBRLOne, generates documents, sends them to Digipoort and shows their transactions
    /// </summary>
    public partial class SendToDigipoortWindow : System.Windows.Window
    {
        #region Members

        // getLogEntryType indexes
        private const int intAuthentication = 0;
        /// <summary>
        /// Besides picking a caption from GeneralFunctions.getLogEntryType, these values are the
        /// entry type given to writeToLog.
        /// </summary>
        private const int intGenerateDocument = 1;
        private const int intSendToDigipoort = 2;

        /// <summary>
        /// Log file next to the executable, for example "C:\App\SendToDigipoort.txt".
        /// </summary>
        private readonly string _strLogPath;
        private readonly DatabaseActionsTransmissionState _clsDatabaseActions;
        private readonly SoapMessage _clsSoapMessage;
        private readonly Users _clsUserList;
        /// <summary>
        /// Replaced on login with the stored settings and reset on logout; SettingsWindow and
        /// GenerateButton_Click edit it in place.
        /// </summary>
        private UserSettings _clsUserSettings = new UserSettings();
        /// <summary>
        /// Last set read by loadTransactions; CheckStatusButton_Click looks up the selected row's
        /// transaction here.
        /// </summary>
        private UserTransactions _clsUserTransactions = new UserTransactions();
        private string _strUserName = string.Empty;

        public static string getAssemblyDirectory
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        public static string getLogName
        {
            get { return "SendToDigipoort"; }
        }

        #endregion Members

        #region Member Functions

        /// <summary>
        /// The order matters: migration runs before the settings are read from the same database,
        /// and the Users object must be loaded before the saved-login check below.
        /// </summary>
        public SendToDigipoortWindow(string strConnection)
        {
            InitializeComponent();

            _strLogPath = getAssemblyDirectory + "\\" + getLogName + ".txt";
            GeneralFunctions.writeToLog(_strLogPath, intAuthentication, "Send To Digipoort started", true);
            ConnectionTextBox.Text = strConnection;

            DataMigrationAction.doMigration(strConnection);
            _clsDatabaseActions = new DatabaseActionsTransmissionState(strConnection, "ENCRYPTION_PASSWORD_PLACEHOLDER");
            // getTransactionHistory deserialises into the type named by the assembly-qualified
            // name, so the cast to Users matches what was stored.
            _clsUserList = (Users)_clsDatabaseActions.getTransactionHistory(typeof(Users).AssemblyQualifiedName);
            _clsSoapMessage = new SoapMessage(true);

            // When saving login details is switched on, the stored login and password are filled
            // in before the window shows.
            if (_clsUserList.programSettings.saveLoginDetails)
            {
                LoginTextBox.Text = _clsUserList.programSettings.defaultLogin;
                PasswordTextBox.Password = _clsUserList.programSettings.defaultPassword;
            }
        }

        /// <summary>
        /// Logs and shows the exception's message, type and stack trace under the given entry type.
        /// </summary>
        private void showError(int intLogEntryType, Exception ex)
        {
            GeneralFunctions.showAndWriteGenericError(_strLogPath, intLogEntryType, ex.Message, ex.GetType().ToString(), ex.StackTrace, 1);
        }

        /// <summary>
        /// Writes the message to the log before showing it, so warnings are recorded even if the
        /// user just closes the box.
        /// </summary>
        private void showWarning(int intLogEntryType, string strMessage)
        {
            GeneralFunctions.writeToLog(_strLogPath, intLogEntryType, strMessage);
            MessageBox.Show(strMessage, GeneralFunctions.getLogEntryType[intLogEntryType].Trim(), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Login and logout are mutually exclusive, and generate and status checks are only
        /// available while logged in.
        /// </summary>
        private void toggleLoggedIn(bool bLoggedIn)
        {
            LogInButton.IsEnabled = !bLoggedIn;
            LogOutButton.IsEnabled = bLoggedIn;
            GenerateButton.IsEnabled = bLoggedIn;
            CheckStatusButton.IsEnabled = bLoggedIn;
        }

        /// <summary>
        /// Each grid row shows the newest status of one transaction: the last entry of its
        /// statusDetail list. Nummer and Type come from that detail, and Kenmerk comes from the
        /// transaction itself.
        /// </summary>
        private void loadTransactions()
        {
            _clsUserTransactions = _clsDatabaseActions.GetTransmissionState(_strUserName);
            TransactionsDataGrid.ItemsSource = _clsUserTransactions.userTransaction.Select(t =>
            {
                StatusProcessDetail spd = t.statusInfo.statusDetail.Last();
                return new ResultList
                {
                    Nummer = spd.identiteitbelanghebbende.nummer,
                    Type = spd.identiteitbelanghebbende.type,
                    Kenmerk = t.kenmerk,
                    Code = spd.statusCode,
                    Details = spd.statusDetails,
                    Errordescription = spd.statusFoutcode.foutBeschrijving,
                    Errorcode = spd.statusFoutcode.foutCode,
                    Description = spd.statusOmschrijving,
                    Timestamp = spd.tijdstempelStatus
                };
            }).ToList();
            TransactionsDataGrid.selectAndScrollLast();
        }

        /// <summary>
        /// The user name is kept only after the service reports success. A missing Success element
        /// parses to an empty string, as the tests show, and so counts as a failed login.
        /// </summary>
        private void LogInButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // logIn returns a list whose element 1 is the service reply; that element is what
                // the parser reads.
                LoginResult lr = _clsSoapMessage.parseLogIn(_clsSoapMessage.logIn(LoginTextBox.Text, PasswordTextBox.Password)[1]);
                if (!lr.success.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    showWarning(intAuthentication, "Login failed for " + LoginTextBox.Text + ". " + lr.conditions);
                    return;
                }
                _strUserName = LoginTextBox.Text;
                GeneralFunctions.writeToLog(_strLogPath, intAuthentication, "Logged in as " + _strUserName);

                // Null means nothing is stored for this user. A fresh settings object with choice
                // "0" is stored for them, so generating a document will not write settings back
                // (see GenerateButton_Click).
                _clsUserSettings = _clsDatabaseActions.GetUserSettings(_strUserName);
                if (_clsUserSettings == null)
                {
                    _clsUserSettings = new UserSettings { userSettingsChoice = "0" };
                    _clsDatabaseActions.CreateUserSettingQuery(_clsUserSettings, _strUserName);
                }
                IdentityRoleComboBox.SelectedIndex = _clsUserSettings.lastIdentityRole;
                loadTransactions();

                // With saved login details switched on, the credentials that just worked replace
                // the stored defaults and the whole Users object is written back.
                if (_clsUserList.programSettings.saveLoginDetails)
                {
                    _clsUserList.programSettings.defaultLogin = _strUserName;
                    _clsUserList.programSettings.defaultPassword = PasswordTextBox.Password;
                    _clsDatabaseActions.updateTransactionHistory(_clsUserList, typeof(Users).AssemblyQualifiedName);
                }
                // The buttons are enabled only after every step above has succeeded; an exception
                // leaves them as they were.
                toggleLoggedIn(true);
            }
            catch (Exception ex)
            {
                showError(intAuthentication, ex);
            }
        }

        private void LogOutButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If logOut throws, none of the local state below is cleared and the window stays
                // logged in.
                _clsSoapMessage.logOut();
                GeneralFunctions.writeToLog(_strLogPath, intAuthentication, "Logged out " + _strUserName);
                _strUserName = string.Empty;
                _clsUserSettings = new UserSettings();
                TransactionsDataGrid.ItemsSource = null;
                toggleLoggedIn(false);
            }
            catch (Exception ex)
            {
                showError(intAuthentication, ex);
            }
        }

        /// <summary>
        /// The chosen file and the current identity role are remembered first, then the document is
        /// generated. Its audit report is shown, and the document is deposited only if the viewer
        /// is closed with true.
        /// </summary>
        private void GenerateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog opens at the file used last time.
                OpenFileDialog dlgSourceFile = new OpenFileDialog { FileName = _clsUserSettings.lastSourceFile };
                if (dlgSourceFile.ShowDialog(this) != true) return;

                _clsUserSettings.lastSourceFile = dlgSourceFile.FileName;
                _clsUserSettings.lastIdentityRole = IdentityRoleComboBox.SelectedIndex;
                // Only choice "1" persists the settings on every generate; otherwise they stay in
                // memory until SettingsButton_Click saves them.
                if (_clsUserSettings.userSettingsChoice == "1")
                {
                    _clsDatabaseActions.UpdateUserSetting(_clsUserSettings, _strUserName);
                }

                // Only the source file, the taxonomy identifier and a single "true" flag are
                // passed; every other argument is empty.
                List<string> lstResult = _clsSoapMessage.generateDocument(dlgSourceFile.FileName, string.Empty, string.Empty,
                    new List<string> { TaxonomyIdentifierTextBox.Text }, string.Empty, new List<string>(), string.Empty, string.Empty, "true",
                    string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                    string.Empty, string.Empty, string.Empty);
                GenerateDocumentResult gdr = _clsSoapMessage.parseGenerateDocument(lstResult[1]);
                GeneralFunctions.writeToLog(_strLogPath, intGenerateDocument, "Generated " + dlgSourceFile.FileName + ": " + gdr.success + " " + gdr.conditions);
                // Generation stops here only when it failed and there is also no audit report. A
                // failed run that still returns a report, for example success "false" with
                // "<html/>", opens the viewer so the user can read why it failed.
                if (!gdr.success.Equals("true", StringComparison.OrdinalIgnoreCase) && gdr.auditReportContent == string.Empty)
                {
                    showWarning(intGenerateDocument, "Generating the document failed. " + gdr.conditions);
                    return;
                }

                // The second argument is true when no XBRL document came back.
                AuditReportResultViewer oViewer = new AuditReportResultViewer(gdr.auditReportContent, gdr.xbrlDocument == string.Empty)
                {
                    Owner = this,
                    XbrlDocument = gdr.xbrlDocument
                };
                if (oViewer.ShowDialog() == true)
                {
                    // The deposit file name takes the source file's base name: "aangifte.xlsx"
                    // becomes "aangifte.xbrl".
                    sendToDigipoort(gdr.xbrlDocument, Path.GetFileNameWithoutExtension(dlgSourceFile.FileName) + ".xbrl");
                }
            }
            catch (Exception ex)
            {
                showError(intGenerateDocument, ex);
            }
        }

        /// <summary>
        /// Has no try of its own: exceptions reach GenerateButton_Click's catch and are logged as
        /// generate-document entries.
        /// </summary>
        private void sendToDigipoort(string strXbrlDocument, string strFileName)
        {
            // The suggested reference is the file name without extension, for example "aangifte".
            // The user may edit it, and cancelling stops before anything is sent.
            string strAanleverkenmerk = Path.GetFileNameWithoutExtension(strFileName);
            if (Dialogs.InputBox("Send to Digipoort", "Aanleverkenmerk:", ref strAanleverkenmerk) != System.Windows.Forms.DialogResult.OK) return;

            // The message type and identity come from the form. The role is the text of the
            // selected ComboBoxItem, so a selection is needed here.
            List<string> lstResult = _clsSoapMessage.depositDocument(strXbrlDocument, strFileName, MessageTypeComboBox.Text, strAanleverkenmerk,
                IdentityNumberTextBox.Text, IdentityTypeTextBox.Text, ((System.Windows.Controls.ComboBoxItem)IdentityRoleComboBox.SelectedItem).Content.ToString(),
                string.Empty, string.Empty);
            DepositDocumentResult ddr = _clsSoapMessage.parseDepositDocument(lstResult[1]);
            GeneralFunctions.writeToLog(_strLogPath, intSendToDigipoort, "Deposited " + strFileName + ": " + ddr.success + " " + ddr.kenmerk + " " + ddr.conditions);
            if (!ddr.success.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                showWarning(intSendToDigipoort, "Sending to Digipoort failed. " + ddr.conditions + " " + ddr.reportingFault);
                return;
            }

            // transactionDate is local time in the current culture's format;
            // CheckStatusButton_Click later uses it as the start of the status query range.
            UserTransaction userTransaction = new UserTransaction
            {
                transactionDate = DateTime.Now.ToString(),
                documentTitle = strFileName,
                currentState = ddr.statusCode,
                kenmerk = ddr.kenmerk,
                statusInfo = new StatusProcessInfo { conditions = ddr.conditions, reportingFault = ddr.reportingFault, success = ddr.success }
            };
            // The first status detail is built from the deposit reply, so loadTransactions' Last()
            // has an entry to show. Only the error code is filled in, and the error description
            // stays unset.
            userTransaction.statusInfo.statusDetail.Add(new StatusProcessDetail
            {
                identiteitbelanghebbende = new IndentiteitbelanghebbendeDetails { nummer = IdentityNumberTextBox.Text, type = IdentityTypeTextBox.Text },
                kenmerk = ddr.kenmerk,
                statusCode = ddr.statusCode,
                statusDetails = ddr.statusDetails,
                statusFoutcode = new StatusFoutCodeDetails { foutCode = ddr.statusFoutCode },
                statusOmschrijving = ddr.statusOmschrijving,
                tijdstempelStatus = ddr.tijdstempelStatus
            });
            // If storing fails the user is warned, but the grid is still reloaded from the
            // database.
            if (!_clsDatabaseActions.AddTransaction(userTransaction, _strUserName))
            {
                showWarning(intSendToDigipoort, "The transaction " + ddr.kenmerk + " could not be recorded.");
            }
            loadTransactions();
        }

        private void CheckStatusButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing happens when no row is selected.
                ResultList oSelected = TransactionsDataGrid.SelectedItem as ResultList;
                if (oSelected == null) return;

                // First throws when no stored transaction has this Kenmerk; the catch below
                // reports that.
                UserTransaction userTransaction = _clsUserTransactions.userTransaction.First(t => t.kenmerk == oSelected.Kenmerk);
                // Asks for every status from the transaction's own date up to now.
                List<string> lstResult = _clsSoapMessage.getStatusProcesses(oSelected.Kenmerk, userTransaction.transactionDate, DateTime.Now.ToString());
                StatusProcessInfo spi = _clsSoapMessage.parseGetStatusProcesses(lstResult[1]);
                GeneralFunctions.writeToLog(_strLogPath, intSendToDigipoort, "Status of " + oSelected.Kenmerk + ": " + spi.success + " " + spi.conditions);
                if (!spi.success.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    showWarning(intSendToDigipoort, "Getting the status failed. " + spi.conditions + " " + spi.reportingFault);
                    return;
                }
                // The new details are appended to the stored transaction, and after the reload its
                // row shows the newest of them.
                _clsDatabaseActions.AddTransactionStatusDetails(oSelected.Kenmerk, spi, _strUserName);
                loadTransactions();
            }
            catch (Exception ex)
            {
                showError(intSendToDigipoort, ex);
            }
        }

        /// <summary>
        /// Exports the rows currently in the grid, not a fresh read from the database.
        /// </summary>
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog dlgExport = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = "Transactions.csv" };
                if (dlgExport.ShowDialog(this) != true) return;

                DataTable dtTransactions = new DataTable();
                // One text column per ResultList property, in reflection order. Each row's values
                // are read in that same order, so the values line up with the headers.
                PropertyInfo[] arProperties = typeof(ResultList).GetProperties();
                foreach (PropertyInfo oProperty in arProperties) dtTransactions.Columns.Add(oProperty.Name);
                foreach (ResultList oRow in TransactionsDataGrid.Items.OfType<ResultList>())
                {
                    dtTransactions.Rows.Add(arProperties.Select(p => p.GetValue(oRow)).ToArray());
                }
                // Uses a semicolon separator. As the tests show, a field containing ";" is quoted
                // and a DBNull becomes an empty field.
                dtTransactions.ToCsv(dlgExport.FileName, ";");
            }
            catch (Exception ex)
            {
                showError(intSendToDigipoort, ex);
            }
        }

        /// <summary>
        /// SettingsWindow edits the shared objects in place, so they are saved whatever the dialog
        /// returns.
        /// </summary>
        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new SettingsWindow(_clsUserList, _clsUserSettings) { Owner = this }.ShowDialog();
                bool bSaved = _clsDatabaseActions.updateTransactionHistory(_clsUserList, typeof(Users).AssemblyQualifiedName);
                if (_strUserName != string.Empty)
                {
                    // &= on bool does not short-circuit, so the user settings are saved even if
                    // saving the Users object failed, and either failure gives the warning. They
                    // are saved only while someone is logged in.
                    bSaved &= _clsDatabaseActions.UpdateUserSetting(_clsUserSettings, _strUserName);
                }
                if (!bSaved)
                {
                    showWarning(intAuthentication, "The settings could not be saved.");
                }
            }
            catch (Exception ex)
            {
                showError(intAuthentication, ex);
            }
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            new AboutWindow { Owner = this }.ShowDialog();
        }

        #endregion Member Functions
    }
}

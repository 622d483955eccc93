/*
 * Modal viewer that renders an HTML result string in a browser control. The user can accept it
 * (dialog result true), reject it (false), or save the XBRL text that the caller stored in
 * XbrlDocument to a chosen file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SendToDigipoort.Classes;

namespace SendToDigipoort
{
    /// <summary>
    /// Interaction logic for AuditReportResultViewer.xaml
    /// </summary>
    public partial class AuditReportResultViewer : System.Windows.Window
    {
        /// <summary>
        /// The caller must set this before Save is clicked; the text is written to the file
        /// unchanged.
        /// </summary>
        public string XbrlDocument { get; set; }

        public AuditReportResultViewer(string strInput, bool bDisableSendOnViewer)
        {
            InitializeComponent();
            wbAuditReportResult.NavigateToString(strInput);
            // Hiding the first column of the command grid hides whatever the XAML places there.
            // The cast throws InvalidCastException unless that column is a
            // ColumnDefinitionExtended.
            if (bDisableSendOnViewer)
                ((ColumnDefinitionExtended)grdCommandButtons.ColumnDefinitions[0]).Visible = false;
        }

        private void btnAccept_Click(object sender, System.EventArgs e)
        {
            // Setting DialogResult closes the window and ends the ShowDialog call with this value.
            DialogResult = true;
        }

        private void btnSaveXbrl_Click(object sender, System.EventArgs e)
        {
            // Suggests document.xbrl as the file name; the write happens only if the user confirms
            // the dialog.
            Microsoft.Win32.SaveFileDialog dlgSave = new Microsoft.Win32.SaveFileDialog { Filter = "XBRL (*.xbrl)|*.xbrl", FileName = "document.xbrl" };
            if (dlgSave.ShowDialog(this) == true)
                System.IO.File.WriteAllText(dlgSave.FileName, XbrlDocument);
        }

        private void btnDelete_Click(object sender, System.EventArgs e)
        {
            DialogResult = false;
        }
    }
}

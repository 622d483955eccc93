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
        public AuditReportResultViewer(string strInput, bool bDisableSendOnViewer)
        {
            InitializeComponent();
            wbAuditReportResult.NavigateToString(strInput);
            if (bDisableSendOnViewer)
                ((ColumnDefinitionExtended)grdCommandButtons.ColumnDefinitions[0]).Visible = false;
        }

        private void btnAccept_Click(object sender, System.EventArgs e)
        {
        }

        private void btnDelete_Click(object sender, System.EventArgs e)
        {
        }
    }
}

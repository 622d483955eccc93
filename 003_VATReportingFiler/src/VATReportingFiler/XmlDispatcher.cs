using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VATReportingFiler.Data;

namespace VATReportingFiler
{
    public class XmlDispatcher
    {
        private readonly SiiSender _siiSender;
        private readonly RealTimeEntities _dbContext;
        private readonly Logger _logger;

        public XmlDispatcher(RealTimeEntities dbContext, Logger logger, CertificateRepository certificateRepository)
        {
            _dbContext = dbContext;
            _logger = logger;
            // The sender shares this context, so its row changes are saved by SendAll.
            _siiSender = new SiiSender(_dbContext, _logger, certificateRepository);
        }

        public async Task SendAll()
        {
            // Log Reporters who are TicketBai and can be filtered using both protocols for whom no certificate is found during service run and so can't file for tax authorities of immediate filing
            void LogErrorsSentTicketBaiNoCertificateAvailable(RealTimeEntities dbContext, Logger logger)
            {
                // Only the first invalid VAT number per reporter is logged; one counts as invalid
                // when it is Spanish, has immediate filing on, and has neither a thumbprint nor a
                // certificate row.
                dbContext.Companies.Where(x => x.ReporterType >= (int)ReporterTypes.TicketBai).Select(r => new
                {
                    r.Code,
                    InvalidNumbers = r.VATNumbers.Where(v => v.Country == "ES" && v.ImmediateFilingEnabled == 1 && (String.IsNullOrEmpty(v.ESSIICertificate) && v.SiiCertificate == null))
                }).Where(c => c.InvalidNumbers.Any()).ToList().ForEach(c => { logger.Log($"VAT Number: '{c.InvalidNumbers.First().VATNumber}', from Reporter: '{c.Code}', has no thumbprint set or associated row in dbo.Certificates, while immediate filing is enabled"); });
                dbContext.SaveChanges();
            }

            try
            {
                LogErrorsSentTicketBaiNoCertificateAvailable(_dbContext, _logger);

                // The rows are loaded into a list first, then sent one after another, each awaited
                // before the next.
                var rows = _dbContext.RealTimeESXML.Where(x => x.Status == "NEW").ToList();

                foreach (var xml in rows)
                    await _siiSender.SendXml(xml);
            }
            finally
            {
                // Saves in finally, so statuses set on rows sent before an exception are still
                // stored; the exception still propagates.
                _dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Gets all XMLs with the same invoicekey but a different XML Id (meaning they are different events, but for the same invoices),
        /// for which the response was an Accepted status.
        /// This check is necessary to prevent the invoice being modified for a customer while it had already been successfully filed for an Identified Customer.
        /// It has to be the same customer even though identification of the Invoice is always based on the Number and Original Date,
        /// because the Identification in the DataNode is not per customer for all events.
        /// The documents it returns are used to make sure Invoices are not reported with two different states,
        /// like for example being both 'Sent To Identified Customer' and 'Covered By Receiver'
        /// </summary>
        private List<string> GetLastSucceededXmls(int xmlToSendId)
        {
            // first get all the relevant invoicekeys from the XML to send
            var invoiceKeysFromXml = this._dbContext.RealTimeES.Where(r => r.XmlID == xmlToSendId).Select(r => r.InvoiceKey).ToList();

            // then search all the RealTimeES that share these keys (but the XmlID is different in this case as otherwise these events would already have been combined in one and they would be the same key) that have a successfull (or with errors) status
            var xmlIds = this._dbContext.RealTimeES.Where(r => invoiceKeysFromXml.Contains(r.InvoiceKey) && r.XmlID != xmlToSendId && (r.Proc_Status == "Accepted" || r.Proc_Status == "AcceptedWithErrors")).Select(r => r.XmlID).Distinct().ToList();

            // then extract the EventXMLs of those events
            return _dbContext.RealTimeESXML.Where(x => xmlIds.Contains(x.ID)).OrderByDescending(x => x.ID).Select(x => x.DocumentXML).ToList();
        }
    }
}

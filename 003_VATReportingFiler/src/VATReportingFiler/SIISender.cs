/*
 * Submits one stored XML report to the SII web service over HTTPS with a client certificate. The
 * reporter is taken from the report's first record. Its newest Spanish VAT number that has
 * certificate data is found, and the certificate is loaded either from AWS secrets or from the
 * local certificate store, depending on a reporting setting. The XML is then cleaned, wrapped in a
 * SOAP envelope, routed by RealTimeESServiceAddress and posted. The outcome is written to the
 * entity's Status, Error and XMLResponse fields. Failures are recorded on the entity and logged,
 * not thrown, and the public SendXml saves the context on every path.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml;
using VATReportingFiler.Data;
using System;
using System.Configuration;

namespace VATReportingFiler
{
    public class SIISender
    {
        private RealTimeEntities _dbContext;
        private CertificateRepository _certificateRepository;
        private Logger _logger;

        public SIISender(RealTimeEntities dbContext, Logger logger, CertificateRepository certificateRepository)
        {
            _dbContext = dbContext;
            _logger = logger;
            _certificateRepository = certificateRepository;
        }

        /// <summary>
        /// Entry point; it does not rethrow, so callers see the result only through the entity's
        /// fields after the save in finally.
        /// </summary>
        public async Task SendXml(RealTimeESXML siiXml)
        {
            try
            {
                // The whole report is attributed to the reporter of its first record.
                RealTimeES firstInvoice = siiXml.RealTimeES.FirstOrDefault();
                if (firstInvoice == null)
                {
                    FailSiiXmlAsError(siiXml, "This xml report has no records and will not be submitted");
                    return;
                }

                // Keeps VAT numbers of that company with Country "ES" and either a thumbprint or
                // stored certificate data. The latest StartDate wins.
                var reporterVATNumber = _dbContext.VATNumbers
                .Where(v => v.CompanyId == firstInvoice.ReporterID && (!string.IsNullOrEmpty(v.ESSIICertificate) || v.SiiCertificate != null) && v.Country == "ES")
                .OrderByDescending(v => v.StartDate)
                .FirstOrDefault();

                if (reporterVATNumber == null)
                {
                    // The company code is used only in the message; if no company matches, the
                    // null-conditional leaves it empty.
                    var reporterCode = _dbContext.Companies.FirstOrDefault(c => c.ID == firstInvoice.ReporterID)?.Code;
                    FailSiiXmlAsError(siiXml, "Unable to send XML for Reporter " + reporterCode + " as not able to find a ES VAT number with certificate thumbprint set on VAT Number Details screen. The XML report will not be send");
                    return;
                }

                var certificateThumbprint = reporterVATNumber.ESSIICertificate;
                // Only the exact value "1" selects the secrets path; a missing setting or any
                // other value uses the local store by thumbprint.
                var storeCertificatesInDatabase = _dbContext.ReportingSettings.FirstOrDefault(rs => rs.ReportingSettingsName.Equals("EsSIIStoreCertificatesInDb"))?.ReportingSettingsValue == "1";

                // The secrets path reads the SiiCertificate field, while the store path reads the
                // ESSIICertificate thumbprint.
                var certificate = storeCertificatesInDatabase ? await _certificateRepository.GetFromAwsSecretsStore(reporterVATNumber.SiiCertificate) : _certificateRepository.GetFromCertificateStore(reporterVATNumber.ESSIICertificate);

                if (certificate == null)
                {
                    string erorMessage = "";
                    if (storeCertificatesInDatabase)
                    {
                        erorMessage = $"The certificate for VAT Number {reporterVATNumber.ID.ToString()} was not found. Unable to send request";
                    }
                    else
                    {
                        erorMessage = $"The certificate configured with ThumbPrint {certificateThumbprint} was not found. Unable to send request";
                    }
                    
                    FailSiiXmlAsError(siiXml, erorMessage);
                    return;
                }

                // This call runs the synchronous private overload, which records success or
                // failure on siiXml itself and disposes the certificate.
                SendXml(siiXml, certificate);
                return;
            }
            catch (Exception ex)
            {
                _logger.Log(string.Format(" SendXml Error {0} {1}", ex.Message , ex.InnerException));
            }
            finally
            {
                // Runs after every early return as well, which persists the status changes made by
                // FailSiiXmlAsError and the send overload.
                _dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Changes the entity only; saving is left to the caller's finally block.
        /// </summary>
        private void FailSiiXmlAsError(RealTimeESXML siiXml, string errorMessage)
        {
            siiXml.Status = "SENT_FAILED";
            siiXml.Error = errorMessage;

            _logger.Log(errorMessage);
        }

        private void SendXml(RealTimeESXML xmlES, X509Certificate2 certificate)
        {
            try
            {
                // Stamped with local time before any step can fail, so failed attempts also get a
                // send time.
                xmlES.XmlSent = System.DateTime.Now;
                // Order matters: the declaration is stripped before wrapping, and the endpoint is
                // chosen from the finished envelope text.
                var xml = CleanFormXmlDocument(xmlES.DocumentXML);
                var soapEnvelopeXml = EmbedInSoapEnvelope(xml);

                var useProductionEnvironment = UseSIIProductionEnvironment();
                var sendTo = RealTimeESServiceAddress.Get(soapEnvelopeXml, useProductionEnvironment);

                // These ServicePointManager settings are process-wide and apply to every later
                // request in the process, not only this one.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

                var req = CreateWebRequest(sendTo);

                int timeOut;
                // HttpWebRequest.Timeout is in milliseconds; a missing or unparsable SiiTimeOut
                // keeps the default of 100000.
                if (Int32.TryParse(ConfigurationManager.AppSettings["SiiTimeOut"], out timeOut))
                {
                    req.Timeout = timeOut;
                }

                req.ClientCertificates.Add(certificate);
                                
                var doc = new XmlDocument();
                // The envelope is parsed again before writing, so malformed report XML fails here
                // and ends as SENT_FAILED.
                doc.LoadXml(soapEnvelopeXml);

                using (var stream = req.GetRequestStream())
                {
                    doc.Save(stream);
                }

                // GetResponse throws WebException for non-success HTTP statuses, so those replies
                // go to the catch block. Any success status is marked SENT_SUCCEEDED whatever the
                // body says.
                using (var response = req.GetResponse())
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        xmlES.XMLResponse = reader.ReadToEnd();
                    }
                }

                xmlES.Status = "SENT_SUCCEEDED";
                _logger.Log("Sent succeeded using certificate: " + certificate.Thumbprint);
                return;
            }
            catch (Exception exception)
            {
                xmlES.Status = "SENT_FAILED";
                // Stores the full exception text, including the stack trace.
                xmlES.Error = exception.ToString();
                _logger.Log("Failed to sent request: " + exception.ToString());
                return;
            }
            finally
            {
                // The certificate is disposed on every path, so a caller must not use it after
                // this call.
                certificate.Dispose();
            }
        }

        /// <summary>
        /// Removes the xsi schemaLocation and namespace declaration from the root and drops a
        /// leading XML declaration. The document can then be placed inside the envelope body, where
        /// a second declaration would make the envelope invalid XML.
        /// </summary>
        private string CleanFormXmlDocument(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            
            doc.DocumentElement.RemoveAttribute("xsi:schemaLocation");
            doc.DocumentElement.RemoveAttribute("xmlns:xsi");
            if (doc.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
            {
                doc.RemoveChild(doc.FirstChild);//Remove the preceeding tags
            }
            return doc.OuterXml;
        }

        private string EmbedInSoapEnvelope(string xml)
        {
            // The envelope supplies the only XML declaration; the cleaned report becomes the sole
            // content of Body.
            return
           "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n                    " + 
           "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\">\r\n                    " + 
           "<soapenv:Body>" + xml + "</soapenv:Body></soapenv:Envelope>";
        }

        private HttpWebRequest CreateWebRequest(string sendTo)
        {
            var req = (HttpWebRequest)WebRequest.Create(sendTo);
            // Cleared first so the system default proxy is never used; only proxy settings from
            // the database can set one.
            req.Proxy = null;

            req.ContentType = "text/xml;charset=\"utf-8\"";
            req.Accept = "text/xml";
            req.Method = "POST";

            var proxySettings = new ProxySettings();
            proxySettings.LoadSettingsFromDatabase(_dbContext);
            if (proxySettings.HasProxy())
            {
                _logger.Log("WebRequest - ProxySettings in Db");
                _logger.Log("WebRequest - ProxySettings in Db - Uri: " + proxySettings.GetProxyServer());
                _logger.Log("WebRequest - ProxySettings in Db - Username: " + proxySettings.ProxyUser);
                _logger.Log("WebRequest - ProxySettings in Db - Pw: " + proxySettings.GetProxyPassForLog());
                _logger.Log("WebRequest - ProxySettings in Db - Domain: " + proxySettings.ProxyDomain);

                WebProxy proxyObject = new WebProxy();
                proxyObject.Address = new System.Uri(proxySettings.GetProxyServer());

                // With no user name, the process account's default credentials are used. A user
                // without a domain gets a two-part credential, and a user with a domain gets a
                // three-part one.
                if (string.IsNullOrWhiteSpace(proxySettings.ProxyUser))
                {
                    _logger.Log("WebRequest - UseDefaultCredentials");
                    proxyObject.UseDefaultCredentials = true;
                }
                else
                {
                    _logger.Log("WebRequest - Use NetworkCredentials");
                    proxyObject.UseDefaultCredentials = false;
                    if (string.IsNullOrWhiteSpace(proxySettings.ProxyDomain))
                    {
                        _logger.Log("WebRequest - Credentials - U-P");
                        proxyObject.Credentials = new NetworkCredential(proxySettings.ProxyUser, proxySettings.GetProxyPass());
                    }
                    else
                    {
                        _logger.Log("WebRequest - Credentials - U-P-D");
                        proxyObject.Credentials = new NetworkCredential(proxySettings.ProxyUser, proxySettings.GetProxyPass(), proxySettings.ProxyDomain);
                    }
                }
                
                req.Proxy = proxyObject;
            } else
            {
                _logger.Log("WebRequest - No ProxySettings found in Db");
            }

            // Logs the final state of req.Proxy, which is non-null only when the database settings
            // supplied a proxy.
            if (req.Proxy != null)
            {
                _logger.Log("WebRequest - Created with Proxy");
            }
            else
            {
                _logger.Log("WebRequest - Created without Proxy");
            }

            return req;
        }

        /// <summary>
        /// Returns true only when the EsSIIUseProductionEnvironment setting equals "1".
        /// </summary>
        private bool UseSIIProductionEnvironment()
        {
            var reportingSetting = _dbContext.ReportingSettings.FirstOrDefault(s => s.ReportingSettingsName == "EsSIIUseProductionEnvironment");
            // On first use the setting is created as "0" and saved at once, so the test endpoint
            // is the default and the row exists for later edits.
            if (reportingSetting == null)
            {
                reportingSetting = new ReportingSettings() { ReportingSettingsName = "EsSIIUseProductionEnvironment", ReportingSettingsValue = "0" };
                _dbContext.ReportingSettings.Add(reportingSetting);
                _dbContext.SaveChanges();
            }

            return reportingSetting.ReportingSettingsValue == "1";
        }
    }
}

/*
 * Sends one aggregated SII XML report to the tax service and records the outcome on the
 * RealTimeESXML row. The public SendXml finds the reporter's newest Spanish VAT number that has a
 * certificate, then loads the certificate from the store or from the database. The private
 * overload cleans the XML, wraps it in a SOAP envelope, picks the endpoint and posts it over
 * client-certificate TLS. It stores the response or the error and the status, and every path ends
 * in a SaveChanges on the shared context.
 */
using System;
using System.Configuration;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml;
using VATReportingFiler.Data;

namespace VATReportingFiler
{
    public class SiiSender
    {
        private readonly RealTimeEntities _dbContext;
        private readonly CertificateRepository _certificateRepository;
        private readonly Logger _logger;

        public SiiSender(RealTimeEntities dbContext, Logger logger, CertificateRepository certificateRepository)
        {
            _dbContext = dbContext;
            _logger = logger;
            _certificateRepository = certificateRepository;
        }

        /// <summary>
        /// Early failures set Status to SENT_FAILED with a message; unexpected exceptions are only
        /// logged, leaving Status as it was, and the finally saves in every case.
        /// </summary>
        public async Task SendXml(RealTimeESXML siiXml)
        {
            try
            {
                // The first record's ReporterID decides which company's certificate signs the
                // whole report.
                var firstInvoice = siiXml.RealTimeES.FirstOrDefault();

                if (firstInvoice == null)
                {
                    FailSiiXmlAsError(siiXml, "This xml report has no records and will not be submitted");
                    return;
                }

                // Only Country "ES" rows with a thumbprint or a linked stored certificate qualify;
                // the latest StartDate wins, and Include loads SiiCertificate for the database
                // path.
                var reporterVatNumber = _dbContext.VATNumbers
                    .Where(v => v.CompanyId == firstInvoice.ReporterID && (!string.IsNullOrEmpty(v.ESSIICertificate) || v.SiiCertificate != null) && v.Country == "ES")
                    .OrderByDescending(v => v.StartDate)
                    .Include(vatNumbers => vatNumbers.SiiCertificate)
                    .FirstOrDefault();
                string certificateThumbprint;
                X509Certificate2 certificate;
                if (reporterVatNumber == null)
                {
                    var reporterCode = _dbContext.Companies
                        .FirstOrDefault(c => c.ID == firstInvoice.ReporterID)?.Code;
                    FailSiiXmlAsError(siiXml,
                        $"Unable to send XML for Reporter {reporterCode} as not able to find a ES VAT number with certificate thumbprint set on VAT Number Details screen. The XML report will not be send");
                    return;
                }
                certificateThumbprint = reporterVatNumber.ESSIICertificate;

                // Only a setting value of exactly "1" selects database certificates; a missing row
                // or any other value uses the Windows stores.
                if (_dbContext.ReportingSettings.FirstOrDefault(rs => rs.ReportingSettingsName.Equals(ReportingSettingsNames.EsSiiStoreCertificatesInDb))?.ReportingSettingsValue == "1")
                {
                    certificate = await _certificateRepository.GetFromAwsSecretsStore(reporterVatNumber.SiiCertificate);
                    if (certificate == null)
                    {
                        FailSiiXmlAsError(siiXml,
                            $"The certificate for VAT Number {reporterVatNumber.ID} was not found. Unable to send request");
                        return;
                    }
                }
                else
                {
                    certificate = _certificateRepository.GetFromCertificateStore(reporterVatNumber.ESSIICertificate);
                    if (certificate == null)
                    {
                        FailSiiXmlAsError(siiXml,
                            $"The certificate configured with ThumbPrint {certificateThumbprint} was not found. Unable to send request");
                        return;
                    }
                }
                
                // The two-argument call binds to the synchronous private overload, which catches
                // its own failures and disposes the certificate.
                SendXml(siiXml, certificate);
            }
            catch (Exception ex)
            {
                _logger.Log($" SendXml Error {ex.Message} {ex.InnerException}");
            }
            finally
            {
                // Persists the status, error, response and any queued log rows, including after
                // the early returns above.
                _dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Marks the report failed and logs the reason; persisting is left to the caller's
        /// SaveChanges.
        /// </summary>
        private void FailSiiXmlAsError(RealTimeESXML siiXml, string errorMessage)
        {
            siiXml.Status = "SENT_FAILED";
            siiXml.Error = errorMessage;
            _logger.Log(errorMessage);
        }

        /// <summary>
        /// XmlSent is set before any step that can fail, so failed attempts also carry a send time.
        /// </summary>
        private void SendXml(RealTimeESXML xmlEs, X509Certificate2 certificate)
        {
            try
            {
                xmlEs.XmlSent = DateTime.Now;

                // The SOAP text is built before the endpoint is chosen because
                // RealTimeEsServiceAddress matches element names within it.
                var cleanXml = CleanFormXmlDocument(xmlEs.DocumentXML);
                var xmlWithSoap = EmbedInSoapEnvelope(cleanXml);
                var useProductionEnvironment = UseSiiProductionEnvironment();
                var sendTo = RealTimeEsServiceAddress.Get(xmlWithSoap, useProductionEnvironment);

                // Restricts the process-wide ServicePointManager to TLS 1.2 and 1.3; this affects
                // every later request in the process.
                const SecurityProtocolType flags = SecurityProtocolType.Tls12 |
                                                   SecurityProtocolType.Tls13;

                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = flags;


                var httpWebRequest = CreateWebRequest(sendTo);
                // HttpWebRequest.Timeout is in milliseconds; a missing or non-numeric SiiTimeOut
                // keeps the framework default of 100 seconds.
                if (int.TryParse(ConfigurationManager.AppSettings["SiiTimeOut"], out var siiTimeOut))
                {
                    httpWebRequest.Timeout = siiTimeOut;
                }

                httpWebRequest.ClientCertificates.Add(certificate);
                var xmlDocument = new XmlDocument();
                // The envelope is parsed again so malformed content fails here, before the request
                // stream is opened.
                xmlDocument.LoadXml(xmlWithSoap);
                using (var stream = httpWebRequest.GetRequestStream())
                {
                    xmlDocument.Save(stream);
                }

                // GetResponse throws WebException for non-success HTTP statuses, so those land in
                // the catch and become SENT_FAILED.
                using (var response = httpWebRequest.GetResponse())
                {
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        xmlEs.XMLResponse = sr.ReadToEnd();
                    }
                }

                xmlEs.Status = "SENT_SUCCEEDED";
                _logger.Log($"Sent succeeded using certificate: {certificate.Thumbprint}");
            }
            catch (Exception ex)
            {
                xmlEs.Status = "SENT_FAILED";
                xmlEs.Error = ex.ToString();
                _logger.Log("Failed to sent request: " + ex);
            }
            finally
            {
                // Disposed on every path, so the caller must not use the certificate object after
                // this call.
                certificate.Dispose();
            }
        }

        /// <summary>
        /// Removes the schemaLocation and xsi namespace attributes from the root and drops a
        /// leading XML declaration, because a declaration cannot appear inside the SOAP Body.
        /// </summary>
        private string CleanFormXmlDocument(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);

            document.DocumentElement?.RemoveAttribute("xsi:schemaLocation");
            document.DocumentElement?.RemoveAttribute("xmlns:xsi");

            if (document.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
            {
                document.RemoveChild(document.FirstChild);
            }

            return document.OuterXml;
        }

        private string EmbedInSoapEnvelope(string xml)
        {
            // Plain string concatenation; the body must already be a declaration-free fragment,
            // which CleanFormXmlDocument ensures.
            return @"<?xml version=""1.0"" encoding=""utf-8""?>
                    <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"">
                    <soapenv:Body>" + xml + @"</soapenv:Body></soapenv:Envelope>";
        }

        /// <summary>
        /// Builds a text/xml POST request; proxy settings are reloaded from the database for each
        /// request, so setting changes apply without a restart.
        /// </summary>
        private HttpWebRequest CreateWebRequest(string sendTo)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(sendTo);
            httpWebRequest.ContentType = @"text/xml;charset=""utf-8""";
            httpWebRequest.Accept = "text/xml";
            httpWebRequest.Method = "POST";

            var proxySettings = new ProxySettings();
            proxySettings.LoadSettingsFromDatabase(_dbContext);

            if (proxySettings.HasProxy())
            {
                _logger.Log("WebRequest - ProxySettings in Db");
                _logger.Log($"WebRequest - ProxySettings in Db - Uri: {proxySettings.GetProxyServer()}");
                _logger.Log($"WebRequest - ProxySettings in Db - Username: {proxySettings.ProxyUser}");
                _logger.Log($"WebRequest - ProxySettings in Db - Pw: {proxySettings.GetProxyPassForLog()}");
                _logger.Log($"WebRequest - ProxySettings in Db - Domain: {proxySettings.ProxyDomain}");
     
		        // new Uri requires a scheme, which SetProxyServer adds when it is missing.
		        var proxy = new WebProxy
                {
                    Address = new Uri(proxySettings.GetProxyServer())
                };
                
                // With no proxy user, the process's own Windows credentials are offered to the
                // proxy.
                if (string.IsNullOrWhiteSpace(proxySettings.ProxyUser))
                {
                    _logger.Log("WebRequest - UseDefaultCredentials");
                    proxy.UseDefaultCredentials = true;
                }
                else
                {
                    _logger.Log("WebRequest - Use NetworkCredentials");
                    proxy.UseDefaultCredentials = false;
                    // The domain argument is used only when ProxyDomain is non-blank.
                    if (string.IsNullOrWhiteSpace(proxySettings.ProxyDomain))
                    {
                        _logger.Log("WebRequest - Credentials - U-P");
                        proxy.Credentials = new NetworkCredential(proxySettings.ProxyUser, proxySettings.GetProxyPass());
                    }
                    else
                    {
                        _logger.Log("WebRequest - Credentials - U-P-D");
                        proxy.Credentials = new NetworkCredential(proxySettings.ProxyUser, proxySettings.GetProxyPass(), proxySettings.ProxyDomain);
                    }
                }
               
                httpWebRequest.Proxy = proxy;
            }
            else
            {
                _logger.Log("WebRequest - No ProxySettings found in Db");
            }
	    
    	    // Reports whatever Proxy value the request ends up holding.
    	    _logger.Log(httpWebRequest.Proxy != null
                ? "WebRequest - Created with Proxy"
                : "WebRequest - Created without Proxy");

            return httpWebRequest;
        }

        /// <summary>
        /// A missing row is created with "0" and saved at once, so the test environment is the
        /// default and only "1" means production.
        /// </summary>
        private bool UseSiiProductionEnvironment()
        {
            var reportingSettings = _dbContext.ReportingSettings.FirstOrDefault(s =>
                s.ReportingSettingsName == ReportingSettingsNames.EsSiiUseProductionEnvironment);

            if (reportingSettings == null)
            {
                reportingSettings = new ReportingSettings
                {
                    ReportingSettingsName = ReportingSettingsNames.EsSiiUseProductionEnvironment,
                    ReportingSettingsValue = "0"
                };

                _dbContext.ReportingSettings.Add(reportingSettings);
                _dbContext.SaveChanges();
            }

            return reportingSettings.ReportingSettingsValue == "1";
        }
    }
}

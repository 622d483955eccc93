/*
 * Fakes the tax authority's reply for queued outgoing documents so the sending flow can be tested
 * without a network call. SendAll takes one row with status NEW, builds an answer from its XML
 * through GetResponse, and saves the row as sent or failed. GetResponse copies the request's
 * header and each invoice's identifying fields into a response document. GenerateDocumentResponse
 * builds one response line per invoice, marked accepted or rejected. Whether everything is
 * accepted depends only on how many rows the RealTimeESXML table holds.
 */
using System;
using System.Linq;
using System.Xml;
using VATReportingFiler.Data;

namespace VATReportingFiler
{
    public class XmlDispatcherMocked
    {
        private readonly string _connectionString;

        public XmlDispatcherMocked(string connectionString)
        {
            _connectionString = connectionString;
        }

        public void SendAll()
        {
            // A fresh context per call means the status change below is the only pending change
            // that SaveChanges writes.
            using var dbContext = new RealTimeEntities(_connectionString);
            // Only the first NEW row is handled per call; further rows wait for later calls.
            var xml = dbContext.RealTimeESXML.FirstOrDefault(x => x.Status == "NEW");
            if (xml == null)
                return;
            try
            {
                // The sent time is set before GetResponse can throw, so it is kept on failed rows
                // too.
                xml.XmlSent = DateTime.Now;
                // Tested and when there are not multiple XMLs for one day then this is the fault repsonse.
                xml.XMLResponse = this.GetResponse(xml.DocumentXML, dbContext.RealTimeESXML.Count() != 1);
                xml.Status = "SENT_SUCCEEDED";
            }
            catch (Exception e)
            {
                // Any exception, such as malformed XML in LoadXml, lands here and the full
                // exception text is stored instead of a response.
                xml.Status = "SENT_FAILED";
                xml.Error = e.ToString();
            }

            dbContext.SaveChanges();
        }
        private string GetResponse(string inputXml, bool acceptDocuments)
        {
            var doc = new XmlDocument();
            doc.LoadXml(inputXml);
            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
            nsmgr.AddNamespace("siiLR", "https://www2.agenciatributaria.gob.es/static_files/common/internet/dep/aplicaciones/es/aeat/ssii/fact/ws/SuministroLR.xsd");
            nsmgr.AddNamespace("sii", "https://www2.agenciatributaria.gob.es/static_files/common/internet/dep/aplicaciones/es/aeat/ssii/fact/ws/SuministroInformacion.xsd");

            // Matches only when the document root is SuministroLRFacturasEmitidas in the siiLR
            // namespace; otherwise cabecera is null and the response gets an empty Cabecera
            // element.
            var cabecera = doc.SelectSingleNode("/siiLR:SuministroLRFacturasEmitidas/sii:Cabecera", nsmgr);

            string xmlCabecera = "<siiLR:Cabecera>" + cabecera?.InnerXml + "</siiLR:Cabecera>";
            string xmlEstadoEnvio = "<siiLR:EstadoEnvio>" + (acceptDocuments ? "Correcto" : "Incorrecto") + "</siiLR:EstadoEnvio>";

            string xmlLineResponses = String.Empty;

            // The leading // searches the whole document, so each matching invoice record yields
            // one response line, in document order.
            var facturasEmitidas = doc.SelectNodes("//siiLR:SuministroLRFacturasEmitidas/siiLR:RegistroLRFacturasEmitidas", nsmgr);
            if (facturasEmitidas != null)
            {
                foreach (XmlNode node in facturasEmitidas)
                {
                    // A missing element gives null, which is written out as an empty element
                    // value.
                    var NIF = node.SelectSingleNode("./siiLR:IDFactura/sii:IDEmisorFactura/sii:NIF", nsmgr)?.InnerText;
                    var numSerieFacturaEmisor = node.SelectSingleNode("./siiLR:IDFactura/sii:NumSerieFacturaEmisor", nsmgr)?.InnerText;
                    var fechaExpedicionFacturaEmisor = node.SelectSingleNode("./siiLR:IDFactura/sii:FechaExpedicionFacturaEmisor", nsmgr)?.InnerText;
                    xmlLineResponses += GenerateDocumentResponse(NIF, numSerieFacturaEmisor, fechaExpedicionFacturaEmisor, acceptDocuments);
                }
            }

            // The response is built as a string, and its root declares only the siiR and sii
            // prefixes, which is why the prefix replacement below is needed.
            string xmlResponse = "<siiLR:SuministroLRFacturasEmitidas  xmlns:siiR=\"https://www2.agenciatributaria.gob.es/static_files/common/internet/dep/aplicaciones/es/aeat/ssii/fact/ws/RespuestaSuministro.xsd\" xmlns:sii=\"https://www2.agenciatributaria.gob.es/static_files/common/internet/dep/aplicaciones/es/aeat/ssii/fact/ws/SuministroInformacion.xsd\">" + xmlCabecera + xmlEstadoEnvio + xmlLineResponses + "</siiLR:SuministroLRFacturasEmitidas>";
            // Responses have a different namespace prefix - hacky way to replace that prefix, but don't know how else to do this right now
            xmlResponse = xmlResponse.Replace("siiLR:", "siiR:");
            return xmlResponse;
        }
        private string CreateResponseXml(XmlNode cabeceraNode)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("siiLR", "SuministroLRFacturasEmitidas", "https://www2.agenciatributaria.gob.es/static_files/common/internet/dep/aplicaciones/es/aeat/ssii/fact/ws/SuministroLR.xsd");
            doc.AppendChild(root);
            XmlNode importedCabecera = doc.ImportNode(cabeceraNode, true);
            root.AppendChild(importedCabecera);
            return doc.OuterXml;
        }
        /// <summary>
        /// Each line repeats the invoice's issuer NIF, number and issue date, then adds either
        /// Correcto or Incorrecto with a fixed error code and description.
        /// </summary>
        private string GenerateDocumentResponse(string nif, string invoiceNumber, string invoiceDate, bool isSuccess)
        {
            var xmlIDFactura = $@"<siiLR:IDFactura>
                  <sii:IDEmisorFactura>
                  <sii:NIF>{nif}</sii:NIF>
                  </sii:IDEmisorFactura>
                  <sii:NumSerieFacturaEmisor>{invoiceNumber}</sii:NumSerieFacturaEmisor>
                  <sii:FechaExpedicionFacturaEmisor>{invoiceDate}</sii:FechaExpedicionFacturaEmisor>
                  ";

            if (isSuccess)
            {
                xmlIDFactura += $@"</siiLR:IDFactura><siiLR:EstadoRegistro>Correcto</siiLR:EstadoRegistro>";
            }
            else
            {
                // The closing tag already uses siiR; after GetResponse turns every siiLR: into
                // siiR:, the opening and closing tags match.
                xmlIDFactura += $@"</siiLR:IDFactura><siiLR:EstadoRegistro>Incorrecto</siiR:EstadoRegistro>
                        <siiLR:CodigoErrorRegistro>1126</siiLR:CodigoErrorRegistro>
                        <siiLR:DescripcionErrorRegistro>Valor del campo Ejercicio incorrecto. Este debe ser el año actual o anteriores</siiLR:DescripcionErrorRegistro>";
            }

            return $"<siiLR:RespuestaLinea>{xmlIDFactura}</siiLR:RespuestaLinea>";
        }
    }
}

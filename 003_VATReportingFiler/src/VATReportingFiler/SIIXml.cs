/*
 * Holds one parsed SII XML document together with a namespace manager for the soapenv, siiLR and
 * sii prefixes. It is used to read the Cabecera header's communication type, to compare the record
 * element that follows the header with another document's, and to append records copied from other
 * documents. All queries go through the same XPath prefixes set up in the constructor.
 */
using System.Xml;

namespace VATReportingFiler
{
    public class SIIXml
    {
        private XmlDocument _xmlDocument;
        private XmlNamespaceManager _docNsmgr;
        
        public SIIXml(string xml)
        {
            _xmlDocument = new XmlDocument();
            // LoadXml throws on malformed input, so an instance always wraps a parsed document.
            _xmlDocument.LoadXml(xml);

            _docNsmgr = new XmlNamespaceManager(_xmlDocument.NameTable);
            LoadNameSpaces(_docNsmgr);
        }

        public bool IsRedeliverDocument()
        {
            // Only the first TipoComunicacion found is checked, and its text must be exactly "A1".
            XmlNodeList typeCode = _xmlDocument.SelectNodes("//*/sii:Cabecera/sii:TipoComunicacion", _docNsmgr);
            return typeCode.Count > 0 && typeCode[0].InnerText == "A1";
        }

        /// <summary>
        /// Compares serialized record nodes as strings, so any difference in whitespace or
        /// attribute order counts as different data. If either document lacks a record node, the
        /// result is false.
        /// </summary>
        public bool HasSameData(SIIXml compareToXml)
        {
            var dataNode = GetDataNodeFromXml();
            var dataNode2 = compareToXml.GetDataNodeFromXml();

            return dataNode != null && dataNode2 != null && dataNode.OuterXml == dataNode2.OuterXml;
        }

        /// <summary>
        /// The record node is the element immediately after Cabecera, accepted only when its name
        /// starts with "Registro"; otherwise the result is null.
        /// </summary>
        public XmlNode GetDataNodeFromXml()
        {
            var cabeceraNode = GetCabeceraNode();
            if (cabeceraNode != null)
            {
                var dataNode = cabeceraNode.NextSibling;
                if (dataNode.Name.StartsWith("Registro"))
                {
                    return dataNode;
                }
            }

            return null;
        }

        public XmlNode GetCabeceraNode()
        {
            return _xmlDocument.SelectSingleNode("//*/sii:Cabecera", _docNsmgr);
        }

        /// <summary>
        /// Deep-imports the node into this document and appends it after the parent's existing
        /// children. This document must already contain a record node.
        /// </summary>
        public void AppendDataNode(XmlNode appendDataNode)
        {
            XmlNode dataNode = GetDataNodeFromXml();
            var newNode = dataNode.ParentNode.OwnerDocument.ImportNode(appendDataNode, true);
            dataNode.ParentNode.AppendChild(newNode);
        }

        public string GetXml()
        {
            return _xmlDocument.OuterXml;
        }

        private string GetXPathToMatchInvoicesFromDeletedDocumentTypes()
        {
            return "//*/siiLR:RegistroLRBajaExpedidas/siiLR:IDFactura | //*/siiLR:RegistroLRBajaDetOperacionIntracomunitaria/siiLR:IDFactura | //*/siiLR:RegistroLRBajaRecibidas/siiLR:IDFactura";
        }

        /// <summary>
        /// Prefixes are local to XPath queries here; matching depends on these namespace URIs, not
        /// on the prefixes used in the documents.
        /// </summary>
        private void LoadNameSpaces(XmlNamespaceManager nsmgr)
        {
            nsmgr.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
            nsmgr.AddNamespace("siiLR", "https://www2.agenciatributaria.gob.es/static_files/common/internet/dep/aplicaciones/es/aeat/ssii/fact/ws/SuministroLR.xsd");
            nsmgr.AddNamespace("sii", "https://www2.agenciatributaria.gob.es/static_files/common/internet/dep/aplicaciones/es/aeat/ssii/fact/ws/SuministroInformacion.xsd");
        }
    }
}

/*
 * Wraps an SII XML document to query and edit its Cabecera header and the data node that follows
 * it. XPath lookups use the sii and siiLR prefixes registered at construction. Nodes from another
 * SiiXml can be compared or appended, and the combined document is read back as text.
 */
using System.Xml;

namespace VATReportingFiler
{
    public class SiiXml
    {
        private readonly XmlDocument _xmlDocument;
        private readonly XmlNamespaceManager _docNsmgr;

        public SiiXml(string xml)
        {
            _xmlDocument = new XmlDocument();
            _xmlDocument.LoadXml(xml);
            // Prefixes must be registered on a manager tied to this document's name table before
            // any XPath using them runs.
            _docNsmgr = new XmlNamespaceManager(_xmlDocument.NameTable);
            LoadNameSpaces(_docNsmgr);
        }

        public bool IsRedeliverDocument()
        {
            // Only the first TipoComunicacion under a Cabecera is checked, and it must be exactly
            // "A1".
            var nodes = _xmlDocument.SelectNodes("//*/sii:Cabecera/sii:TipoComunicacion", _docNsmgr);
            return nodes != null && nodes.Count > 0 && nodes[0].InnerText == "A1";
        }

        public bool HasSameData(SiiXml compareToXml)
        {
            var dataNode = GetDataNodeFromXml();
            var compareToDataNode = compareToXml.GetDataNodeFromXml();
            // Compares the serialized text of the two data nodes, so attribute order and
            // whitespace count; a missing node on either side gives false.
            return dataNode != null && compareToDataNode != null && dataNode.OuterXml == compareToDataNode.OuterXml;
        }

        public XmlNode GetDataNodeFromXml()
        {
            var possibleDataNode = GetCabeceraNode()?.NextSibling;
            // The data node is the Cabecera's next sibling, accepted only when its Name starts
            // with "Registro"; otherwise null.
            return possibleDataNode != null && possibleDataNode.Name.StartsWith("Registro") ? possibleDataNode : null;
        }

        public XmlNode GetCabeceraNode()
        {
            return _xmlDocument.SelectSingleNode("//*/sii:Cabecera", _docNsmgr);
        }

        public void AppendDataNode(XmlNode appendDataNode)
        {
            // Requires an existing data node, since curDataNode is used without a null check; the
            // appended node is deep-imported and added as the last child of that node's parent.
            var curDataNode = GetDataNodeFromXml();
            if (curDataNode.ParentNode != null && curDataNode.ParentNode.OwnerDocument != null)
            {
                XmlNode newNode = curDataNode.ParentNode.OwnerDocument.ImportNode(appendDataNode, true);
            
                curDataNode.ParentNode.AppendChild(newNode);
            }
        }

        public string GetXml()
        {
            return _xmlDocument.OuterXml;
        }

        private string GetXPathToMatchInvoicesFromDeletedDocumentTypes()
        {
            // Union of three paths selecting IDFactura under the three deletion record types,
            // using the siiLR prefix.
            return @"//*/siiLR:RegistroLRBajaExpedidas/siiLR:IDFactura | //*/siiLR:RegistroLRBajaDetOperacionIntracomunitaria/siiLR:IDFactura | //*/siiLR:RegistroLRBajaRecibidas/siiLR:IDFactura";
        }

        private static void LoadNameSpaces(XmlNamespaceManager nsmgr)
        {
            // These prefix-to-namespace pairs must match the namespaces used in the XML for the
            // sii and siiLR XPaths to find anything.
            nsmgr.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
            nsmgr.AddNamespace("siiLR",
                "https://www2.agenciatributaria.gob.es/static_files/common/internet/dep/aplicaciones/es/aeat/ssii/fact/ws/SuministroLR.xsd");
            nsmgr.AddNamespace("sii",
                "https://www2.agenciatributaria.gob.es/static_files/common/internet/dep/aplicaciones/es/aeat/ssii/fact/ws/SuministroInformacion.xsd");
        }
    }
}

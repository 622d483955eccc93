/*
 * Chooses the SII SOAP endpoint for a request. The root URI comes from app settings according to
 * the production flag, and an endpoint path is picked by looking for known request element names
 * in the XML text.
 */
using System;
using System.Configuration;

namespace VATReportingFiler
{
    public class RealTimeEsServiceAddress
    {
        public static string Get(string xml, bool useProductionEnv)
        {
            // Reads SiiRootUriProduction or SiiRootUriTest from the application configuration.
            var siiRootUri = useProductionEnv
                ? ConfigurationManager.AppSettings["SiiRootUriProduction"]
                : ConfigurationManager.AppSettings["SiiRootUriTest"];

            if (string.IsNullOrWhiteSpace(siiRootUri))
            {
                throw new Exception($"Unable to determine root service URI");
            }
            
            // Checks run in this order and the first hit wins; the Suministro names include the
            // opening "<" while the Baja and Consulta names match anywhere in the text. E.g. XML
            // containing "<SuministroLRCobrosEmitidas" falls through to the COB path.
            if (xml.Contains("<SuministroLRFacturasEmitidas") || xml.Contains("BajaLRFacturasEmitidas") || xml.Contains("ConsultaLRFacturasEmitidas"))
            {
                return siiRootUri + "/wlpl/SSII-FACT/ws/fe/SiiFactFEV1SOAP";
            }

            if (xml.Contains("<SuministroLRFacturasRecibidas") || xml.Contains("BajaLRFacturasRecibidas") || xml.Contains("ConsultaLRFacturasRecibidas"))
            {
                return siiRootUri + "/wlpl/SSII-FACT/ws/fr/SiiFactFRV1SOAP";
            }

            if (xml.Contains("SuministroLRDetOperacionIntracomunitaria") || xml.Contains("<BajaLRDetOperacionIntracomunitaria"))
            {
                return siiRootUri + "/wlpl/SSII-FACT/ws/oi/SiiFactOIV1SOAP";
            }

            if (xml.Contains("<SuministroLRCobrosEmitidas"))
            {
                return siiRootUri + "/wlpl/SSII-FACT/ws/fe/SiiFactCOBV1SOAP";
            }

            if (xml.Contains("<SuministroLRPagosRecibidas"))
            {
                return siiRootUri + "/wlpl/SSII-FACT/ws/fr/SiiFactPAGV1SOAP";
            }

            // XML matching none of the names is rejected here rather than sent to a default
            // endpoint.
            throw new Exception($"Unable to determine service address");
        }
    }
}

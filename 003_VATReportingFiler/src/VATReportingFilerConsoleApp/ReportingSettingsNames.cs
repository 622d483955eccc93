/*
 * Names of the ReportingSettings rows that control the SII environment, certificate source and
 * proxy configuration.
 */
namespace VATReportingFiler
{
    public class ReportingSettingsNames
    {
        /// <summary>
        /// Only the value "1" selects the production root URI; SiiSender creates this row with "0"
        /// when it is missing.
        /// </summary>
        public const string EsSiiUseProductionEnvironment = "EsSIIUseProductionEnvironment";
        /// <summary>
        /// Value "1" makes SiiSender load certificates from database records instead of the Windows
        /// stores.
        /// </summary>
        public const string EsSiiStoreCertificatesInDb = "EsSIIStoreCertificatesInDb";
        public const string ProxyServer = "ProxyServer";
        public const string ProxyPort = "ProxyPort";
        public const string ProxyUserName = "ProxyUserName";
        public const string ProxyPassword = "ProxyPassword";
        public const string ProxyBasicAuthentication = "ProxyBasicAuthentication";
        public const string ProxyDomain = "ProxyDomain";
    }
}

/*
 * Holds outbound proxy configuration read by name from the ReportingSettings table. The server is
 * normalised to carry a scheme, and the password is stored base64-encoded and decoded when set.
 * SiiSender builds one per request, loads it from the database, and uses the server, user,
 * password and domain to configure a WebProxy.
 */
using System;
using System.Linq;
using System.Text;
using VATReportingFiler.Data;

namespace VATReportingFiler
{
    public class ProxySettings
    {
        private string _proxyServer;
        /// <summary>
        /// Holds the decoded plain-text password; only GetProxyPassForLog should be used for
        /// logging.
        /// </summary>
        private string _proxyPass;

        //Needs to join ProxyServer and ProxyPort because in Web.Config a Port is required for net.WebProxy.Address
        //while in Migration Tool is not allowed to enter a port.
        public string GetProxyServer()
        {
            return ProxyPort > -1 && !string.IsNullOrWhiteSpace(_proxyServer)
                ? $"{_proxyServer}:{ProxyPort}"
                : _proxyServer ?? "";
        }

        public void SetProxyServer(string value)
        {
            _proxyServer = value;
            if (_proxyServer != null
                && !string.IsNullOrWhiteSpace(_proxyServer)
                && !_proxyServer.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                && !_proxyServer.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                _proxyServer = "http://" + _proxyServer;
            }
        }

        public int ProxyPort { get; set; }

        public string ProxyUser { get; set; }

        public string GetProxyPass()
        {
            return _proxyPass;
        }

        public string GetProxyPassForLog()
        {
            // Produces one '*' per character of the decoded password, so logs reveal only its
            // length.
            return _proxyPass.Aggregate(string.Empty, (current, c) => current + "*");
        }

        public void SetProxyPass(string value)
        {
            _proxyPass = value;
            // Non-blank values must be valid base64 or Convert.FromBase64String throws
            // FormatException; the decoded bytes are read as UTF-8.
            if (!string.IsNullOrWhiteSpace(_proxyPass))
            {
                var base64EncodedBytes = Convert.FromBase64String(_proxyPass);
                _proxyPass = Encoding.UTF8.GetString(base64EncodedBytes);
            }
        }

        /// <summary>
        /// -1 when unset or unparsable.
        /// </summary>
        public int ProxyBasic { get; set; }

        public string ProxyDomain { get; set; }

        /// <summary>
        /// -1 in ProxyPort and ProxyBasic marks "not configured"; going through the setters keeps
        /// the same normalisation rules as database loading.
        /// </summary>
        public ProxySettings()
        {
            SetProxyServer(string.Empty);
            ProxyPort = -1;
            ProxyUser = string.Empty;
            SetProxyPass(string.Empty);
            ProxyBasic = -1;
            ProxyDomain = string.Empty;
        }

        public bool HasProxy()
        {
            // A proxy counts as configured only when the server text is non-blank; port, user and
            // password alone do not enable it.
            return !string.IsNullOrWhiteSpace(GetProxyServer());
        }

        /// <summary>
        /// Each setting is looked up by name and the first match wins; a missing row leaves the
        /// current value, and a present but non-numeric port or basic-auth value resets to -1.
        /// </summary>
        public void LoadSettingsFromDatabase(RealTimeEntities dbContext)
        {
            var reportingSettings =
                    dbContext.ReportingSettings.FirstOrDefault(s => s.ReportingSettingsName == ReportingSettingsNames.ProxyServer);

        
            if (reportingSettings != null)
            {
                SetProxyServer(reportingSettings.ReportingSettingsValue);
            }

            reportingSettings =
                dbContext.ReportingSettings.FirstOrDefault(s => s.ReportingSettingsName == ReportingSettingsNames.ProxyPort);

            if (reportingSettings != null)
            {
                if (int.TryParse(reportingSettings.ReportingSettingsValue, out var proxyPort))
                {
                    ProxyPort = proxyPort;
                }
                else
                {
                    ProxyPort = -1;
                }
            }

            reportingSettings =
                dbContext.ReportingSettings.FirstOrDefault(s => s.ReportingSettingsName == ReportingSettingsNames.ProxyUserName);

            if (reportingSettings != null)
            {
                ProxyUser = reportingSettings.ReportingSettingsValue;
            }

            reportingSettings =
                dbContext.ReportingSettings.FirstOrDefault(s => s.ReportingSettingsName == ReportingSettingsNames.ProxyPassword);

            if (reportingSettings != null)
            {
                SetProxyPass(reportingSettings.ReportingSettingsValue);
            }

            reportingSettings =
                dbContext.ReportingSettings.FirstOrDefault(s => s.ReportingSettingsName == ReportingSettingsNames.ProxyBasicAuthentication);

            if (reportingSettings != null)
            {
                if (int.TryParse(reportingSettings.ReportingSettingsValue, out var proxyBasic))
                {
                    ProxyBasic = proxyBasic;
                }
                else
                {
                    ProxyBasic = -1;
                }
            }

            reportingSettings =
                dbContext.ReportingSettings.FirstOrDefault(s => s.ReportingSettingsName == ReportingSettingsNames.ProxyDomain);

            if (reportingSettings != null)
            {
                ProxyDomain = reportingSettings.ReportingSettingsValue;
            }
        }
    }
}

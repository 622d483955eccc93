/*
 * Plain data holders for service results and program settings. Every constructor fills the string
 * properties with empty strings and creates fresh objects and lists, so a new instance reads as
 * empty rather than null. Values such as success and conditions are kept as strings, leaving any
 * parsing to the code that reads them.
 */
using System.Collections.Generic;

namespace SendToDigipoort.Classes
{
    /// <summary>
    /// Holds the fields of a deposit response, all as strings, including the timestamps and the
    /// tijdstempelStatusSpecified flag.
    /// </summary>
    public class DepositDocumentResult
    {
        public string aanleverKenmerk { get; set; }
        public string berichtsoort { get; set; }
        public string eerderAanleverKenmerk { get; set; }
        public string identiteitBelanghebbende { get; set; }
        public string identiteitOntvanger { get; set; }
        public string kenmerk { get; set; }
        public string rolBelanghebbende { get; set; }
        public string statusCode { get; set; }
        public string statusDetails { get; set; }
        public string statusFoutCode { get; set; }
        public string statusOmschrijving { get; set; }
        public string tijdstempelAangeleverd { get; set; }
        public string tijdstempelStatus { get; set; }
        public string tijdstempelStatusSpecified { get; set; }

        /// <summary>
        /// These four fault and outcome fields sit beside the message fields above and are filled
        /// the same way, as plain text.
        /// </summary>
        public string reportingFault { get; set; }
        public string conditions { get; set; }
        public string success { get; set; }
        public string faultActor { get; set; }

        /// <summary>
        /// Empty defaults mean a field the response never set reads as "" instead of null.
        /// </summary>
        public DepositDocumentResult()
        {
            aanleverKenmerk = string.Empty;
            berichtsoort = string.Empty;
            eerderAanleverKenmerk = string.Empty;
            identiteitBelanghebbende = string.Empty;
            identiteitOntvanger = string.Empty;
            kenmerk = string.Empty;
            rolBelanghebbende = string.Empty;
            statusCode = string.Empty;
            statusDetails = string.Empty;
            statusFoutCode = string.Empty;
            statusOmschrijving = string.Empty;
            tijdstempelAangeleverd = string.Empty;
            tijdstempelStatus = string.Empty;
            tijdstempelStatusSpecified = string.Empty;
            reportingFault = string.Empty;
            conditions = string.Empty;
            success = string.Empty;
            faultActor = string.Empty;
        }
    }

    /// <summary>
    /// Carries generated document text, the audit report content and a log alongside the success
    /// and conditions strings.
    /// </summary>
    public class GenerateDocumentResult
    {
        public string xbrlDocument { get; set; }
        public string auditReportContent { get; set; }
        public string reportLog { get; set; }

        public string conditions { get; set; }
        public string success { get; set; }

        public GenerateDocumentResult()
        {
            xbrlDocument = string.Empty;
            auditReportContent = string.Empty;
            reportLog = string.Empty;
            conditions = string.Empty;
            success = string.Empty;
        }
    }

    /// <summary>
    /// Besides strings, this result holds nested company and user objects and two lists.
    /// </summary>
    public class GetUserResult
    {
        public string conditions { get; set; }
        public string success { get; set; }
        public CompanyInfo company { get; set; }
        public UserInfo user { get; set; }
        public List<CommunityInfo> communities { get; set; }
        public List<string> services { get; set; }

        public string reportLog { get; set; }
        public string errorMessage { get; set; }

        public GetUserResult()
        {
            conditions = string.Empty;
            success = string.Empty;
            // company and user start as new instances, and communities and services as empty
            // lists, so callers can read members or loop over the lists without null checks.
            company = new CompanyInfo();
            user = new UserInfo();
            communities = new List<CommunityInfo>();
            services = new List<string>();
            reportLog = string.Empty;
            errorMessage = string.Empty;
        }
    }

    /// <summary>
    /// Pairs a nummer with its type, both stored as strings.
    /// </summary>
    public class IndentiteitbelanghebbendeDetails
    {
        public string nummer { get; set; }
        public string type { get; set; }

        public IndentiteitbelanghebbendeDetails()
        {
            nummer = string.Empty;
            type = string.Empty;
        }
    }

    /// <summary>
    /// Login outcome: success and conditions strings plus the returned userID.
    /// </summary>
    public class LoginResult
    {
        public string conditions { get; set; }
        public string success { get; set; }
        public string userID { get; set; }

        public LoginResult()
        {
            conditions = string.Empty;
            success = string.Empty;
            userID = string.Empty;
        }
    }

    /// <summary>
    /// Settings with defaults: login details are not saved, and proxyChoice is the string "0". Port
    /// and credentials are kept as text, so any number conversion happens where they are used.
    /// </summary>
    public class ProgramSettings {
        public bool saveLoginDetails { get; set; }
        public string defaultLogin { get; set; }
        public string defaultPassword { get; set; }
        public string proxyChoice { get; set; }
        public string proxyAddress { get; set; }
        public string proxyPort { get; set; }
        public string proxyUsername { get; set; }
        public string proxyPassword { get; set; }

        public ProgramSettings() {
            saveLoginDetails = false;
            defaultLogin = string.Empty;
            defaultPassword = string.Empty;
            proxyChoice = "0";
            proxyAddress = string.Empty;
            proxyPort = string.Empty;
            proxyUsername = string.Empty;
            proxyPassword = string.Empty;
        }
    }
}

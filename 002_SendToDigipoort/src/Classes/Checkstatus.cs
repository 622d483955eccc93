/*
 * Plain data models for a status result. A StatusProcessInfo holds a list of StatusProcessDetail
 * entries, and each detail nests an IndentiteitbelanghebbendeDetails and a StatusFoutCodeDetails.
 * Every constructor fills strings with empty strings and creates the nested objects and the list,
 * so a freshly built instance has no null members until a caller assigns one. The properties are
 * plain public get/set with no validation or logic.
 */
using SendToDigipoort.Classes;
using ServiceStack.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace SendToDigipoort.Classes
{
    /// <summary>
    /// Model voor asynchroon terugkrijgen van resultaat
    /// </summary>
    public class StatusProcessInfo
    {
        /// <summary>
        /// Starts as an empty list, not null, so callers can add details or loop over it straight
        /// away.
        /// </summary>
        public List<StatusProcessDetail> statusDetail { get; set; }
        public string reportingFault { get; set; }
        public string conditions { get; set; }
        /// <summary>
        /// Held as a string, not a bool, so its default is the empty string rather than false.
        /// </summary>
        public string success { get; set; }

        public StatusProcessInfo()
        {
            statusDetail = new List<StatusProcessDetail>();
            reportingFault = string.Empty;
            conditions = string.Empty;
            success = string.Empty;
        }
    }

    /// <summary>
    /// Model bij status info voor statusprocess asynchroon
    /// </summary>
    public class StatusProcessDetail
    {
        /// <summary>
        /// Created by the constructor, so its members can be read without first checking this
        /// property for null.
        /// </summary>
        public IndentiteitbelanghebbendeDetails identiteitbelanghebbende { get; set; }
        public string kenmerk { get; set; }
        public string statusCode { get; set; }
        public string statusDetails { get; set; }
        public StatusFoutCodeDetails statusFoutcode { get; set; }
        public string statusOmschrijving { get; set; }
        /// <summary>
        /// The timestamp stays a string; nothing here parses it or checks its format.
        /// </summary>
        public string tijdstempelStatus { get; set; }
        public StatusProcessDetail()
        {
            identiteitbelanghebbende = new IndentiteitbelanghebbendeDetails();
            kenmerk = string.Empty;
            statusCode = string.Empty;
            statusDetails = string.Empty;
            statusFoutcode = new StatusFoutCodeDetails();
            statusOmschrijving = string.Empty;
            tijdstempelStatus = string.Empty;
        }
    }
    /// <summary>
    /// Status detail bij statusProcess
    /// </summary>
    public class StatusFoutCodeDetails
    {
        public string foutBeschrijving { get; set; }
        public string foutCode { get; set; }

        public StatusFoutCodeDetails()
        {
            foutBeschrijving = string.Empty;
            foutCode = string.Empty;
        }
    }
}

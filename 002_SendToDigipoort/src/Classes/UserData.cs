/*
 * Plain data models for users, their profile, company, community, settings and transactions. Users
 * pairs a ProgramSettings with a list of UserData. Each UserData keeps its transactions and
 * settings as strings, while UserTransactions and UserSettings are separate typed models. A
 * UserTransaction embeds a StatusProcessInfo from the status models. Every constructor sets
 * strings to empty, numbers to zero, and creates lists and nested objects, so new instances carry
 * no nulls. Dates are stored as strings, with no format enforced here.
 */
using System.Collections.Generic;

namespace SendToDigipoort.Classes
{
    /// <summary>
    /// Users model
    /// </summary>
    public class Users
    {
        /// <summary>
        /// Created in the constructor, so a new Users has a settings object ready to read.
        /// </summary>
        public ProgramSettings programSettings { get; set; }
        public List<UserData> userData { get; set; }
        public Users()
        {
            programSettings = new ProgramSettings();
            userData = new List<UserData>();
        }
    }
    public class UserData
    {
        public string userName { get; set; }
        /// <summary>
        /// A plain string, not a UserTransactions object; nothing in this file converts between the
        /// two.
        /// </summary>
        public string userTransactions { get; set; }
        /// <summary>
        /// Likewise a string rather than a UserSettings instance, with no conversion defined here.
        /// </summary>
        public string userSettings { get; set; }
        public UserData()
        {
            userName = string.Empty;
            userTransactions = string.Empty;
            userSettings = string.Empty;
        }
    }
    public class UserInfo
    {
        public string email { get; set; }
        public string createdDate { get; set; }
        public string lastLoginDate { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string country { get; set; }
        public string city { get; set; }
        public string province { get; set; }
        public string addressStreet { get; set; }
        public string postCode { get; set; }
        public string phoneNumber { get; set; }
        public string jobTitle { get; set; }
        /// <summary>
        /// Shares its name with CompanyInfo.companyKey, but this file does not tie the two values
        /// together.
        /// </summary>
        public string companyKey { get; set; }

        public UserInfo()
        {
            email = string.Empty;
            createdDate = string.Empty;
            lastLoginDate = string.Empty;
            firstName = string.Empty;
            lastName = string.Empty;
            country = string.Empty;
            city = string.Empty;
            province = string.Empty;
            addressStreet = string.Empty;
            postCode = string.Empty;
            phoneNumber = string.Empty;
            jobTitle = string.Empty;
            companyKey = string.Empty;
        }
    }
    public class CompanyInfo
    {
        public string name { get; set; }
        public string companyKey { get; set; }
        public string businessNumber { get; set; }
        public string industry { get; set; }
        public string country { get; set; }
        public string city { get; set; }
        public string province { get; set; }
        public string addressStreet { get; set; }
        public string postCode { get; set; }
        public string phoneNumber { get; set; }

        public CompanyInfo()
        {
            name = string.Empty;
            companyKey = string.Empty;
            businessNumber = string.Empty;
            industry = string.Empty;
            country = string.Empty;
            city = string.Empty;
            province = string.Empty;
            addressStreet = string.Empty;
            postCode = string.Empty;
            phoneNumber = string.Empty;
        }
    }
    public class CommunityInfo
    {
        public string name { get; set; }
        public string communityKey { get; set; }
        public string createdDate { get; set; }
        public string createdBy { get; set; }
        public string expireDate { get; set; }

        public CommunityInfo()
        {
            name = string.Empty;
            communityKey = string.Empty;
            createdDate = string.Empty;
            createdBy = string.Empty;
            expireDate = string.Empty;
        }
    }
    public class UserSettings
    {
        public string userSettingsChoice { get; set; }
        public string lastSourceFile { get; set; }
        /// <summary>
        /// Zero is the default until a value is set; this file gives the number no meaning.
        /// </summary>
        public int lastIdentityRole { get; set; }
        /// <summary>
        /// Also defaults to zero, with no range check on assignment.
        /// </summary>
        public int lastTaxonomyIdentifier { get; set; }

        public UserSettings()
        {
            userSettingsChoice = string.Empty;
            lastSourceFile = string.Empty;
            lastIdentityRole = 0;
            lastTaxonomyIdentifier = 0;
        }
    }
    public class UserTransaction
    {
        public string id { get; set; }
        public string transactionDate { get; set; }
        public string documentTitle { get; set; }
        /// <summary>
        /// Free text; no set of allowed states is defined here.
        /// </summary>
        public string currentState { get; set; }
        public string kenmerk { get; set; }
        /// <summary>
        /// Starts as an empty StatusProcessInfo with an empty detail list, so status fields can be
        /// read before any result is stored.
        /// </summary>
        public StatusProcessInfo statusInfo { get; set; }
        public UserTransaction()
        {
            id = string.Empty;
            transactionDate = string.Empty;
            documentTitle = string.Empty;
            currentState = string.Empty;
            kenmerk = string.Empty;
            statusInfo = new StatusProcessInfo();
        }
    }
    public class UserTransactions
    {
        /// <summary>
        /// Initialised to an empty list, so a new container serialises or enumerates as empty
        /// rather than null.
        /// </summary>
        public List<UserTransaction> userTransaction { get; set; }
        public UserTransactions()
        {
            userTransaction = new List<UserTransaction>();
        }
    }
}

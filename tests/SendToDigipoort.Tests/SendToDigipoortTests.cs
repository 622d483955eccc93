/*
 * Tests the classes of SendToDigipoort that need no UI and no database. SoapMessage's parsers are
 * fed hand-built SOAP 1.2 envelopes, and depositDocument runs against a one-call HttpListener on
 * the loopback address. The stored-value tests round-trip Authentication's encryption, the JSON
 * path of sSerDec and the semicolon CSV export.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using SendToDigipoort.Classes;
using ServiceStack.Text;
using Xunit;

namespace SendToDigipoort.Tests
{
    // The non-UI classes of SendToDigipoort, run under Mono: no test calls a method that mentions a WPF type.
    public class SoapMessageTests
    {
        private readonly SoapMessage _clsSoapMessage = new SoapMessage(false);

        /// <summary>
        /// Wraps a result element in a SOAP 1.2 envelope and body, the shape the parsers read.
        /// </summary>
        private static string Answer(string strResult)
        {
            return "<soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\"><soap:Body>" + strResult + "</soap:Body></soap:Envelope>";
        }

        [Fact]
        public void ParsesLogIn()
        {
            LoginResult lr = _clsSoapMessage.parseLogIn(Answer(
                "<LogInResponse xmlns=\"http://xbrlone.com/rendering\"><LogInResult><Success>true</Success><Conditions>Logged in</Conditions>" +
                "<UserID>42</UserID></LogInResult></LogInResponse>"));

            Assert.Equal(new[] { "true", "Logged in", "42" }, new[] { lr.success, lr.conditions, lr.userID });
            // A reply without a result element gives an empty success rather than an exception,
            // which is what makes the window's "true" checks fail safely.
            Assert.Equal(string.Empty, _clsSoapMessage.parseLogIn(Answer("<Fault>Server unavailable</Fault>")).success);
        }

        [Fact]
        public void ParsesGetUserWithCompanyCommunitiesAndServices()
        {
            // Covers nested objects and lists: one company, one user, two communities and a list
            // of service strings.
            GetUserResult gur = _clsSoapMessage.parseGetUser(Answer(
                "<GetUserResult><Success>true</Success><Conditions>OK</Conditions>" +
                "<Company><Name>ACME BV</Name><CompanyKey>C-1</CompanyKey><BusinessNumber>123</BusinessNumber><Industry>Trade</Industry>" +
                "<Country>NL</Country><City>Utrecht</City><Province>UT</Province><AddressStreet>Main 1</AddressStreet><PostCode>1234AB</PostCode>" +
                "<PhoneNumber>030</PhoneNumber></Company>" +
                "<User><Email>jan@acme.example</Email><CreatedDate>2020-01-01</CreatedDate><LastLoginDate>2026-12-01</LastLoginDate>" +
                "<FirstName>Jan</FirstName><LastName>Jansen</LastName><Country>BE</Country><City>Gent</City><JobTitle>Clerk</JobTitle></User>" +
                "<Communities><Community><Name>Tax</Name><CommunityKey>K1</CommunityKey><CreatedDate>2021-01-01</CreatedDate>" +
                "<CreatedBy>admin</CreatedBy><ExpireDate>2030-01-01</ExpireDate></Community>" +
                "<Community><Name>Audit</Name><CommunityKey>K2</CommunityKey></Community></Communities>" +
                "<Services><string>Generator</string><string>Communicator</string></Services>" +
                "<ReportLog>log</ReportLog></GetUserResult>"));

            Assert.Equal(new[] { "ACME BV", "C-1", "123", "Trade", "NL", "Utrecht", "UT", "Main 1", "1234AB", "030" },
                new[] { gur.company.name, gur.company.companyKey, gur.company.businessNumber, gur.company.industry, gur.company.country,
                    gur.company.city, gur.company.province, gur.company.addressStreet, gur.company.postCode, gur.company.phoneNumber });
            Assert.Equal(new[] { "jan@acme.example", "2020-01-01", "Jan", "Jansen", "BE", "Gent", "Clerk" },
                new[] { gur.user.email, gur.user.createdDate, gur.user.firstName, gur.user.lastName, gur.user.country, gur.user.city, gur.user.jobTitle });
            // The second community has only Name and CommunityKey, and its missing fields join as
            // empty, so "Audit|K2|||".
            Assert.Equal(new[] { "Tax|K1|2021-01-01|admin|2030-01-01", "Audit|K2|||" },
                gur.communities.Select(c => string.Join("|", c.name, c.communityKey, c.createdDate, c.createdBy, c.expireDate)));
            // Each string element under Services becomes one list entry, in document order.
            Assert.Equal(new[] { "Generator", "Communicator" }, gur.services);
            Assert.Equal("log", gur.reportLog);
        }

        [Fact]
        public void ParsesGenerateDocument()
        {
            GenerateDocumentResult gdr = _clsSoapMessage.parseGenerateDocument(Answer(
                "<GenerateDocumentResult><Success>true</Success><Conditions>Valid</Conditions><XbrlDocument>&lt;xbrl/&gt;</XbrlDocument>" +
                "<AuditReportContent>&lt;html/&gt;</AuditReportContent><ReportLog>none</ReportLog></GenerateDocumentResult>"));

            // The escaped markup comes back still escaped: "&lt;xbrl/&gt;" rather than "<xbrl/>".
            Assert.Equal(new[] { "true", "Valid", "&lt;xbrl/&gt;", "&lt;html/&gt;", "none" },
                new[] { gdr.success, gdr.conditions, gdr.xbrlDocument, gdr.auditReportContent, gdr.reportLog });
        }

        [Fact]
        public void ParsesDepositDocument()
        {
            DepositDocumentResult ddr = _clsSoapMessage.parseDepositDocument(Answer(
                "<DepositDocumentResult><Success>true</Success><Conditions>Delivered</Conditions><AanleverKenmerk>Q4</AanleverKenmerk>" +
                "<Berichtsoort>Omzetbelasting</Berichtsoort><IdentiteitBelanghebbende>NL001</IdentiteitBelanghebbende>" +
                "<Kenmerk>6f1c6b1e-1111-2222-3333-444455556666</Kenmerk><RolBelanghebbende>Bedrijf</RolBelanghebbende><StatusCode>100</StatusCode>" +
                "<StatusOmschrijving>Aanlevering ontvangen</StatusOmschrijving><TijdstempelStatus>2026-12-01T10:00:00</TijdstempelStatus>" +
                "<ReportingFault></ReportingFault></DepositDocumentResult>"));

            // Checks the deposit fields the window records, among them the kenmerk later used to
            // look up status and the status code stored as the transaction's current state.
            Assert.Equal(new[] { "true", "Delivered", "Q4", "Omzetbelasting", "NL001", "6f1c6b1e-1111-2222-3333-444455556666", "Bedrijf", "100", "Aanlevering ontvangen" },
                new[] { ddr.success, ddr.conditions, ddr.aanleverKenmerk, ddr.berichtsoort, ddr.identiteitBelanghebbende, ddr.kenmerk,
                    ddr.rolBelanghebbende, ddr.statusCode, ddr.statusOmschrijving });
        }

        [Fact]
        public void DepositsTheDocumentAsUtf8()
        {
            // the communicator service on this machine: answers the one call with an empty SOAP body
            HttpListener listener = new HttpListener();
            // Asks the operating system for an unused port so the listener does not clash with
            // anything running.
            int intPort = FreePort();
            listener.Prefixes.Add("http://127.0.0.1:" + intPort + "/");
            listener.Start();
            // Serves exactly one request on a background task: it reads the whole request body and
            // answers with an empty SOAP body.
            Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] bufAnswer = Encoding.UTF8.GetBytes(Answer(string.Empty));
                context.Response.OutputStream.Write(bufAnswer, 0, bufAnswer.Length);
                context.Response.Close();
            });
            // Redirects this SoapMessage instance to the local listener by setting its private
            // service address through reflection.
            typeof(SoapMessage).GetField("_strCommunicatorServiceUri", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(_clsSoapMessage, "http://127.0.0.1:" + intPort + "/CommunicatorService.asmx");
            // Non-ASCII characters ("é", "ü") make the UTF-8 check meaningful, because they encode
            // differently in other encodings.
            string strXbrl = "<xbrli:xbrl xmlns:xbrli=\"http://www.xbrl.org/2003/instance\"><bd-i:Naam>Café Müller</bd-i:Naam></xbrli:xbrl>";

            // The empty reply is enough, because only the sent request is checked.
            List<string> lstResult = _clsSoapMessage.depositDocument(strXbrl, "q4.xbrl", "Omzetbelasting", "Q4", "NL001", "Fi", "Bedrijf", "", "");

            listener.Stop();
            // Element 0 of the result holds the request envelope that was sent. A leading byte
            // order mark is trimmed before parsing, and FileContent is found by local name
            // whatever its namespace.
            string strFileContent = XDocument.Parse(lstResult[0].TrimStart('\uFEFF')).Descendants().Single(e => e.Name.LocalName == "FileContent").Value;
            // FileContent must be Base64 of the document's UTF-8 bytes, so decoding it gives back
            // the exact input.
            Assert.Equal(strXbrl, Encoding.UTF8.GetString(Convert.FromBase64String(strFileContent)));
        }

        /// <summary>
        /// Binding port 0 lets the system pick a free port; the listener is stopped at once so that
        /// port can be reused.
        /// </summary>
        private static int FreePort()
        {
            TcpListener tcpListener = new TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();
            int intPort = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
            tcpListener.Stop();
            return intPort;
        }

        [Fact]
        public void ParsesStatusProcessesWithSeveralDetails()
        {
            // Two details for one kenmerk, with only the second carrying an error code and
            // description.
            StatusProcessInfo spi = _clsSoapMessage.parseGetStatusProcesses(Answer(
                "<GetStatusProcessesResult><Success>true</Success><Conditions>OK</Conditions><StatusResult>" +
                "<StatusDetail><identiteitbelanghebbende><Nummer>NL001</Nummer><Type>Fi</Type></identiteitbelanghebbende><kenmerk>K</kenmerk>" +
                "<statusCode>100</statusCode><statusOmschrijving>Ontvangen</statusOmschrijving><tijdstempelStatus>T1</tijdstempelStatus></StatusDetail>" +
                "<StatusDetail><identiteitbelanghebbende><Nummer>NL001</Nummer><Type>Fi</Type></identiteitbelanghebbende><kenmerk>K</kenmerk>" +
                "<statusCode>311</statusCode><statusFoutcode><foutcode>ATP001</foutcode><foutbeschrijving>Ongeldig</foutbeschrijving></statusFoutcode>" +
                "<statusOmschrijving>Afgewezen</statusOmschrijving><tijdstempelStatus>T2</tijdstempelStatus></StatusDetail>" +
                "</StatusResult></GetStatusProcessesResult>"));

            Assert.Equal("true", spi.success);
            // The first detail's missing statusFoutcode gives empty code and description
            // ("100|||"). The lambda reads statusFoutcode's fields directly, so the parser must
            // supply that object even when the element is absent.
            Assert.Equal(new[] { "NL001|Fi|K|100|||Ontvangen|T1", "NL001|Fi|K|311|ATP001|Ongeldig|Afgewezen|T2" },
                spi.statusDetail.Select(d => string.Join("|", d.identiteitbelanghebbende.nummer, d.identiteitbelanghebbende.type, d.kenmerk,
                    d.statusCode, d.statusFoutcode.foutCode, d.statusFoutcode.foutBeschrijving, d.statusOmschrijving, d.tijdstempelStatus)));
        }
    }

    public class StoredValueTests
    {
        /// <summary>
        /// One key shorter and one longer than any key size, so both key lengths are handled.
        /// </summary>
        [Theory]
        [InlineData("key")]
        [InlineData("a password far longer than the key size")]
        public void EncryptionRoundTrips(string strKey)
        {
            Authentication clsAuthentication = new Authentication(strKey);

            string strEncrypted = clsAuthentication.encrypt("geheim wachtwoord");

            // Decoding and re-encoding gives the same text only if the output is canonical Base64.
            Assert.Equal(Convert.ToBase64String(Convert.FromBase64String(strEncrypted)), strEncrypted);
            Assert.Equal("geheim wachtwoord", clsAuthentication.decrypt(strEncrypted));
        }

        [Fact]
        public void OldSettingsAreReadAsEncryptedJson()
        {
            // Only the encryption helpers are used, so no query reaches the server named in the
            // connection string.
            DatabaseActionsTransmissionState clsDatabaseActions = new DatabaseActionsTransmissionState("Data Source=.;Initial Catalog=Reporting", "secret");
            // Stored the way old settings are: JSON first, then encrypted.
            string strStored = clsDatabaseActions.sSerEnc(JsonSerializer.SerializeToString(new UserSettings { lastSourceFile = "aangifte.xlsx", lastIdentityRole = 1 }));

            UserSettings clsUserSettings = (UserSettings)clsDatabaseActions.sSerDec(strStored, typeof(UserSettings).AssemblyQualifiedName);

            Assert.Equal("aangifte.xlsx", clsUserSettings.lastSourceFile);
            Assert.Equal(1, clsUserSettings.lastIdentityRole);
            // An empty stored value decrypts to an empty string instead of failing.
            Assert.Equal(string.Empty, clsDatabaseActions.sSerDec(string.Empty));
        }

        [Fact]
        public void ExportsCsvWithQuotedSeparatorsAndEmptyNulls()
        {
            DataTable dtTransactions = new DataTable();
            dtTransactions.Columns.Add("Kenmerk");
            dtTransactions.Columns.Add("Details");
            dtTransactions.Columns.Add("Code");
            // The middle field contains the separator and the last one is DBNull, the two cases
            // ToCsv must handle.
            dtTransactions.Rows.Add("K1", "ontvangen; verwerkt", DBNull.Value);
            string strFile = Path.GetTempFileName();

            dtTransactions.ToCsv(strFile, ";");

            // A header line, the quoted field, an empty field for DBNull and a newline after every
            // line, including the last.
            Assert.Equal("Kenmerk;Details;Code" + Environment.NewLine + "K1;\"ontvangen; verwerkt\";" + Environment.NewLine, File.ReadAllText(strFile));
            File.Delete(strFile);
        }
    }
}

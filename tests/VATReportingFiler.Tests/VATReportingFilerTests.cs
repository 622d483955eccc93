/*
 * Each test builds its own SQLite database in a temporary directory from the schema.sql next to
 * the test binaries, fills it with raw SQL through Execute, runs VATReportingFilerConsoleApp.dll
 * against it and reads the outcome back through Query. The constructor looks up the SiiRootUriTest
 * address in the app's config and starts SiiService.dll on that port. Every service started,
 * including the ones used as proxies, goes into _services and is killed in Dispose. A self-signed
 * certificate is created for each test, put into the current user's store by AddReporter and
 * removed again in Dispose. Events go into RealTimeES with a pending XmlID, and assertions check
 * how the filer grouped them into RealTimeESXML documents, their statuses and the
 * RealTimeTransmissionLog text.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace VATReportingFiler.Tests
{
    // Runs the built VATReportingFilerConsoleApp as a user does, on a fresh SQLite database made from its
    // schema.sql, with the SII stand-in listening where the program's test environment setting points.
    public class VATReportingFilerTests : IDisposable
    {
        private const string LrNamespace = "https://www2.agenciatributaria.gob.es/static_files/common/internet/dep/aplicaciones/es/aeat/ssii/fact/ws/SuministroLR.xsd";
        private const string SiiNamespace = "https://www2.agenciatributaria.gob.es/static_files/common/internet/dep/aplicaciones/es/aeat/ssii/fact/ws/SuministroInformacion.xsd";
        /// <summary>
        /// XmlID value the tests treat as not yet assigned to a document; AddEvent writes it into
        /// the SQL text unquoted, so it is stored as a number.
        /// </summary>
        private const string Pending = "-9999999";

        private static readonly string OutputDir = AppContext.BaseDirectory;
        private readonly string _workDir = Directory.CreateTempSubdirectory("vat-filer-").FullName;
        private readonly string _connectionString;
        private readonly X509Certificate2 _certificate;
        private readonly List<Process> _services = new List<Process>();

        static VATReportingFilerTests()
        {
            // EF6 only accepts a DbConfiguration before its first use, so it is set in the static
            // constructor, which runs once before any test instance is created.
            DbConfiguration.SetConfiguration(new SQLiteEF6.SQLiteDbConfiguration());
        }

        public VATReportingFilerTests()
        {
            // The database file is in the per-test directory, so no state is shared between tests.
            _connectionString = $"Data Source={Path.Combine(_workDir, "filer.db")}";
            // The whole schema file goes through one command; SQLite's ExecuteNonQuery runs every
            // statement in it.
            Execute(File.ReadAllText(Path.Combine(OutputDir, "schema.sql")));

            var config = XDocument.Load(Path.Combine(OutputDir, "VATReportingFilerConsoleApp.dll.config"));
            // Single throws if the config has no SiiRootUriTest key or has it twice.
            var siiRootUriTest = config.Descendants("add").Single(a => (string)a.Attribute("key") == "SiiRootUriTest");
            // The port is fixed by the config URI, so the reported listening port is discarded.
            StartSiiService(new Uri((string)siiRootUriTest.Attribute("value")).Port, out _);

            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=B12345678", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // The validity window runs from one day before to one day after now, so the
                // certificate is valid at any moment during the run.
                _certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            }
        }

        public void Dispose()
        {
            // Every started service is killed, including any proxy service a test already killed
            // itself.
            _services.ForEach(s => s.Kill());
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                // Removing by certificate works whether AddReporter added it once, several times
                // or not at all.
                store.Remove(_certificate);
            }
            Directory.Delete(_workDir, true);
        }

        private Process StartSiiService(int port, out string listeningPort)
        {
            var service = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(OutputDir, "SiiService.dll")}\" {port}")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            _services.Add(service);
            listeningPort = service.StandardOutput.ReadLine().Split(':').Last(); // "Listening on http://localhost:PORT"
            return service;
        }

        private void Execute(string sql, params object[] parameters)
        {
            using (var connection = new SQLiteConnection(_connectionString))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                // Parameters are named @p0, @p1 and so on in argument order, so the SQL must refer
                // to them by those names.
                for (var i = 0; i < parameters.Length; i++) command.Parameters.AddWithValue($"@p{i}", parameters[i]);
                command.ExecuteNonQuery();
            }
        }

        private List<string[]> Query(string sql)
        {
            var rows = new List<string[]>();
            using (var connection = new SQLiteConnection(_connectionString))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each column becomes an invariant-culture string, or null for DBNull, so
                        // assertions compare plain strings: an integer 1 becomes "1".
                        rows.Add(Enumerable.Range(0, reader.FieldCount)
                            .Select(i => reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture)).ToArray());
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// All log messages in insertion order are joined with newlines, so Contains matches a
        /// message anywhere in the log.
        /// </summary>
        private string Log => string.Join("\n", Query("SELECT LogMessage FROM RealTimeTransmissionLog ORDER BY ID").Select(r => r[0]));

        private string RunFiler()
        {
            var info = new ProcessStartInfo("dotnet",
                $"\"{Path.Combine(OutputDir, "VATReportingFilerConsoleApp.dll")}\" /CONNECTIONSTR \"{_connectionString}\"")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            info.Environment["AWS_EC2_METADATA_DISABLED"] = "true";
            // The secrets file path points into the work directory, where the database-certificate
            // test writes the password under the same name its Certificates row uses.
            info.Environment["SECRETS_MANAGER_STORE"] = Path.Combine(_workDir, "secrets.json");
            using (var filer = Process.Start(info))
            {
                // Standard output is read to the end before waiting, so a full output pipe cannot
                // keep the filer from exiting; ReadToEnd returns once the filer closes the stream.
                var output = filer.StandardOutput.ReadToEnd();
                Assert.True(filer.WaitForExit(60000));
                return output;
            }
        }

        // A company with an ES VAT number whose certificate is in the current user's store.
        private void AddReporter(int id, string code, int reporterType = 0)
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                // The same certificate is added again for every reporter; a test with two
                // reporters still ends up with one store entry.
                store.Add(_certificate);
            }
            Execute("INSERT INTO Companies (ID, Code, ReporterType) VALUES (@p0, @p1, @p2)", id, code, reporterType);
            // The VAT number is "B" followed by the id, immediate filing is enabled and the store
            // certificate is linked through its thumbprint.
            Execute("INSERT INTO [VAT Numbers] ([Company ID], Country, [VAT Number], ImmediateFilingEnabled, ESSIICertificate) VALUES (@p0, 'ES', @p1, 1, @p2)",
                id, "B" + id, _certificate.Thumbprint);
        }

        /// <summary>
        /// Titular and communication both feed the Cabecera, so tests change them to make events
        /// differ in their Cabecera while the invoice number and amount change the record.
        /// </summary>
        private static string EventXml(string invoice, string amount, string titular = "B12345678", string communication = "A0")
        {
            XNamespace lr = LrNamespace, sii = SiiNamespace;
            return new XElement(lr + "SuministroLRFacturasEmitidas", new XAttribute(XNamespace.Xmlns + "sii", sii),
                new XElement(sii + "Cabecera",
                    new XElement(sii + "IDVersionSii", "1.1"),
                    new XElement(sii + "Titular", new XElement(sii + "NombreRazon", "ACME SL"), new XElement(sii + "NIF", titular)),
                    new XElement(sii + "TipoComunicacion", communication)),
                new XElement(lr + "RegistroLRFacturasEmitidas",
                    new XElement(lr + "IDFactura",
                        new XElement(sii + "IDEmisorFactura", new XElement(sii + "NIF", titular)),
                        new XElement(sii + "NumSerieFacturaEmisor", invoice),
                        new XElement(sii + "FechaExpedicionFacturaEmisor", "01-12-2026")),
                    new XElement(lr + "FacturaExpedida", new XElement(sii + "ImporteTotal", amount)))).ToString();
        }

        private void AddEvent(string siiEvent, int reporter, string invoice, string eventXml,
            string status = "New", string xmlId = Pending, string statusUpdated = "2026-12-01 10:00:00")
        {
            // The invoice number fills both DocumentNumber and InvoiceKey through @p3. xmlId is
            // spliced in as SQL text, so passing "NULL" stores a real NULL and Pending stores a
            // number.
            Execute("INSERT INTO RealTimeES (Event, EventCreated, UUID, DocumentID, Proc_Status, Proc_StatusUpdated, XmlID, ReportingDate, " +
                    "DocumentNumber, InvoiceDate, ReporterID, Partner_Nif, InvoiceKey, EventXml) " +
                    $"VALUES (@p0, '2026-12-01 10:00:00', randomblob(16), 1, @p1, @p2, {xmlId}, '2026-12-01', @p3, '2026-12-01', @p4, 'A11111111', @p3, @p5)",
                siiEvent, status, statusUpdated, invoice, reporter, eventXml);
        }

        [Fact]
        public void PendingEventsWithTheSameCabeceraBecomeOneDocumentThatIsSent()
        {
            AddReporter(1, "ACME");
            AddEvent("NEW_INVOICE", 1, "F-001", EventXml("F-001", "121.00"));
            AddEvent("NEW_INVOICE", 1, "F-002", EventXml("F-002", "242.00"));
            // An event with no XML, which the filer logs and leaves pending.
            AddEvent("NEW_INVOICE", 1, "F-003", null);

            var output = RunFiler();

            var document = Query("SELECT ID, DocumentXML, Status, XMLResponse FROM RealTimeESXML").Single();
            Assert.Contains("F-001", document[1]);
            Assert.Contains("F-002", document[1]);
            // The first two events point at the one document, and the third keeps the pending
            // XmlID.
            Assert.Equal(new[] { document[0], document[0], Pending }, Query("SELECT XmlID FROM RealTimeES ORDER BY ID").Select(r => r[0]));
            Assert.Contains("No xml for event with ID [3]", Log);

            Assert.Equal("SENT_SUCCEEDED", document[2]);
            var response = XDocument.Parse(document[3]).Descendants().Where(e => e.Name.LocalName == "NumSerieFacturaEmisor").Select(e => e.Value);
            Assert.Equal(new[] { "F-001", "F-002" }, response.OrderBy(n => n));
            Assert.Contains($"Sent succeeded using certificate: {_certificate.Thumbprint}", output);
            Assert.Contains($"Sent succeeded using certificate: {_certificate.Thumbprint}", Log);
            // After the run the production-environment setting reads 0, so the test environment
            // was the one used.
            Assert.Equal("0", Query("SELECT ReportingSettingsValue FROM ReportingSettings WHERE ReportingSettingsName = 'EsSIIUseProductionEnvironment'").Single()[0]);
        }

        [Fact]
        public void EventsAreCombinedPerEventTypeReporterAndCabecera()
        {
            AddReporter(1, "ACME");
            AddReporter(2, "OTHER");
            AddEvent("NEW_INVOICE", 1, "F-001", EventXml("F-001", "1.00"));
            // Communication A4 gives this event a different Cabecera from F-001's A0.
            AddEvent("NEW_INVOICE", 1, "F-002", EventXml("F-002", "2.00", communication: "A4"));
            AddEvent("NEW_INVOICE", 2, "F-003", EventXml("F-003", "3.00"));
            AddEvent("ADD_TRANSFER_INVOICE", 1, "F-004", EventXml("F-004", "4.00"));

            RunFiler();

            var xmlIds = Query("SELECT XmlID FROM RealTimeES ORDER BY ID").Select(r => r[0]).ToList();
            // Four events that differ pairwise in Cabecera, reporter or event type give four
            // distinct XmlIDs and four sent documents.
            Assert.Equal(4, xmlIds.Distinct().Count());
            Assert.Equal(4, Query("SELECT ID FROM RealTimeESXML WHERE Status = 'SENT_SUCCEEDED'").Count);
        }

        [Fact]
        public void RedeliveryEqualToTheLastAcceptedEventIsIgnored()
        {
            AddReporter(1, "ACME");
            // An already accepted event with no document, the last accepted state the redelivery
            // is compared with.
            AddEvent("NEW_INVOICE", 1, "F-001", EventXml("F-001", "121.00"), "Accepted", "NULL");
            AddEvent("REDELIVER", 1, "F-001", EventXml("F-001", "121.00", communication: "A1"));

            RunFiler();

            // The ignored redelivery gets a NULL XmlID, not the pending value, and no document is
            // created.
            Assert.Equal(new[] { "Ignore_XmlDuplicate", null }, Query("SELECT Proc_Status, XmlID FROM RealTimeES WHERE ID = 2").Single());
            Assert.Empty(Query("SELECT ID FROM RealTimeESXML"));
            Assert.Contains("Ignoring ID [2] because it has the same XML as event with ID [1]", Log);
        }

        [Theory]
        [InlineData("DELETE_INVOICE", "121.00")] // deleted after it was accepted
        [InlineData("NEW_INVOICE", "99.00")]     // accepted with other data
        public void RedeliveryIsFiledWhenTheLastAcceptedEventDiffers(string lastEvent, string lastAmount)
        {
            AddReporter(1, "ACME");
            AddEvent("NEW_INVOICE", 1, "F-001", EventXml("F-001", "121.00"), "Accepted", "NULL", "2026-12-01 10:00:00");
            // The later status timestamp makes this row the last accepted event for F-001.
            AddEvent(lastEvent, 1, "F-001", EventXml("F-001", lastAmount), "Accepted", "NULL", "2026-12-02 10:00:00");
            AddEvent("REDELIVER", 1, "F-001", EventXml("F-001", "121.00", communication: "A1"));

            RunFiler();

            // The redelivery is linked to document ID 1, the first and only document created.
            Assert.Equal("1", Query("SELECT XmlID FROM RealTimeES WHERE ID = 3").Single()[0]);
            Assert.Equal("SENT_SUCCEEDED", Query("SELECT Status FROM RealTimeESXML").Single()[0]);
        }

        [Fact]
        public void SendsWithTheCertificateStoredInTheDatabase()
        {
            Execute("INSERT INTO Companies (ID, Code) VALUES (1, 'ACME')");
            // Content holds the UTF-8 bytes of the base64 text of a PFX protected with "s3cret",
            // and the secrets file maps the row's secret name to that same password.
            Execute("INSERT INTO Certificates (ID, Name, PasswordSecret, Content) VALUES (1, 'ACME SII', 'sii/acme', @p0)",
                Encoding.UTF8.GetBytes(Convert.ToBase64String(_certificate.Export(X509ContentType.Pfx, "s3cret"))));
            // No thumbprint is set, so the certificate can only come through SiiCertificate_ID.
            Execute("INSERT INTO [VAT Numbers] ([Company ID], Country, [VAT Number], ImmediateFilingEnabled, SiiCertificate_ID) VALUES (1, 'ES', 'B1', 1, 1)");
            Execute("INSERT INTO ReportingSettings (ReportingSettingsName, ReportingSettingsValue) VALUES ('EsSIIStoreCertificatesInDb', '1')");
            File.WriteAllText(Path.Combine(_workDir, "secrets.json"), "{ \"sii/acme\": \"s3cret\" }");
            AddEvent("NEW_INVOICE", 1, "F-001", EventXml("F-001", "121.00"));

            RunFiler();

            Assert.Equal("SENT_SUCCEEDED", Query("SELECT Status FROM RealTimeESXML").Single()[0]);
            Assert.Contains($"Sent succeeded using certificate: {_certificate.Thumbprint}", Log);
        }

        [Fact]
        public void StoringCertificatesInTheDatabaseSwitchedOffUsesTheCertificateStore()
        {
            AddReporter(1, "ACME");
            Execute("INSERT INTO ReportingSettings (ReportingSettingsName, ReportingSettingsValue) VALUES ('EsSIIStoreCertificatesInDb', '0')");
            AddEvent("NEW_INVOICE", 1, "F-001", EventXml("F-001", "121.00"));

            RunFiler();

            Assert.Equal("SENT_SUCCEEDED", Query("SELECT Status FROM RealTimeESXML").Single()[0]);
        }

        [Fact]
        public void DocumentsThatCannotBeSentFail()
        {
            // This company has no VAT Numbers row.
            Execute("INSERT INTO Companies (ID, Code) VALUES (1, 'NOCERT')");
            AddEvent("NEW_INVOICE", 1, "F-001", EventXml("F-001", "121.00"));
            // This row is inserted before the run, so it has the lower ID and becomes
            // documents[0], while the document built from the event becomes documents[1].
            Execute("INSERT INTO RealTimeESXML (DocumentXML, Status, XmlCreated) VALUES (@p0, 'NEW', '2026-12-01 10:00:00')", EventXml("F-009", "1.00"));

            RunFiler();

            var documents = Query("SELECT Status, Error FROM RealTimeESXML ORDER BY ID");
            Assert.Equal(new[] { "SENT_FAILED", "This xml report has no records and will not be submitted" }, documents[0]);
            Assert.Equal("SENT_FAILED", documents[1][0]);
            Assert.StartsWith("Unable to send XML for Reporter NOCERT as not able to find a ES VAT number", documents[1][1]);
        }

        [Theory]
        [InlineData("0", "POST http://localhost:")]
        [InlineData("1", "CONNECT www1.agenciatributaria.gob.es:443")]
        public void RequestGoesThroughTheProxyToTheEnvironmentsAddress(string production, string proxied)
        {
            // A second SiiService on a free port acts as the proxy, and the first line it prints
            // names the request it received.
            var proxy = StartSiiService(0, out var proxyPort);
            AddReporter(1, "ACME");
            AddEvent("NEW_INVOICE", 1, "F-001", EventXml("F-001", "121.00"));
            // The proxy password is stored base64-encoded, and the log assertions check that it
            // and the credentials appear only masked.
            Execute("INSERT INTO ReportingSettings (ReportingSettingsName, ReportingSettingsValue) VALUES " +
                    "('ProxyServer', 'localhost'), ('ProxyPort', @p0), ('ProxyUserName', 'filer'), ('ProxyPassword', @p1), " +
                    "('ProxyDomain', 'CORP'), ('EsSIIUseProductionEnvironment', @p2)",
                proxyPort, Convert.ToBase64String(Encoding.UTF8.GetBytes("pw")), production);

            RunFiler();

            // The proxy is killed before its output is read, so ReadToEnd returns when the stream
            // closes.
            proxy.Kill();
            Assert.StartsWith(proxied, proxy.StandardOutput.ReadToEnd());
            Assert.Contains("WebRequest - ProxySettings in Db - Pw: **", Log);
            Assert.Contains("WebRequest - Credentials - U-P-D", Log);
            // In production mode the request goes to the external host and fails, while in test
            // mode the proxy answers and the send succeeds.
            Assert.Equal(production == "0" ? "SENT_SUCCEEDED" : "SENT_FAILED", Query("SELECT Status FROM RealTimeESXML").Single()[0]);
        }

        [Fact]
        public void RunIsRefusedWhileAnotherIsRunning()
        {
            AddReporter(1, "ACME");
            AddEvent("NEW_INVOICE", 1, "F-001", EventXml("F-001", "121.00"));
            // The running flag is set before the filer starts.
            Execute("UPDATE RealTimeTransmissionState SET ImmediateFilingProcessRunning = 1");

            var output = RunFiler();

            const string refused = "Cannot start VATReportingFiler because another ImmediateFiling process is already running";
            Assert.Contains(refused, output);
            // Equality, not Contains, shows the refusal is the only log message, and the later
            // checks show nothing was filed and the flag was left set.
            Assert.Equal(refused, Log);
            Assert.Equal(Pending, Query("SELECT XmlID FROM RealTimeES").Single()[0]);
            Assert.Empty(Query("SELECT ID FROM RealTimeESXML"));
            Assert.Equal("1", Query("SELECT ImmediateFilingProcessRunning FROM RealTimeTransmissionState").Single()[0]);
        }

        [Fact]
        public void TicketBaiReportersWithoutCertificateAreLogged()
        {
            // ReporterType 0, 1 and 2 per company; the assertions show that only types 1 and 2 are
            // checked for a certificate.
            Execute("INSERT INTO Companies (ID, Code, ReporterType) VALUES (1, 'SIIONLY', 0), (2, 'TBAI', 1), (3, 'BOTH', 2)");
            Execute("INSERT INTO [VAT Numbers] ([Company ID], Country, [VAT Number], ImmediateFilingEnabled) VALUES " +
                    "(1, 'ES', 'B1', 1), (2, 'ES', 'B2', 1), (2, 'ES', 'B2OFF', 0), (3, 'ES', 'B3', 1)");

            RunFiler();

            Assert.DoesNotContain("'SIIONLY'", Log);
            Assert.DoesNotContain("B2OFF", Log);
            Assert.Contains("VAT Number: 'B2', from Reporter: 'TBAI', has no thumbprint set or associated row in dbo.Certificates, while immediate filing is enabled", Log);
            Assert.Contains("VAT Number: 'B3', from Reporter: 'BOTH'", Log);
        }

        [Fact]
        public void MockedDispatcherAnswersTheFirstNewDocumentItself()
        {
            AddEvent("NEW_INVOICE", 1, "F-001", EventXml("F-001", "121.00"));
            Execute("INSERT INTO RealTimeESXML (DocumentXML, Status, XmlCreated) VALUES (@p0, 'NEW', '2026-12-01 10:00:00'), (@p1, 'NEW', '2026-12-01 10:00:00')",
                EventXml("F-001", "121.00"), EventXml("F-002", "1.00"));

            // Runs in this process without the filer, so only the dispatcher acts on the two NEW
            // documents.
            new XmlDispatcherMocked(_connectionString).SendAll();

            var documents = Query("SELECT Status, XMLResponse FROM RealTimeESXML ORDER BY ID");
            Assert.Equal("SENT_SUCCEEDED", documents[0][0]);
            // The prefix is rewritten to siiR so the check matches whichever of the two prefixes
            // the response uses.
            Assert.Contains("<siiR:NumSerieFacturaEmisor>F-001</siiR:NumSerieFacturaEmisor>", documents[0][1].Replace("sii:", "siiR:"));
            Assert.Contains("<siiR:EstadoEnvio>Correcto</siiR:EstadoEnvio>", documents[0][1]);
            Assert.Equal("NEW", documents[1][0]);
        }
    }
}

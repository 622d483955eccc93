// Stand-in for the SII web services of the Spanish tax agency (AEAT), which can't be had here.
// Takes the SOAP POST at the five service paths that VATReportingFiler sends to, directly or as
// its proxy (absolute address in the request line), and answers from the request itself:
// its Cabecera, the sending state and a line per submitted record naming that record's invoice.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace SiiService
{
    internal class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Informacion =
            "https://www2.agenciatributaria.gob.es/static_files/common/internet/dep/aplicaciones/es/aeat/ssii/fact/ws/SuministroInformacion.xsd";
        private static readonly XNamespace Respuesta =
            "https://www2.agenciatributaria.gob.es/static_files/common/internet/dep/aplicaciones/es/aeat/ssii/fact/ws/RespuestaSuministro.xsd";

        // service path -> the kind of request (the root element's name, less its operation) it takes
        private static readonly (string Path, string Request)[] Services =
        {
            ("/wlpl/SSII-FACT/ws/fe/SiiFactFEV1SOAP", "LRFacturasEmitidas"),
            ("/wlpl/SSII-FACT/ws/fr/SiiFactFRV1SOAP", "LRFacturasRecibidas"),
            ("/wlpl/SSII-FACT/ws/oi/SiiFactOIV1SOAP", "LRDetOperacionIntracomunitaria"),
            ("/wlpl/SSII-FACT/ws/fe/SiiFactCOBV1SOAP", "LRCobrosEmitidas"),
            ("/wlpl/SSII-FACT/ws/fr/SiiFactPAGV1SOAP", "LRPagosRecibidas")
        };

        // usage: SiiService [PORT]; port 0 takes a free one, printed on start
        private static void Main(string[] args)
        {
            // The stub speaks plain HTTP on the loopback address and asks for no client
            // certificate, unlike the real SII service, which takes HTTPS requests authenticated
            // by certificate. It also serves one connection at a time and answers one request per
            // connection.
            var listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 8090);
            listener.Start();
            Console.WriteLine($"Listening on http://localhost:{((IPEndPoint)listener.LocalEndpoint).Port}");
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    try
                    {
                        Serve(client.GetStream());
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Failed: {ex.Message}");
                    }
                }
            }
        }

        private static void Serve(NetworkStream stream)
        {
            var requestLine = ReadLine(stream);
            var contentLength = 0;
            string header;
            while ((header = ReadLine(stream)).Length > 0)
            {
                var separator = header.IndexOf(':');
                var name = header.Substring(0, separator).Trim();
                var value = header.Substring(separator + 1).Trim();
                if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) contentLength = int.Parse(value);
                if (name.Equals("Expect", StringComparison.OrdinalIgnoreCase)) Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            }
            var body = new byte[contentLength];
            for (var read = 0; read < contentLength;) read += stream.Read(body, read, contentLength - read);

            var parts = requestLine.Split(' ');
            var path = parts[1].StartsWith("/") ? parts[1] : new Uri(parts[1]).AbsolutePath;
            var service = Services.FirstOrDefault(s => s.Path == path);
            string status, answer;
            if (parts[0] != "POST" || service.Path == null)
            {
                status = "404 Not Found";
                answer = "";
            }
            else
            {
                (status, answer) = Answer(XDocument.Load(new MemoryStream(body)), service.Request);
            }
            Console.WriteLine($"{requestLine} -> {status}");
            var answerBytes = Encoding.UTF8.GetBytes(answer);
            Write(stream, $"HTTP/1.1 {status}\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: {answerBytes.Length}\r\nConnection: close\r\n\r\n");
            stream.Write(answerBytes, 0, answerBytes.Length);
        }

        private static (string, string) Answer(XDocument request, string kind)
        {
            var operation = request.Root?.Element(Soap + "Body")?.Elements().FirstOrDefault();
            if (operation == null || !operation.Name.LocalName.EndsWith(kind))
            {
                return ("500 Internal Server Error", Envelope(new XElement(Soap + "Fault",
                    new XElement("faultcode", "env:Client"),
                    new XElement("faultstring", $"Request {operation?.Name.LocalName} is not served at this address"))));
            }

            // Each record is marked Correcto only because it has an IDFactura, and Incorrecto only
            // when that element is missing. The stub checks nothing else in the record, unlike the
            // real service, which validates the record's content and can reject it for other
            // errors. So here EstadoEnvio depends only on which records have an IDFactura.
            var lines = operation.Elements().Where(e => e.Name.LocalName.StartsWith("Registro")).Select(record =>
            {
                var invoice = record.Descendants().FirstOrDefault(e => e.Name.LocalName == "IDFactura");
                return new XElement(Respuesta + "RespuestaLinea",
                    new XElement(Respuesta + "IDFactura", invoice?.Elements()),
                    new XElement(Respuesta + "EstadoRegistro", invoice != null ? "Correcto" : "Incorrecto"),
                    invoice != null ? null : new XElement(Respuesta + "DescripcionErrorRegistro", "IDFactura missing"));
            }).ToList();
            var correct = lines.Count(l => (string)l.Element(Respuesta + "EstadoRegistro") == "Correcto");
            var state = lines.Count > 0 && correct == lines.Count ? "Correcto" : correct > 0 ? "ParcialmenteCorrecto" : "Incorrecto";

            return ("200 OK", Envelope(new XElement(Respuesta + ("Respuesta" + kind),
                new XAttribute(XNamespace.Xmlns + "siiR", Respuesta),
                new XAttribute(XNamespace.Xmlns + "sii", Informacion),
                new XElement(Respuesta + "Cabecera", operation.Elements().FirstOrDefault(e => e.Name.LocalName == "Cabecera")?.Elements()),
                new XElement(Respuesta + "EstadoEnvio", state),
                lines)));
        }

        private static string Envelope(XElement content)
        {
            return new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "env", Soap),
                new XElement(Soap + "Body", content))).ToString(SaveOptions.DisableFormatting);
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int c;
            while ((c = stream.ReadByte()) >= 0 && c != '\n') line.Append((char)c);
            return line.ToString().TrimEnd('\r');
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}

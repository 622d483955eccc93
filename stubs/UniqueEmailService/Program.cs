// Stand-in for the web service of UniqueEmailGetterCon (www.service.example/modelo/webserver.php),
// which can't be had here. The program reaches it as its http(s) proxy: an https CONNECT is refused
// with 502, a GET of /modelo/webserver.php?user=USER&pass=HASH is answered from users.csv.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace UniqueEmailService
{
    internal class Program
    {
        // usage: UniqueEmailService [PORT] [USERS_FILE]; port 0 takes a free one, printed on start
        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var usersFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "users.csv");
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"Listening on http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}");
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var requestLine = reader.ReadLine() ?? "";
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    var parts = requestLine.Split(' ');
                    string status = "200 OK", body;
                    if (parts.Length < 2 || parts[0] != "GET")
                    {
                        status = "502 Bad Gateway";
                        body = "";
                    }
                    else
                    {
                        body = Answer(parts[1], usersFile) + "\n";
                    }
                    Console.WriteLine($"{requestLine} -> {status} {body.Trim()}");
                    var response = Encoding.ASCII.GetBytes(
                        $"HTTP/1.1 {status}\r\nContent-Type: text/plain\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}");
                    stream.Write(response, 0, response.Length);
                }
            }
        }

        // Error codes: 001 unknown user or wrong password, 004 malformed request.
        private static string Answer(string target, string usersFile)
        {
            var uri = target.StartsWith("/") ? new Uri("http://localhost" + target) : new Uri(target);
            if (uri.AbsolutePath != "/modelo/webserver.php") return "004";
            // the query decoded as a web server does: '+' is a space, %XX a byte
            var query = uri.Query.TrimStart('?').Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "");
            if (!query.TryGetValue("user", out var user) || !query.TryGetValue("pass", out var pass)) return "004";
            foreach (var line in File.ReadAllLines(usersFile).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                var fields = line.Split(';');
                if (fields[0] != user) continue;
                var passwordBytes = Encoding.ASCII.GetBytes(fields[1]);
                var sha1 = Convert.ToBase64String(SHA1.HashData(passwordBytes));
                var md5 = Convert.ToHexString(MD5.HashData(passwordBytes)).ToLowerInvariant();
                return pass == sha1 || pass == md5 ? fields[2] : "001";
            }
            return "001";
        }
    }
}

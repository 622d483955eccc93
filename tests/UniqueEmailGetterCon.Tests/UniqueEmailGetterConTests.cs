/*
 * Each test starts UniqueEmailService.dll with argument 0 and reads its first output line to learn
 * its URL. It then runs UniqueEmailGetterCon.dll with that URL set as http_proxy and https_proxy,
 * so the program's web requests are answered by the local service. Both processes run in a fresh
 * temporary working directory, where the test afterwards reads result.txt and selmelia.log.
 * Dispose kills the service and deletes the directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace UniqueEmailGetterCon.Tests
{
    // Runs the built program as a user does, with its web service replaced by the stand-in,
    // which the program reaches as its http(s) proxy.
    public class UniqueEmailGetterConTests : IDisposable
    {
        private readonly string _workDir = Directory.CreateTempSubdirectory("unique-email-").FullName;
        private readonly Process _service;
        private readonly string _proxy;

        public UniqueEmailGetterConTests()
        {
            // ReadLine blocks until the service prints its first line, so no program run starts
            // before the service has reported its address.
            _service = Start("UniqueEmailService.dll", "0", null);
            var banner = _service.StandardOutput.ReadLine(); // "Listening on http://127.0.0.1:PORT"
            _proxy = banner.Substring(banner.IndexOf("http://", StringComparison.Ordinal));
        }

        public void Dispose()
        {
            // Only the service needs killing here, because every program run is waited for and
            // disposed inside RunProgram.
            _service.Kill();
            Directory.Delete(_workDir, true);
        }

        private Process Start(string dll, string arguments, string proxy)
        {
            // The DLL path is quoted so that a build output directory containing spaces stays one
            // argument.
            var info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, dll)}\" {arguments}")
            {
                WorkingDirectory = _workDir,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            // With a null proxy the child inherits the test process's environment unchanged.
            if (proxy != null)
            {
                info.Environment["http_proxy"] = proxy;
                info.Environment["https_proxy"] = proxy;
            }
            return Process.Start(info);
        }

        private void RunProgram(string arguments, string proxy)
        {
            using (var program = Start("UniqueEmailGetterCon.dll", arguments, proxy))
            {
                // WaitForExit returns false after 60 seconds without an exit, which fails the
                // test.
                Assert.True(program.WaitForExit(60000));
            }
        }

        private string ResultFile => Path.Combine(_workDir, "result.txt");

        private string Log => File.ReadAllText(Path.Combine(_workDir, "selmelia.log"));

        [Theory]
        [InlineData("true")]
        [InlineData("false")]
        public void GetsTheUniqueEmailAddressWithEitherHash(string sha1)
        {
            // Arguments in order are user, password, hash flag and result file name, which is
            // resolved against the working directory.
            RunProgram($"jdoe secret {sha1} result.txt", _proxy);

            Assert.Equal("jdoe.7f3a@mail.example", File.ReadAllText(ResultFile).Trim());
            Assert.Contains("<url=http://www.service.example/modelo/webserver.php?user=jdoe", Log);
            Assert.Contains("<result=jdoe.7f3a@mail.example>", Log);
        }

        [Fact]
        public void Sha1HashWithAPlusSignReachesTheServiceUnaltered()
        {
            RunProgram("asmith Pa55word! true result.txt", _proxy); // SHA-1/base64: fnjpGTLRL+79obU5xJow/X2aLcA=

            Assert.Equal("asmith.c01d@mail.example", File.ReadAllText(ResultFile).Trim());
        }

        [Fact]
        public void WrongPasswordGivesTheServiceErrorCode()
        {
            RunProgram("jdoe wrong true result.txt", _proxy);

            Assert.Equal("001", File.ReadAllText(ResultFile).Trim());
        }

        [Fact]
        public void BothAddressesFailingGives002()
        {
            // Binding to port 0 gets a free port, and stopping the listener leaves that port with
            // nothing listening, so every request through this proxy fails to connect.
            var unused = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            unused.Start();
            var closedPort = ((System.Net.IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();

            RunProgram("jdoe secret true result.txt", $"http://127.0.0.1:{closedPort}");

            Assert.Equal("002", File.ReadAllText(ResultFile).Trim());
            Assert.Contains("<result=002>", Log);
        }

        [Fact]
        public void WrongNumberOfArgumentsOnlyLogs()
        {
            // Only three of the four arguments are given.
            RunProgram("jdoe secret result.txt", _proxy);

            Assert.Contains("Insuficient parameter number", Log);
            Assert.False(File.Exists(ResultFile));
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability.Backend;
using IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability.Frontend;
using Xunit;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Tests
{
    /// <summary>
    /// Runs the availability checkers against small servers on 127.0.0.1.
    /// </summary>
    public class AvailabilityCheckerTests
    {
        /// <summary>
        /// This is the info body the tests expect the backend checker to call Available, where an
        /// empty JSON object gives ReceiverAvailableButNoBackend.
        /// </summary>
        private const string BackendInfo = "{\"CustomerName\":\"c\",\"SerialNumber\":\"1\",\"ServerVersion\":\"2\",\"ServerState\":\"Running\"}";

        [Fact]
        public async Task GetFrontendAvailability_TellsWhatAnswers()
        {
            // A 200 page that names the application in its application-name meta tag is Available;
            // the same status without that tag is ReceiverAvailableButNoFrontend, and 404 is
            // Unavailable.
            FrontendAvailabilityDto frontend = await CheckFrontendAsync(200, "<html><head><meta name=\"application-name\" content=\"Timemaster\"/></head></html>");
            Assert.Equal(FrontendAvailabilityType.Available, frontend.AvailabilityType);
            Assert.Contains("\"AvailabilityType\":\"Available\"", frontend.ToString());
            Assert.Equal(FrontendAvailabilityType.ReceiverAvailableButNoFrontend, (await CheckFrontendAsync(200, "<html></html>")).AvailabilityType);
            Assert.Equal(FrontendAvailabilityType.Unavailable, (await CheckFrontendAsync(404, "not found")).AvailabilityType);

            // Port 0 lets the system choose a free port; stopping the listener right away leaves
            // an address where nothing listens, so the check fails and keeps its error in
            // CheckError.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            Uri closedUri = new Uri($"http://127.0.0.1:{((IPEndPoint)closed.LocalEndpoint).Port}/");
            closed.Stop();
            frontend = await FrontendAvailabilityChecker.GetFrontendAvailability(closedUri);
            Assert.Equal(FrontendAvailabilityType.Unavailable, frontend.AvailabilityType);
            Assert.NotNull(frontend.CheckError);
        }

        [Fact]
        public async Task GetFrontendAvailability_ServerThatNeverAnswers_IsTimeout()
        {
            // the connection is taken into the listener's backlog, and nothing answers the request
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            // Nothing ever reads the request, so this test lasts as long as the checker waits
            // before it gives up.
            silent.Start();
            try
            {
                FrontendAvailabilityDto frontend = await FrontendAvailabilityChecker.GetFrontendAvailability(new Uri($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/"));
                Assert.Equal(FrontendAvailabilityType.Timeout, frontend.AvailabilityType);
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public async Task GetBackendAvailability_TellsWhatAnswers()
        {
            BackendAvailabilityDto backend = await CheckBackendAsync(200, BackendInfo);
            Assert.Equal(BackendAvailabilityType.Available, backend.AvailabilityType);
            Assert.Equal(BackendInfo, backend.CheckResponseContent);
            Assert.Contains("\"AvailabilityType\":\"Available\"", backend.ToString());
            Assert.Equal(BackendAvailabilityType.ReceiverAvailableButNoBackend, (await CheckBackendAsync(200, "{}")).AvailabilityType);
            // Both answers have status 500: a body with a viewport meta tag gives
            // ServerCannotStart, and any other text gives Unknown.
            Assert.Equal(BackendAvailabilityType.ServerCannotStart, (await CheckBackendAsync(500, "<meta name=\"viewport\" content=\"width=device-width\" />")).AvailabilityType);
            Assert.Equal(BackendAvailabilityType.Unknown, (await CheckBackendAsync(500, "error")).AvailabilityType);
        }

        [Fact]
        public async Task SelfSignedCertificate_IsInvalidCertificate()
        {
            X509Certificate2 certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "selfsigned.pfx"), "test");

            // Over plain http this body would give ReceiverAvailableButNoFrontend; the certificate
            // check decides first, so InvalidCertificate is expected.
            FrontendAvailabilityDto frontend = await CheckFrontendAsync(200, "<html></html>", certificate);
            BackendAvailabilityDto backend = await CheckBackendAsync(200, BackendInfo, certificate);

            Assert.Equal(FrontendAvailabilityType.InvalidCertificate, frontend.AvailabilityType);
            Assert.Contains("\"AvailabilityType\":\"InvalidCertificate\"", frontend.ToString());
            Assert.Equal(BackendAvailabilityType.InvalidCertificate, backend.AvailabilityType);
            Assert.Contains("\"AvailabilityType\":\"InvalidCertificate\"", backend.ToString());
            // The validation result keeps the failure, its nonzero policy errors and a non-empty
            // status text.
            Assert.False(backend.ServerCertificateValidationResult.WasSuccessful);
            Assert.NotEqual(SslPolicyErrors.None, backend.ServerCertificateValidationResult.SslPolicyErrors);
            Assert.NotEmpty(backend.ServerCertificateValidationResult.StatusInformation);
        }

        /// <summary>
        /// The server answers only /Timemaster/, so a 200 result here means the checker requested
        /// exactly the address it was given.
        /// </summary>
        private static async Task<FrontendAvailabilityDto> CheckFrontendAsync(int statusCode, string body, X509Certificate2 certificate = null)
        {
            using (TestServer server = new TestServer("/Timemaster/", statusCode, body, certificate))
            {
                return await FrontendAvailabilityChecker.GetFrontendAvailability(new Uri(server.Uri, "Timemaster/"));
            }
        }

        private static async Task<BackendAvailabilityDto> CheckBackendAsync(int statusCode, string body, X509Certificate2 certificate = null)
        {
            using (TestServer server = new TestServer("/TimemasterBackend/api/info", statusCode, body, certificate))
            {
                // The server answers only /TimemasterBackend/api/info, so the backend checker
                // reaches it by adding api/info to the given address; any other path gets 404.
                return await BackendAvailabilityChecker.GetBackendAvailability(new Uri(server.Uri, "TimemasterBackend/"));
            }
        }

        /// <summary>
        /// Answers a request for its path with the given status and body, any other with 404.
        /// With a certificate it speaks https.
        /// </summary>
        private sealed class TestServer : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

            public TestServer(string path, int statusCode, string body, X509Certificate2 certificate)
            {
                this.listener.Start();
                // The trailing slash makes the relative paths in the helpers resolve under the
                // root of this server.
                this.Uri = new Uri($"{(certificate == null ? "http" : "https")}://127.0.0.1:{((IPEndPoint)this.listener.LocalEndpoint).Port}/");
                // Runs in the background and serves one connection only, so the constructor
                // returns before any request arrives.
                Task.Run(() => this.ServeAsync(path, statusCode, body, certificate));
            }

            public Uri Uri { get; }

            public void Dispose()
            {
                this.listener.Stop();
            }

            private async Task ServeAsync(string path, int statusCode, string body, X509Certificate2 certificate)
            {
                using (TcpClient client = await this.listener.AcceptTcpClientAsync())
                {
                    Stream stream = client.GetStream();
                    if (certificate != null)
                    {
                        SslStream sslStream = new SslStream(stream);
                        await sslStream.AuthenticateAsServerAsync(certificate);
                        stream = sslStream;
                    }

                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    // The request line holds method, path and version separated by spaces, so
                    // element 1 is the path.
                    string requestedPath = (await reader.ReadLineAsync()).Split(' ')[1];
                    // Skips the header lines up to the empty line that ends them; a request body
                    // is not read.
                    while ((await reader.ReadLineAsync()).Length > 0)
                    {
                    }

                    if (requestedPath != path)
                    {
                        // A wrong path gets 404 with an empty body, so a checker that asks for the
                        // wrong path fails its test.
                        statusCode = 404;
                        body = string.Empty;
                    }

                    // Content-Length counts UTF-8 bytes, for example 2 for the body {};
                    // Connection: close tells the client that no further request is served on this
                    // connection.
                    byte[] response = Encoding.UTF8.GetBytes($"HTTP/1.1 {statusCode} Status\r\nContent-Type: text/html\r\nContent-Length: {Encoding.UTF8.GetByteCount(body)}\r\nConnection: close\r\n\r\n{body}");
                    await stream.WriteAsync(response, 0, response.Length);
                }
            }
        }
    }
}

// Stand-in for the calendar web services that the calendar plug-ins call (Microsoft Graph's
// calendar view, Exchange Web Services' FindItem, Google Calendar v3), answering from a JSON data file on 127.0.0.1:
// plain HTTP, and HTTPS with a self-signed certificate made at start.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CalendarServer
{
    public sealed class CalendarServer : IAsyncDisposable
    {
        private readonly WebApplication _app;

        private CalendarServer(WebApplication app, string httpUrl, string httpsUrl)
        {
            _app = app;
            HttpUrl = httpUrl;
            HttpsUrl = httpsUrl;
        }

        /// <summary>Base address of the plain HTTP listener (Graph), e.g. http://127.0.0.1:5000.</summary>
        public string HttpUrl { get; }

        /// <summary>Base address of the HTTPS listener (EWS).</summary>
        public string HttpsUrl { get; }

        public string GraphUrl => HttpUrl + "/v1.0";
        public string EwsUrl => HttpsUrl + "/EWS/Exchange.asmx";
        public string GoogleUrl => HttpUrl + "/calendar/v3/";

        /// <summary>
        /// Starts on the given ports (0: any free one) and, when certFile is given, writes the HTTPS
        /// certificate there as PEM, for a client to trust for its run (SSL_CERT_FILE).
        /// </summary>
        public static async Task<CalendarServer> StartAsync(string dataFile, int httpPort = 0, int httpsPort = 0, string certFile = null)
        {
            var data = (JsonObject)JsonNode.Parse(File.ReadAllText(dataFile));
            var certificate = CreateCertificate();
            if (certFile != null)
                File.WriteAllText(certFile, certificate.ExportCertificatePem());

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options =>
            {
                options.Listen(IPAddress.Loopback, httpPort);
                options.Listen(IPAddress.Loopback, httpsPort, listen => listen.UseHttps(certificate));
            });
            var app = builder.Build();
            Graph.Map(app, data);
            Ews.Map(app, data);
            Google.Map(app, data);
            await app.StartAsync();

            var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses;
            return new CalendarServer(app,
                addresses.First(a => a.StartsWith("http:")).Replace("[::1]", "127.0.0.1"),
                addresses.First(a => a.StartsWith("https:")).Replace("[::1]", "127.0.0.1"));
        }

        private static X509Certificate2 CreateCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
            return X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
        }

        /// <summary>The token that a request's Bearer Authorization header carries, or null.</summary>
        internal static string BearerToken(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ", StringComparison.Ordinal) ? header["Bearer ".Length..] : null;
        }

        public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync() => await _app.DisposeAsync();
    }
}

/*
 * An end-to-end test that runs a real HostBuilder service on a background thread, since
 * BuildAndRun does not return until the application is stopped. Each builder hook sets a flag, and
 * PostLoadConfiguration signals that startup has finished. Requests then exercise forwarded
 * headers, HTTPS with a custom certificate selector, a Razor page, a mapped endpoint, the health
 * and OpenAPI routes, CORS preflight, and JWT authentication by header and by cookie. Finally the
 * application is stopped, the captured console output is searched for the startup listing, and the
 * log file is read.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Tortevio.Microservices.Tests
{
    public class HostBuilderTests
    {
        /// <summary>
        /// Serves both as the builder's AuthenticationToken and as the key the test signs its own
        /// tokens with, so the service accepts those tokens.
        /// </summary>
        const string Key = "a signing key of at least 32 bytes for HS256";

        [Fact]
        public async Task ServiceRunsAndAnswersOverHttpAndHttps()
        {
            // Registered through ConfigureServices. Its counters later show how often the
            // certificate was chosen and the TLS options adjusted.
            var selector = new SelfSignedSelector();
            bool applicationConfigured = false, loaded = false, tlsHook = false;
            Exception failure = null;
            // A fresh folder for each run, so exactly one log file is found there afterwards and
            // the whole folder can be deleted.
            string logFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var builder = new HostBuilder(new string[0])
            {
                LogFolder                 = logFolder,
                AuthenticationToken       = Key,
                AuthenticationTokenCookie = "token",
                OpenAPIUIRoute            = "/api/docs/v1/openapi.json",
                ConfigureServices         = (services, configuration) => services.AddSingleton<IServerCertificateSelector>(selector),
                ConfigureApplication      = (app, env, configuration) => applicationConfigured = true,
                EndpointBuilder           = endpoints => endpoints.MapGet("/mapped", () => "mapped"),
                PostLoadConfiguration     = (app, env, configuration) => loaded = true,
                TLSOnAutentication        = (connection, options) => tlsHook = true
            };
            // The host writes to the console from other threads, so output goes to a synchronized
            // writer. The original writer is restored in finally.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            var thread = new Thread(() =>
            {
                try
                {
                    builder.BuildAndRun();
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.Start();
            try
            {
                // Waits up to 60 seconds for PostLoadConfiguration, or for BuildAndRun to throw,
                // before sending any request.
                Assert.True(SpinWait.SpinUntil(() => loaded || failure != null, TimeSpan.FromSeconds(60)));
                Assert.Null(failure);
                // Reads the addresses the server actually bound, so no fixed ports are needed.
                // Single requires exactly one http address and exactly one https address.
                var addresses = builder.ServiceProvider.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses;
                string http = addresses.Single(a => a.StartsWith("http:"));
                string https = addresses.Single(a => a.StartsWith("https:"));
                // The token carries only an expiry and is signed with HMAC-SHA256 over the UTF-8
                // bytes of Key.
                string token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
                {
                    Expires            = DateTime.UtcNow.AddMinutes(5),
                    SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha256)
                });
                // Turning UseCookies off leaves the hand-written Cookie header as the only cookie
                // source. Validation accepts any certificate because the server's certificate is
                // self-signed.
                using var client = new HttpClient(new HttpClientHandler { UseCookies = false, ServerCertificateCustomValidationCallback = (m, c, ch, e) => true });

                var probe = new HttpRequestMessage(HttpMethod.Get, http + "/probe");
                probe.Headers.Add("X-Forwarded-For", "203.0.113.9");
                probe.Headers.Add("X-Forwarded-Proto", "https");
                // Over plain HTTP the forwarded headers are expected to replace the scheme and the
                // remote address. The JSON has no Missing member, so null properties are expected
                // to be left out.
                Assert.Equal("{\"Scheme\":\"https\",\"Remote\":\"203.0.113.9\"}", await (await client.SendAsync(probe)).Content.ReadAsStringAsync());
                // With no forwarded headers, the real connection shows: the https scheme and the
                // loopback address.
                Assert.Equal("{\"Scheme\":\"https\",\"Remote\":\"127.0.0.1\"}", await client.GetStringAsync(https + "/probe"));
                // The single HTTPS request must cause one certificate selection, one options
                // adjustment and the TLSOnAutentication hook.
                Assert.Equal((1, 1, true), (selector.Selected, selector.Adjusted, tlsHook));
                Assert.Contains("Hello from a page", await client.GetStringAsync(http + "/Hello"));
                Assert.Equal("mapped", await client.GetStringAsync(http + "/mapped"));
                Assert.True(applicationConfigured);

                string entry = Assembly.GetEntryAssembly().GetName().Name;
                // The health report must begin with ApplicationName, set to the name of the
                // process's entry assembly.
                Assert.StartsWith("{\"ApplicationName\":\"" + entry + "\"", await client.GetStringAsync(http + "/health"));
                string openApi = await client.GetStringAsync(http + "/api/docs/v1/openapi.json");
                Assert.Contains("\"/health\"", openApi);
                Assert.Contains("\"/probe\"", openApi);
                // The UI page is expected beside the JSON document, as index.html in the same
                // folder.
                Assert.Contains("swagger-ui", await client.GetStringAsync(http + "/api/docs/v1/index.html"));

                var options = new HttpRequestMessage(HttpMethod.Options, http + "/secret");
                options.Headers.Add("Origin", "http://app.test");
                HttpResponseMessage preflight = await client.SendAsync(options);
                Assert.Equal(HttpStatusCode.OK, preflight.StatusCode);
                // The preflight to the protected route succeeds without a token, and the caller's
                // Origin comes back.
                Assert.Equal("http://app.test", preflight.Headers.GetValues("Access-Control-Allow-Origin").Single());

                // Without a token, the Authorize attribute on /secret gives 401.
                Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync(http + "/secret")).StatusCode);
                var bearer = new HttpRequestMessage(HttpMethod.Get, http + "/secret");
                bearer.Headers.Add("Authorization", "Bearer " + token);
                Assert.Equal("secret", await (await client.SendAsync(bearer)).Content.ReadAsStringAsync());
                var cookie = new HttpRequestMessage(HttpMethod.Get, http + "/secret");
                // The same token in the cookie named by AuthenticationTokenCookie must also be
                // accepted.
                cookie.Headers.Add("Cookie", "token=" + token);
                Assert.Equal("secret", await (await client.SendAsync(cookie)).Content.ReadAsStringAsync());
            }
            finally
            {
                // ServiceProvider can be null when startup failed. Stopping the application lets
                // BuildAndRun return so that the join can succeed.
                builder.ServiceProvider?.GetRequiredService<IHostApplicationLifetime>().StopApplication();
                Assert.True(thread.Join(TimeSpan.FromSeconds(30)));
                Console.SetOut(console);
            }

            string printed = output.ToString();
            // Each expected line comes either from the startup listing (banner, OpenAPI paths,
            // routes, pages, URLs) or from the request log written to the console.
            foreach (string line in new[] { "Tortevio.Microservices v", "JSON: /api/docs/v1/openapi.json", "UI:   /api/docs/v1/index.html", "Routes:", "GET probe", "GET secret", "GET health", "Pages:", "GET /hello", "Urls:", "HTTP GET /probe responded 200" })
                Assert.Contains(line, printed);
            // Closing the logger flushes the file sink, so the file is complete before it is read
            // and the folder is deleted.
            Serilog.Log.CloseAndFlush();
            // Single requires exactly one log file. Both authenticated requests to /secret must
            // have been logged with status 200.
            Assert.Contains("HTTP GET /secret responded 200", File.ReadAllText(Directory.GetFiles(logFolder).Single()));
            Directory.Delete(logFolder, true);
        }
    }
}

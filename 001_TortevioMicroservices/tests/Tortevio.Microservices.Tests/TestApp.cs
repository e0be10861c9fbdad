/*
 * Pieces used by the host test. ProbeController has an open probe route that reports scheme and
 * remote address, and a secret route behind Authorize. HelloModel is an empty page model.
 * SelfSignedSelector makes one self-signed localhost certificate and counts how often the server
 * asks for it and adjusts TLS options with it.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Xunit;

// Serilog's logger and the console are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tortevio.Microservices.Tests
{
    public class ProbeController : Controller
    {
        [HttpGet]
        [Route("probe")]
        public IActionResult Probe()
        {
            // Missing is always null, which lets the host test check that null properties are left
            // out of the JSON.
            return Json(new { Scheme = Request.Scheme, Remote = HttpContext.Connection.RemoteIpAddress.ToString(), Missing = (string)null });
        }

        [HttpGet]
        [Authorize]
        [Route("secret")]
        public IActionResult Secret()
        {
            return Content("secret");
        }
    }

    public class HelloModel : PageModel
    {
    }

    public class SelfSignedSelector : IServerCertificateSelector
    {
        public int Selected;
        public int Adjusted;
        readonly X509Certificate2 certificate;

        public SelfSignedSelector()
        {
            // The certificate is valid from one day before creation to one day after, so it is
            // current while the test runs.
            using (RSA key = RSA.Create(2048))
                certificate = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        }

        public X509Certificate2 Get(ConnectionContext context, string name)
        {
            // Counts each certificate request so the test can assert exactly one HTTPS handshake.
            Selected++;
            return certificate;
        }

        public void SslServerAuthOptions(SslServerAuthenticationOptions options)
        {
            Adjusted++;
        }
    }
}

/*
 * Contract for picking an X509 server certificate per connection and name, and for adjusting SSL
 * server authentication options.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Connections;

namespace Tortevio.Microservices
{
    public interface IServerCertificateSelector
    {
        X509Certificate2 Get(ConnectionContext context, string name);

        void SslServerAuthOptions(SslServerAuthenticationOptions options);
    }
}

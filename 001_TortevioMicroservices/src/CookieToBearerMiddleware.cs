/*
 * Copies the value of a configured cookie into an "Authorization: Bearer" header when the request
 * has no Authorization header, then always hands the request to the next middleware.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Tortevio.Microservices
{
    /// <summary>
    /// Turns the token cookie into a Bearer Authorization header when the request has none.
    /// </summary>
    public class CookieToBearerMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly string          _cookieName;

        public CookieToBearerMiddleware(RequestDelegate next, string cookieName)
        {
            _next       = next;
            _cookieName = cookieName;
        }

        public Task Invoke(HttpContext context)
        {
            string token;
            // If an Authorization header already exists, the cookie is never read, so it cannot
            // overwrite that header.
            if (!context.Request.Headers.ContainsKey("Authorization") && context.Request.Cookies.TryGetValue(_cookieName, out token))
                context.Request.Headers["Authorization"] = "Bearer " + token;

            return _next(context);
        }
    }
}

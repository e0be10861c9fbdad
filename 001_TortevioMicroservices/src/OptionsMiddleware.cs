/*
 * Ends every HTTP OPTIONS request here with status 200 and a fixed set of CORS headers. Any other
 * method goes on to the next middleware untouched.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Tortevio.Microservices
{
    /// <summary>
    /// Answers CORS preflight (OPTIONS) requests without passing them on.
    /// </summary>
    public class OptionsMiddleware
    {
        private readonly RequestDelegate _next;

        public OptionsMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public Task Invoke(HttpContext context)
        {
            // Requests that are not OPTIONS get no headers added.
            if (!HttpMethods.IsOptions(context.Request.Method))
                return _next(context);

            // Echoes the caller's Origin rather than a wildcard. Without an Origin header, an
            // empty value is written.
            context.Response.Headers["Access-Control-Allow-Origin"]      = context.Request.Headers["Origin"].ToString();
            context.Response.Headers["Access-Control-Allow-Headers"]     = "Origin, X-Requested-With, Content-Type, Accept, Authorization";
            context.Response.Headers["Access-Control-Allow-Methods"]     = "GET, POST, PUT, DELETE, OPTIONS";
            context.Response.Headers["Access-Control-Allow-Credentials"] = "true";
            context.Response.StatusCode = StatusCodes.Status200OK;
            // Because _next is not called, nothing later in the pipeline sees the preflight.
            return Task.CompletedTask;
        }
    }
}

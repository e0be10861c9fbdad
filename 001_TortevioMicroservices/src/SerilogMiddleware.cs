/*
 * Times each request with a stopwatch that spans the rest of the pipeline, then writes one Serilog
 * event using a single shared template. On success it is an Information event carrying the
 * response's status code. On failure it is an Error event with status 500 and the exception.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Tortevio.Microservices
{
    /// <summary>
    /// Logs every request once the rest of the pipeline has answered or thrown.
    /// </summary>
    public class SerilogMiddleware
    {
        const string MessageTemplate = "HTTP {RequestMethod} {RequestPath} responded {StatusCode} in {Elapsed:0.0000} ms";

        private readonly RequestDelegate _next;

        public SerilogMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                await _next(context);
            }
            catch (Exception ex)
            {
                // Reports 500 whatever the response status currently is. The bare throw keeps the
                // original stack trace for outer handlers.
                Serilog.Log.Error(ex, MessageTemplate, context.Request.Method, context.Request.Path.Value, 500, stopwatch.Elapsed.TotalMilliseconds);
                throw;
            }
            Serilog.Log.Information(MessageTemplate, context.Request.Method, context.Request.Path.Value, context.Response.StatusCode, stopwatch.Elapsed.TotalMilliseconds);
        }
    }
}

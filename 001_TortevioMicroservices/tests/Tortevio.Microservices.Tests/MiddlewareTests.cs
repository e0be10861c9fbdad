/*
 * Unit tests for OptionsMiddleware, CookieToBearerMiddleware, SerilogMiddleware and the Log
 * helpers, run against DefaultHttpContext objects with no server. The test class is itself the
 * Serilog sink. xUnit creates a new instance for each test, and the constructor replaces the
 * global logger, so events holds only what the current test wrote. The assertions read levels,
 * message templates, template properties and exceptions from those events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

namespace Tortevio.Microservices.Tests
{
    public class MiddlewareTests : ILogEventSink
    {
        readonly List<LogEvent> events = new List<LogEvent>();

        public MiddlewareTests()
        {
            // The minimum level is Debug so that Log.Debug calls reach the sink.
            Serilog.Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Sink(this).CreateLogger();
        }

        public void Emit(LogEvent logEvent)
        {
            events.Add(logEvent);
        }

        /// <summary>
        /// Builds a bare request with at most one header; its response headers start empty.
        /// </summary>
        static HttpContext Request(string method, string path, string header = null, string value = null)
        {
            var context = new DefaultHttpContext();
            context.Request.Method = method;
            context.Request.Path = path;
            if (header != null)
                context.Request.Headers[header] = value;
            return context;
        }

        [Fact]
        public async Task OptionsAreAnsweredAndOtherMethodsPassOn()
        {
            var passed = new List<HttpContext>();
            // This next delegate records which contexts were passed on.
            var middleware = new OptionsMiddleware(c => { passed.Add(c); return Task.CompletedTask; });
            HttpContext options = Request("OPTIONS", "/x", "Origin", "http://app.test");
            HttpContext get = Request("GET", "/x", "Origin", "http://app.test");

            await middleware.Invoke(options);
            await middleware.Invoke(get);

            Assert.Same(get, Assert.Single(passed));
            // Only the GET reached next, and it was given no CORS headers.
            Assert.Empty(get.Response.Headers);
            IHeaderDictionary headers = options.Response.Headers;
            Assert.Equal((200, "http://app.test", "true"), (options.Response.StatusCode, headers["Access-Control-Allow-Origin"].ToString(), headers["Access-Control-Allow-Credentials"].ToString()));
            Assert.Contains("OPTIONS", headers["Access-Control-Allow-Methods"].ToString());
            Assert.Contains("Authorization", headers["Access-Control-Allow-Headers"].ToString());
        }

        [Fact]
        public async Task CookieBecomesABearerHeaderOnlyWhenThereIsNone()
        {
            int calls = 0;
            // Built with the cookie name token, which matches the first two requests' cookie but
            // not the third.
            var middleware = new CookieToBearerMiddleware(c => { calls++; return Task.CompletedTask; }, "token");
            HttpContext cookie = Request("GET", "/", "Cookie", "token=abc");
            HttpContext both = Request("GET", "/", "Cookie", "token=abc");
            // This request already has an Authorization header, which must not be overwritten.
            both.Request.Headers["Authorization"] = "Bearer own";
            HttpContext other = Request("GET", "/", "Cookie", "session=abc");

            foreach (HttpContext context in new[] { cookie, both, other })
                await middleware.Invoke(context);

            // The token cookie becomes Bearer abc, an existing header wins, and an unrelated
            // cookie adds no header.
            Assert.Equal(("Bearer abc", "Bearer own", false), (cookie.Request.Headers["Authorization"].ToString(), both.Request.Headers["Authorization"].ToString(), other.Request.Headers.ContainsKey("Authorization")));
            // Every request is passed on, whether or not a header was added.
            Assert.Equal(3, calls);
        }

        [Fact]
        public async Task RequestsAreLoggedAndFailuresLoggedAndRethrown()
        {
            var boom = new InvalidOperationException("boom");

            // The next delegate sets 404 and returns normally, so an Information event with status
            // 404 is expected.
            await new SerilogMiddleware(c => { c.Response.StatusCode = 404; return Task.CompletedTask; }).Invoke(Request("GET", "/missing"));
            // With a throwing next, the middleware must rethrow the very same exception object
            // after logging it.
            Exception thrown = await Assert.ThrowsAsync<InvalidOperationException>(() => new SerilogMiddleware(c => throw boom).Invoke(Request("POST", "/fail")));

            Assert.Same(boom, thrown);
            Assert.Equal(new[] { LogEventLevel.Information, LogEventLevel.Error }, events.Select(e => e.Level));
            // String properties render quoted and numbers bare. The failed POST is logged with 500
            // even though no status was set.
            Assert.Equal(new[] { "\"GET\" \"/missing\" 404", "\"POST\" \"/fail\" 500" }, events.Select(e => $"{e.Properties["RequestMethod"]} {e.Properties["RequestPath"]} {e.Properties["StatusCode"]}"));
            Assert.True(events.All(e => e.Properties.ContainsKey("Elapsed")));
            // The Error event carries the exception that was thrown.
            Assert.Same(boom, events[1].Exception);
        }

        [Fact]
        public void LogHelpersWriteAtTheirLevels()
        {
            var exception = new Exception("x");

            Log.Debug("d");
            Log.Info("i");
            Log.Warning("w");
            Log.Error("e");
            // Log.Console given an exception is expected to write at Error level and attach that
            // exception.
            Log.Console(exception, "c");

            // Template text is compared, so each helper must pass its message as the template
            // itself.
            Assert.Equal(new[] { "Debug d", "Information i", "Warning w", "Error e", "Error c" }, events.Select(e => e.Level + " " + e.MessageTemplate.Text));
            Assert.Same(exception, events[4].Exception);
        }
    }
}

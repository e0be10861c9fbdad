/*
 * Builds, starts and runs an ASP.NET Core web host with Serilog logging, Kestrel TLS settings,
 * optional JWT bearer authentication, OpenAPI/Swagger, and discovery of controllers and Razor
 * pages. A caller sets the public fields and callbacks, then calls BuildAndRun, which blocks until
 * shutdown. The framework calls SetupServices while registering services and later calls SetupApp
 * while building the request pipeline. That order matters, because SetupServices derives the
 * OpenAPI route fields that SetupApp reads. GetRoutes and GetPageModel only produce text for the
 * console listing of discovered routes and pages.
 */
using Figgle;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.OpenApi.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Tortevio.Microservices
{
    /// <summary>
    /// Options are public fields read while the host is being built, so they must be set before
    /// BuildAndRun; ServiceProvider, Configuration and ServerCertificateSelector are also written
    /// by BuildAndRun itself.
    /// </summary>
    public class HostBuilder
    {
        /// <summary>
        /// Folder for the rolling log files; Serilog inserts the period stamp between "log-" and
        /// ".txt" in each file name.
        /// </summary>
        public string   LogFolder         = "logs";
        public bool     LogRoutes         = true;
        public bool     LogConfig         = false;
        public bool     LogUrls           = true;
        /// <summary>
        /// When false, both JSON naming policies are null, so property names and dictionary keys
        /// are written exactly as declared in C#.
        /// </summary>
        public bool     JsonCamelCase     = false;
        public bool     JsonIgnoreNullValues = true;
        /// <summary>
        /// Adds OptionsMiddleware to the pipeline right after the Serilog middleware.
        /// </summary>
        public bool     UseOptions        = true;
        /// <summary>
        /// Zero means no explicit listener is added in the Kestrel options, so the listening
        /// addresses come from configuration or Kestrel's defaults.
        /// </summary>
        public int      KestrelListenPort = 0;
        public string[] _args;
        /// <summary>
        /// Read on every TLS handshake; BuildAndRun replaces it with the IServerCertificateSelector
        /// from the service container, which is null if none is registered.
        /// </summary>
        public IServerCertificateSelector                             ServerCertificateSelector;
        public RollingInterval                                        RollingInterval = RollingInterval.Day;
        /// <summary>
        /// Switches on both the forwarded-headers options in SetupServices and the matching
        /// middleware in SetupApp.
        /// </summary>
        public bool                                                   UseForwardFor   = true;
        /// <summary>
        /// Called at the end of SetupServices, after the framework registrations, so its
        /// registrations can add to or replace them.
        /// </summary>
        public Action<IServiceCollection, IConfiguration>             ConfigureServices;
        /// <summary>
        /// Called in SetupApp after the Serilog, options and cookie middleware but before
        /// authentication and routing.
        /// </summary>
        public Action<IApplicationBuilder, IWebHostEnvironment, IConfiguration> ConfigureApplication;
        /// <summary>
        /// Called once after the host has started, with the same application builder that built the
        /// pipeline.
        /// </summary>
        public Action<IApplicationBuilder, IWebHostEnvironment, IConfiguration> PostLoadConfiguration;
        /// <summary>
        /// A non-empty value turns on JWT bearer authentication, and its UTF-8 bytes become the
        /// symmetric signing key.
        /// </summary>
        public string               AuthenticationToken;
        /// <summary>
        /// Only takes effect when AuthenticationToken is also non-empty.
        /// </summary>
        public string               AuthenticationTokenCookie;
        /// <summary>
        /// Set to the application's root provider once the pipeline is built; null before that.
        /// </summary>
        public IServiceProvider     ServiceProvider;
        /// <summary>
        /// Set to the host's full configuration during service registration, not the Serilog-only
        /// configuration.
        /// </summary>
        public IConfiguration       Configuration;
        /// <summary>
        /// When null, SetupServices registers a default built from the entry assembly's name and
        /// version.
        /// </summary>
        public HealthCheckResponse  HealthCheckResponse;
        /// <summary>
        /// A non-empty value turns on Swagger; its path segments are split into the route template,
        /// JSON endpoint and UI prefix in SetupServices.
        /// </summary>
        public string               OpenAPIUIRoute;

        /// <summary>
        /// Runs inside UseEndpoints before Razor pages and controllers are mapped.
        /// </summary>
        public Action<IEndpointRouteBuilder> EndpointBuilder;
        /// <summary>
        /// Runs last in each TLS handshake, so it can override the certificate and cipher settings
        /// applied before it.
        /// </summary>
        public Action<ConnectionContext, SslServerAuthenticationOptions> TLSOnAutentication;

        /// <summary>
        /// Shared by every HTTPS connection on non-Windows systems: TLS 1.3 suites plus ECDHE and
        /// DHE suites using AES-GCM or ChaCha20-Poly1305.
        /// </summary>
        static CipherSuitesPolicy     cipherSuitesPolicy = new CipherSuitesPolicy (
                new TlsCipherSuite[]
                {
                    TlsCipherSuite.TLS_AES_128_GCM_SHA256,
                    TlsCipherSuite.TLS_AES_256_GCM_SHA384,
                    TlsCipherSuite.TLS_CHACHA20_POLY1305_SHA256,
                    TlsCipherSuite.TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256,
                    TlsCipherSuite.TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256,
                    TlsCipherSuite.TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384,
                    TlsCipherSuite.TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384,
                    TlsCipherSuite.TLS_ECDHE_ECDSA_WITH_CHACHA20_POLY1305_SHA256,
                    TlsCipherSuite.TLS_ECDHE_RSA_WITH_CHACHA20_POLY1305_SHA256,
                    TlsCipherSuite.TLS_DHE_RSA_WITH_AES_128_GCM_SHA256,
                    TlsCipherSuite.TLS_DHE_RSA_WITH_AES_256_GCM_SHA384
                });

        /// <summary>
        /// Captured during app configuration so the service-registration step can set its
        /// ApplicationName.
        /// </summary>
        private IWebHostEnvironment WebHostEnvironment;
        /// <summary>
        /// These four fields start empty, are built by appending in SetupServices from
        /// OpenAPIUIRoute, and are then read by the Swagger setup in SetupApp.
        /// </summary>
        private string              RouteTemplate = "";
        private string              SwaggerEndpoint = "";
        private string              RoutePrefix = "";
        private string              documentName = "";
        
        /// <summary>
        /// Keeps the command-line arguments for Host.CreateDefaultBuilder, which adds them as a
        /// configuration source.
        /// </summary>
        public HostBuilder(string[] args)
        {
            _args = args;
        }

        
        /// <summary>
        /// Framework callbacks run in a fixed order: app configuration, then services
        /// (SetupServices), then the pipeline (SetupApp). Each field set in an earlier callback is
        /// therefore ready in a later one. After start the method prints URLs, runs
        /// PostLoadConfiguration, blocks until shutdown and disposes.
        /// </summary>
        public void BuildAndRun()
        {
            // Process-wide setting that limits connections made through ServicePointManager to TLS
            // 1.2 and 1.3.
            ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            
            // A separate configuration read only to set up Serilog before the host exists;
            // appsettings.json is not marked optional here, so a missing file throws.
            IConfigurationRoot configuration = new ConfigurationBuilder()
                    .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json")
                .Build();
            
            // Levels and extra sinks come from configuration, then console and rolling file sinks
            // are added; the file sink keeps at most 31 files.
            Serilog.Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(configuration)
                .Enrich.FromLogContext()
                .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo.File(Path.Combine(LogFolder, "log-.txt"), outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", rollingInterval: RollingInterval, retainedFileCountLimit: 31)
                .CreateLogger();
            
            // GetCallingAssembly is the assembly that called BuildAndRun, so the banner shows the
            // service's name rather than this library's.
            Log.Info(FiggleFonts.Rectangles.Render(" " + Assembly.GetCallingAssembly().GetName().Name));

            Log.Info($" {Assembly.GetCallingAssembly().GetName().Name} v{Assembly.GetCallingAssembly().GetName().Version}");
            // Shows this library's own assembly name and version under the service's.
            Log.Info($" {Assembly.GetExecutingAssembly().GetName().Name} v{Assembly.GetExecutingAssembly().GetName().Version}");
            Console.WriteLine("");
            
            // Echoes the raw appsettings.json text to the console, and only when the file exists.
            if (LogConfig)
            {
                string appsettingsPath = Path.Combine(Directory.GetCurrentDirectory(), "appsettings.json");
                if (File.Exists(appsettingsPath))
                {
                    Console.WriteLine(appsettingsPath+":");
                    Console.WriteLine(File.ReadAllText(appsettingsPath).Trim());
                    Console.WriteLine("");
                }
            }
            
            // Assigned in Configure so PostLoadConfiguration can reuse the same builder after
            // Start.
            IApplicationBuilder appBuilder = null;
            
            IHostBuilder  hostBuilder = Host
                .CreateDefaultBuilder(_args)
                .UseConsoleLifetime()
                .UseSerilog()
                .ConfigureAppConfiguration((hostingContext, config) => {})
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    // The application key is set to the entry assembly name, and the urls setting
                    // is set to an empty list.
                    webBuilder
                        .UseSetting(WebHostDefaults.ApplicationKey, Assembly.GetEntryAssembly().GetName().Name)
                        .UseUrls(System.Array.Empty<string>())
                        .ConfigureAppConfiguration((hostingContext, configurationBuilder) =>
                        {
                            // This step runs before ConfigureServices, so WebHostEnvironment is
                            // set by the time the services step below uses it.
                            WebHostEnvironment = hostingContext.HostingEnvironment;
                        })
                        .ConfigureServices((ctx, services) =>
                        {
                            Configuration = ctx.Configuration;
                            
                            WebHostEnvironment.ApplicationName = Assembly.GetEntryAssembly().GetName().Name;
                            
                            // Registers everything, including the OpenAPI route fields that
                            // Configure reads afterwards.
                            SetupServices(services, LogConfig, Configuration);
                        })
                        .Configure(app =>
                        {
                            // Kept so PostLoadConfiguration can use it after the host has started.
                            appBuilder     = app;
                            
                            IWebHostEnvironment env    = app.ApplicationServices.GetRequiredService<IWebHostEnvironment>();
                            IConfiguration config = app.ApplicationServices.GetRequiredService<IConfiguration>();
                            
                            SetupApp(app, env, config);
                            
                            ServiceProvider          = app.ApplicationServices;
                            // Set after the pipeline is built; overwrites any value the caller
                            // assigned with the registered service, or with null.
                            ServerCertificateSelector = app.ApplicationServices.GetService<IServerCertificateSelector>();
                        })
                        .UseKestrel(options =>
                        {
                            // Suppresses the Server response header.
                            options.AddServerHeader = false;
                            
                            if (KestrelListenPort != 0)
                                options.ListenAnyIP(KestrelListenPort);
                            
                            // Applies to every HTTPS endpoint.
                            options.ConfigureHttpsDefaults(httpsOptions =>
                            {
                                // Runs per TLS handshake: the selector's options first, then the
                                // cipher policy, then the caller's hook, each able to change what
                                // the step before it set.
                                httpsOptions.OnAuthenticate = (conContext, sslAuthOptions) =>
                                {
                                    if (ServerCertificateSelector != null)
                                        ServerCertificateSelector.SslServerAuthOptions(sslAuthOptions);

                                    // CipherSuitesPolicy is not supported on Windows, so there the
                                    // operating system's TLS settings decide the suites.
                                    if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                        sslAuthOptions.CipherSuitesPolicy = cipherSuitesPolicy;
                                    
                                    if(TLSOnAutentication != null)
                                        TLSOnAutentication(conContext, sslAuthOptions);
                                };

                                // The per-connection certificate callback is installed only if a
                                // selector exists when Kestrel options are applied; the lambda
                                // then reads the field on each handshake.
                                if (ServerCertificateSelector != null)
                                {
                                    httpsOptions.ServerCertificateSelector = (c, s) => ServerCertificateSelector.Get(c, s);
                                }    
                            });

                            options.ConfigureEndpointDefaults(listenOptions => listenOptions.UseConnectionLogging());
                            
                            // Null removes the limit on concurrent and upgraded connections.
                            options.Limits.MaxConcurrentConnections           = null;
                            options.Limits.MaxConcurrentUpgradedConnections   = null;
                            options.Limits.KeepAliveTimeout                   = TimeSpan.FromMinutes(2);
                            options.Limits.RequestHeadersTimeout              = TimeSpan.FromMinutes(1);
                            // 524288000 bytes is 500 × 1024 × 1024, that is 500 MiB per request
                            // body.
                            options.Limits.MaxRequestBodySize                 = 524288000;
                        });
                });
            
            
            // Build runs the configuration and service callbacks; Start builds the pipeline
            // through Configure and begins listening without blocking.
            IHost host = hostBuilder.Build();
            host.Start();
            
            if (LogUrls)
            {
                Console.WriteLine(" Urls:");
            
                // These are the addresses Kestrel bound during Start.
                foreach (var urlAddress in host.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>().Features.Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>().Addresses)
                    Console.WriteLine("   "+urlAddress);
                
                Console.WriteLine("");
            }
            
            // Runs while the server is already accepting requests; skipped when Configure never
            // ran and appBuilder is still null.
            if (PostLoadConfiguration != null && appBuilder != null)
            {
                IWebHostEnvironment env    = appBuilder.ApplicationServices.GetRequiredService<IWebHostEnvironment>();
                IConfiguration config = appBuilder.ApplicationServices.GetRequiredService<IConfiguration>();
                
                PostLoadConfiguration(appBuilder, env, config);
            }
            
            // Blocks until the console lifetime signals shutdown, for example on Ctrl+C or
            // SIGTERM.
            host.WaitForShutdown();

            // The pipeline's root provider is disposed before the host itself.
            if (ServiceProvider != null)
                ((IDisposable)ServiceProvider).Dispose();
            
            if (host != null)
                host.Dispose();
        }
        
        
        /// <summary>
        /// Middleware runs in the order added, so each step below sees a request only after the
        /// ones above it.
        /// </summary>
        private void SetupApp(IApplicationBuilder app, IWebHostEnvironment env, IConfiguration config)
        {
            if (env.IsDevelopment())
                app.UseDeveloperExceptionPage();

            // Placed early so everything after it sees the remote address and scheme taken from
            // X-Forwarded-For and X-Forwarded-Proto.
            if (UseForwardFor)
                app.UseForwardedHeaders();

            app.UseMiddleware<SerilogMiddleware>();

            if (UseOptions)
                app.UseMiddleware<OptionsMiddleware>();

            // Needs both a signing key and a cookie name; the cookie name goes to the middleware's
            // constructor. It sits ahead of UseAuthentication, so its changes to the request are
            // visible to authentication.
            if (!String.IsNullOrEmpty(AuthenticationToken) && !String.IsNullOrEmpty(AuthenticationTokenCookie))
                app.UseMiddleware<CookieToBearerMiddleware>(AuthenticationTokenCookie);

            // Caller middleware runs before authentication and routing, so it sees every request,
            // including those for unmatched routes.
            if (ConfigureApplication != null)
                ConfigureApplication(app, env, config);

            app.UseAuthentication();
            
            // UseRouting must come before UseAuthorization, and both before UseEndpoints, so
            // authorization can see the matched endpoint.
            app.UseRouting();
            app.UseAuthorization();
            
            app
            .UseEndpoints(endpoints =>
            {
                if (EndpointBuilder != null)
                    EndpointBuilder(endpoints);
                
                endpoints.MapRazorPages();
                endpoints.MapControllers();
            });

            // Added after UseEndpoints, so Swagger only handles requests that no endpoint matched.
            if (!String.IsNullOrEmpty(OpenAPIUIRoute))
            {
                app.UseSwagger(options =>
                {   
                    // Keeps the {documentName} placeholder but drops leading and trailing slashes,
                    // for example api/docs/{documentName}/swagger.json.
                    options.RouteTemplate = RouteTemplate.Trim('/');
                });
                    
                app.UseSwaggerUI(c =>
                {
                    // The JSON URL and UI prefix were both built in SetupServices from
                    // OpenAPIUIRoute.
                    c.SwaggerEndpoint(SwaggerEndpoint, "API");
                    c.RoutePrefix = RoutePrefix;
                });
            }
                
        }

        
        /// <summary>
        /// Also scans loaded assemblies for controllers and page models and prints their routes to
        /// the console.
        /// </summary>
        private void SetupServices(IServiceCollection services, bool LogConfig, IConfiguration configuration)
        {
            // A caller-supplied instance wins; otherwise a default carries the entry assembly's
            // name and version.
            if (HealthCheckResponse != null)
                services.AddSingleton<IHealthCheckResponse>(HealthCheckResponse);
            else
                services.AddSingleton<IHealthCheckResponse>(new HealthCheckResponse {ApplicationName = Assembly.GetEntryAssembly().GetName().Name, ApplicationVersion = Assembly.GetEntryAssembly().GetName().Version.ToString()});
            
            // The SwaggerDoc action runs later, when the options are built, by which time the
            // OpenAPI block further down has set documentName.
            if (!string.IsNullOrEmpty(OpenAPIUIRoute))
                services.AddSwaggerGen(c =>
                {
                    c.SwaggerDoc(documentName, new OpenApiInfo {Title = Assembly.GetEntryAssembly().GetName().Name + " API", Version = "1.0"});
                    // Operation ids are the action's route value only, without the controller
                    // name.
                    c.CustomOperationIds(e => $"{e.ActionDescriptor.RouteValues["action"]}"); 
                    // Declares the Authorization header as the Bearer scheme so the UI offers a
                    // token field; the requirement below applies it to every operation with no
                    // scopes.
                    c.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
                        {
                            Description = "JWT Authorization header using the Bearer scheme. \r\n\r\n Enter 'Bearer' [space] and then your token in the text input below.\r\n\r\nExample: \"Bearer 12345abcdef\"",
                            Name        = "Authorization",
                            In          = ParameterLocation.Header,
                            Type        = SecuritySchemeType.ApiKey,
                            Scheme      = "Bearer"
                        });
                    
                    c.AddSecurityRequirement(new OpenApiSecurityRequirement
                    {
                        {
                            new OpenApiSecurityScheme
                            {
                                Reference = new OpenApiReference
                                {
                                    Type = ReferenceType.SecurityScheme,
                                    Id   = "Bearer"
                                },
                                Scheme = "oauth2",
                                Name   = "Bearer",
                                In     = ParameterLocation.Header,
                            },
                            new List<string>()
                        }
                    });
                });

            if (UseForwardFor)
                services.Configure<ForwardedHeadersOptions>(options =>
                {
                    // Only the client address and scheme are forwarded; clearing the known
                    // networks and proxies lets the headers be accepted from any source address,
                    // not only loopback.
                    options.ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto;
                    options.KnownNetworks.Clear();
                    options.KnownProxies.Clear();
                });

            if (!String.IsNullOrEmpty(AuthenticationToken))
                services.AddAuthentication(options => {
                        options.DefaultAuthenticateScheme = "Bearer";
                        options.DefaultChallengeScheme = "Bearer";
                    })
                    .AddJwtBearer(token => {
                        token.RequireHttpsMetadata = false;
                        // SaveToken keeps the raw token in the authentication properties after
                        // sign-in.
                        token.SaveToken            = true;
                        // Issuer and audience are not checked. Tokens must carry an expiry, and a
                        // ClockSkew of zero rejects them the moment that expiry passes.
                        token.TokenValidationParameters = new Microsoft.IdentityModel.Tokens.TokenValidationParameters {
                                                            ValidateIssuerSigningKey = true,
                                                            IssuerSigningKey = new Microsoft.IdentityModel.Tokens.SymmetricSecurityKey(Encoding.UTF8.GetBytes(AuthenticationToken)),
                                                            ValidateIssuer       = false,
                                                            ValidateAudience     = false,
                                                            RequireExpirationTime = true,
                                                            ValidateLifetime      = true,
                                                            ClockSkew             = TimeSpan.Zero
                                                        };
                    });

            services.AddOptions();
            services.AddHttpClient();                    

            
            services.AddMemoryCache();
            
            // This builder is reused below to add application parts and JSON options.
            var builder = services.AddControllers(configure => {
                configure.EnableEndpointRouting = true;
            });

            builder.AddJsonOptions(options => {
                // Camel case applies to dictionary keys and property names together, or to
                // neither.
                options.JsonSerializerOptions.DictionaryKeyPolicy      = JsonCamelCase ? System.Text.Json.JsonNamingPolicy.CamelCase : null;    
                options.JsonSerializerOptions.PropertyNamingPolicy     = JsonCamelCase ? System.Text.Json.JsonNamingPolicy.CamelCase : null;    
                options.JsonSerializerOptions.IgnoreNullValues         = JsonIgnoreNullValues;
            });
            
            /**************************************************************************/
            // Setup OpenAPI
            if (!string.IsNullOrEmpty(OpenAPIUIRoute))
            {
                // Splits on '/' into at most 100 pieces, dropping empty ones so repeated slashes
                // are ignored.
                string[] tokenization = OpenAPIUIRoute.Trim().Trim('/').Split('/', 100, StringSplitOptions.RemoveEmptyEntries);
                string   fileName   = "openapi.json";
            
                // A last segment containing .json is taken as the file name only if another
                // segment remains for the document name; otherwise openapi.json is used.
                if (tokenization.Count() > 1 && tokenization[tokenization.Count() - 1].Contains(".json"))
                {
                    fileName = tokenization[tokenization.Count() - 1];
                    Array.Resize(ref tokenization, tokenization.Count() - 1);
                }
                
                // The last remaining segment becomes the document name and the rest form the base
                // path. Example: /api/docs/v1/swagger.json gives file swagger.json, document v1
                // and base /api/docs.
                documentName = tokenization[tokenization.Count() - 1];
                Array.Resize(ref tokenization, tokenization.Count() - 1);
            
                foreach (string s in tokenization)
                    RouteTemplate += "/" + s;

                // For that example: template /api/docs/{documentName}/swagger.json, endpoint
                // /api/docs/v1/swagger.json, UI prefix api/docs/v1.
                RouteTemplate += "/{documentName}/" + fileName;

                foreach (string s in tokenization)
                    SwaggerEndpoint += "/" + s;

                SwaggerEndpoint += "/" + documentName + "/" + fileName;

            
                foreach (string s in tokenization)
                    RoutePrefix += "/" + s;

                RoutePrefix += "/" + documentName;

                // The UI prefix has no leading or trailing slash. A single segment such as docs
                // gives prefix docs, endpoint /docs/openapi.json and template
                // /{documentName}/openapi.json.
                RoutePrefix = RoutePrefix.Trim('/');
                
                Console.WriteLine(" OpenAPI:");
                Console.WriteLine("   JSON: "+SwaggerEndpoint);
                Console.WriteLine("   UI:   /"+RoutePrefix+"/index.html");
                Console.WriteLine("");        
            }
            
            
            /**************************************************************************/
            // Setup Controllers and Razor Pages
            List<string>               controllerRoutes = new List<string>();
            List<string>               pagesRoutes      = new List<string>();
            // Only assemblies already loaded into the AppDomain at this point are scanned.
            Assembly[]                 assemblies       = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                // GetTypes can throw for assemblies whose types fail to load; the empty catch then
                // skips the rest of that assembly.
                try
                {
                    // Only subclasses of Controller count here, not types deriving only from
                    // ControllerBase.
                    IEnumerable<Type> controllers = assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Microsoft.AspNetCore.Mvc.Controller)));
                    if (controllers.Count() > 0)
                    {
                        // Registering the assembly as an application part lets MVC discover the
                        // controllers in it.
                        builder.AddApplicationPart(assembly);

                        if (LogRoutes)
                        {
                            foreach (Type type in controllers)
                                controllerRoutes.AddRange(GetRoutes(type));
                        }
                    }

                    // Page models are found the same way, by deriving from PageModel.
                    IEnumerable<Type> pages           = assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Microsoft.AspNetCore.Mvc.RazorPages.PageModel)));
                    if (pages.Count() > 0)
                    {
                        builder.AddApplicationPart(assembly);

                        if (LogRoutes)
                        {
                            foreach (Type type in pages)
                                pagesRoutes.Add(GetPageModel(type));
                        }
                    }
                }
                catch { }
            }
            
            builder.SetCompatibilityVersion(Microsoft.AspNetCore.Mvc.CompatibilityVersion.Latest);
            // Re-applies the same null-handling setting to the controllers' JSON options.
            builder.AddJsonOptions(options =>
                              {
                                  options.JsonSerializerOptions.IgnoreNullValues         = JsonIgnoreNullValues;
                              });
            
            // Runs after every framework registration above, so caller registrations can replace
            // them.
            if (ConfigureServices != null)
                ConfigureServices(services, configuration);

            
            // Controller routes are collected only when LogRoutes is set, so this listing is empty
            // otherwise.
            if (LogRoutes && controllerRoutes.Count > 0)
            {
                Console.WriteLine(" Routes:");
                
                foreach (string route in controllerRoutes)
                    Console.WriteLine("   " + route);
                
                Console.WriteLine("");
            }
            
            if (LogRoutes && pagesRoutes.Count > 0)
            {
                Console.WriteLine(" Pages:");
                
                foreach (string page in pagesRoutes)
                    Console.WriteLine("   " + page);
                
                Console.WriteLine("");
            }

            // Razor Pages is registered last, after the caller's services.
            services.AddRazorPages();
        }
        

        /// <summary>
        /// Builds one "VERB template" line per [Route] attribute on the type's public methods,
        /// including inherited ones.
        /// </summary>
        List<string> GetRoutes(Type type)
        {
            List<string> routes = new List<string>();
            
            MethodInfo[] methodInfoArray = type.GetMethods();
            for (int i = 0; i < methodInfoArray.Length; i++)
            {
                // Methods without [Route] add nothing, so routes given only on the class or only
                // through HttpGet(template) are not listed.
                var route        = (Microsoft.AspNetCore.Mvc.RouteAttribute[])Attribute.GetCustomAttributes(methodInfoArray[i], typeof(Microsoft.AspNetCore.Mvc.RouteAttribute));

                if (route != null)
                {
                    foreach (Microsoft.AspNetCore.Mvc.RouteAttribute r in route)
                    {
                        var post         = (Microsoft.AspNetCore.Mvc.HttpPostAttribute)Attribute.GetCustomAttribute(methodInfoArray[i], typeof(Microsoft.AspNetCore.Mvc.HttpPostAttribute));
                        var put          = (Microsoft.AspNetCore.Mvc.HttpPutAttribute)Attribute.GetCustomAttribute(methodInfoArray[i], typeof(Microsoft.AspNetCore.Mvc.HttpPutAttribute));
                        var delete       = (Microsoft.AspNetCore.Mvc.HttpDeleteAttribute)Attribute.GetCustomAttribute(methodInfoArray[i], typeof(Microsoft.AspNetCore.Mvc.HttpDeleteAttribute));
                        
                        // The verb defaults to GET, and later checks override earlier ones, so a
                        // method with both HttpPost and HttpDelete is listed as DELETE.
                        string method = "GET";
                        if (post != null)
                            method = "POST";
                        if (put != null)
                            method = "PUT";
                        if (delete != null)
                            method = "DELETE";

                        // The template is printed as written, without any class-level route.
                        routes.Add(method+" "+r.Template);
                    }
                }
            }
            
            return routes;
        }

        string GetPageModel(Type type)
        {
            // Removes every "Model" occurrence and lowercases the rest: AboutModel gives "GET
            // /about", and IndexModel gives "GET /".
            string page = type.Name.Replace("Model", "").ToLower();
            if (page == "index")
                page = "";
            
            return "GET /" + page;
        }
    }
}

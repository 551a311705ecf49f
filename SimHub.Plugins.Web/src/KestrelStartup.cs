/*
 * Hosts the web server on its own thread: Start spawns it, and RunWebHost saves the port to the
 * user registry, configures Kestrel on the HTTP port and optionally an HTTPS port with an embedded
 * certificate, then blocks in Run. ASP.NET Core then calls ConfigureServices and Configure on a
 * KestrelStartup instance to register MVC with a Motion API filter, CORS, compression and scoped
 * handlers, and to build the pipeline of CORS, compression, error page, WebSockets, rewrites,
 * static files and MVC routing. A busy or blocked port is reported in the log and in a message box
 * on the WPF dispatcher.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.AspNetCore.Rewrite;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Win32;
using Newtonsoft.Json;
using SimHub;
using SimHub.Plugins.Motion;
using SimHub.Plugins.Web.Controllers;

namespace SimHub.Plugins.Web
{
    public class KestrelStartup
    {
        public IConfigurationRoot Configuration { get; }

        private static IHostingEnvironment _hostingEnvironment;

        /// <summary>
        /// CreateSubKey opens or creates HKCU\Software\SimHub, and the port is stored there as a
        /// string value.
        /// </summary>
        public static void SetHttpPort(int port)
        {
            const string subkeyName = "Software\\SimHub";
            const string valueName = "HttpPort";
            using (RegistryKey subkey = Registry.CurrentUser.CreateSubKey(subkeyName))
            {
                if (subkey != null)
                {
                    subkey.SetValue(valueName, port.ToString(), RegistryValueKind.String);
                }
            }
        }

        /// <summary>
        /// The certificate comes from an assembly manifest resource; if it is absent,
        /// FileNotFoundException is thrown.
        /// </summary>
        private static X509Certificate2 LoadCertificate()
        {
            using (Stream stream = typeof(KestrelStartup).Assembly.GetManifestResourceStream("SimHub.Plugins.Web.Certs.SimHubSelfSigned.pfx"))
            {
                if (stream == null)
                    throw new FileNotFoundException("Embedded certificate not found.");

                byte[] certData = new byte[stream.Length];
                stream.Read(certData, 0, certData.Length);
                return new X509Certificate2(certData, "<certificate-password>");
            }
        }

        /// <summary>
        /// Returns true after Run ends normally, false when startup fails as handled below.
        /// </summary>
        private static bool RunWebHost(int port, int? httpsPort)
        {
            try
            {
                Logging.Current.Info(string.Format("Web plugin listening to {0} (User friendly port)", port));
                try
                {
                    // A registry failure is only logged, so the server still starts.
                    SetHttpPort(port);
                }
                catch (Exception e)
                {
                    Logging.Current.Error(e.ToString());
                }

                // Build().Run() blocks this thread until the host shuts down.
                new WebHostBuilder().
                  UseKestrel(delegate (KestrelServerOptions serverOptions)
                  {
                      serverOptions.ConfigureEndpointDefaults(listenOptions =>
                      {
                          // NoDelay turns off Nagle batching so small WebSocket frames go out at
                          // once.
                          listenOptions.NoDelay = true;
                      });

                      // The HTTPS endpoint and its certificate are set up only when an HTTPS port
                      // is given.
                      if (httpsPort.HasValue)
                      {
                          var cert = LoadCertificate();
                          serverOptions.ListenAnyIP(httpsPort.Value, listenOptions => { listenOptions.UseHttps(cert); });
                      }
                      // The HTTP endpoint listens on every network interface.
                      serverOptions.ListenAnyIP(port);
                      
                  }).
                  UseStartup<KestrelStartup>().
                  UseWebRoot("Web").Build().Run();
            }
            catch (SocketException ex)
            {
                // Only access-denied and address-in-use errors get the port message and the
                // dialog.
                if (ex.SocketErrorCode == SocketError.AccessDenied || ex.SocketErrorCode == SocketError.AddressAlreadyInUse)
                {
                    string message = string.Format("Could not start dashboards Web server, TCP port {0} is busy or blocked, make sure no other apps are using the port, check your firewall, or try changing web server port in SimHub settings and restart SimHub", port);
                    Logging.Current.Error(message);
                    // InvokeAsync marshals to the UI thread, because this code runs on
                    // KestrelThread.
                    System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        System.Windows.MessageBox.Show(Application.Current.MainWindow, message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    });
                    return false;
                }
            }
            catch (Exception e)
            {
                Logging.Current.Error(e);
                return false;
            }
            return true;
        }

        public static void Start(int port, int? httpsPort)
        {
            // A dedicated thread is used because RunWebHost blocks; its true/false result is
            // discarded.
            var t = new Thread(() =>
            {
                RunWebHost(port, httpsPort);
            });
            t.Name = "KestrelThread";
            t.Start();
        }

        public KestrelStartup(IHostingEnvironment env)
        {
            _hostingEnvironment = env;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            // Add support for Motion API filter using settings
            services.AddMvcCore(options =>
            {
                options.Filters.Add(new MotionApiEnabledFilter(() =>
                {
                    // Passed as a delegate, so the setting is read whenever the filter calls it,
                    // and a missing plugin or PluginManager counts as disabled.
                    var motionPlugin = PluginManager.Instance?.GetPlugin<MotionPlugin>();
                    return motionPlugin?.MotionPluginSettings.ApiEnabled ?? false;
                }));
            }).AddJsonFormatters().AddJsonOptions(options => { options.SerializerSettings.Formatting = Newtonsoft.Json.Formatting.Indented; });
            // Optimal favours smaller gzip output over speed.
            services.Configure<GzipCompressionProviderOptions>(options => options.Level = System.IO.Compression.CompressionLevel.Optimal);

            services.AddScoped<MotionApiLogFilter>();
            services.AddSingleton(new MotionWebSocketRouteRegistry(typeof(MotionController).Assembly));

            // Scoped means one WebSocketHandler per request.
            services.AddScoped<WebSocketHandler>();
            
            // CORS configuration for Angular Dev
            services.AddCors(options =>
            {
                options.AddPolicy("AllowAngularDev",
                    builder =>
                    {
                        // Only this localhost origin is allowed by the policy, with any header and
                        // method.
                        builder.WithOrigins("http://localhost:4200")
                               .AllowAnyHeader()
                               .AllowAnyMethod();
                    });
            });

            services.AddResponseCompression(options =>
            {
                // Only responses of these MIME types are compressed.
                options.MimeTypes = new[]
                {
                    "text/plain",
                    "text/css",
                    "application/javascript",
                    "text/html",
                    "application/xml",
                    "text/xml",
                    "application/json",
                    "text/json",
                    "application/octet-stream",
                    "image/svg+xml"
                };
            });
        }

        public void Configure(IApplicationBuilder app)
        {
            // Middleware runs in this order, so rewrites happen before static files and MVC see
            // the path.
            app.UseCors("AllowAngularDev");
            app.UseResponseCompression();
            app.UseDeveloperExceptionPage();
            // Keep-alive pings go out every 30 seconds.
            app.UseWebSockets(new WebSocketOptions() {   ReceiveBufferSize = int.MaxValue, KeepAliveInterval = TimeSpan.FromMinutes(0.5) });

            // Prefix rules are tried in order and the first match ends the response, so
            // "/web/list.html" must stay ahead of "/web/". The regex rules match the path without
            // its leading slash: /motion-ui/ and /motion-ui/index.html redirect to /motion-ui,
            // which is then rewritten internally to its index.html.
            var rewriteOptions = new RewriteOptions()
            .Add(new PathRedirectRule(new[] { "/web/list.html" }, "/"))
            .Add(new PathRedirectRule(new[] { "/web/cc.html" }, "/Dash"))
            .Add(new PathRedirectRule(new[] { "/web/" }, "/"))
            .AddRedirect("^motion-ui/index.html$", "motion-ui")
            .AddRedirect("^motion-ui/$", "motion-ui")
            .AddRewrite("^motion-ui$", "motion-ui/index.html", skipRemainingRules: true);


            app.UseRewriter(rewriteOptions);

            // Serves files from the web root set to "Web" in RunWebHost.
            app.UseStaticFiles();
            // SimHub/Help
            app.UseStaticFiles(new Microsoft.AspNetCore.Builder.StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(Path.Combine(Directory.GetCurrentDirectory(), "Help")),
                RequestPath = "/Help"
            });
            // With the defaults, "/" is handled by the Index action of the Web controller.
            app.UseMvc(routes =>
                routes.MapRoute(
                    name: "default",
                    template: "{controller=Web}/{action=Index}/{id?}"));
        }
        /// <summary>
        /// Redirects a request whose path starts with any of matchPaths, ignoring case, to newPath,
        /// keeping the rest of the path and the query.
        /// </summary>
        public class PathRedirectRule : IRule
        {
            private readonly string[] matchPaths;
            private readonly PathString newPath;

            public PathRedirectRule(string[] matchPaths, string newPath)
            {
                this.matchPaths = matchPaths;
                this.newPath = new PathString(newPath);
            }
            public void ApplyRule(RewriteContext context)
            {
                var request = context.HttpContext.Request;

                // Skip rewrite for redirect path
                if (request.Path.StartsWithSegments(new PathString(newPath)))
                    return;

                // The first matching prefix wins.
                var match = (matchPaths.FirstOrDefault(i =>
                    request.Path.Value.StartsWith(i, StringComparison.OrdinalIgnoreCase)));

                if (match != null)
                {
                    // Example: /web/cc.html?x=1 matched by "/web/cc.html" with newPath /Dash gives
                    // /Dash?x=1, and /web/foo.js matched by "/web/" gives /foo.js.
                    var url = $"{newPath}{request.Path.Value.Substring(match.Length)}{request.QueryString}";
                    var response = context.HttpContext.Response;
                    response.StatusCode = StatusCodes.Status302Found;
                    // EndResponse sends the 302 without running later rules or middleware.
                    context.Result = RuleResult.EndResponse;
                    response.Headers["Location"] = url;
                }
            }
        }
    }

    public class MessageReceived
    {
        public string Message;
    }

}

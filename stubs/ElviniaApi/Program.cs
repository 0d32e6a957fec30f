// Stand-in for the app's own backend API server, which can't be had: start-up on 127.0.0.1 and the
// routing helper every endpoint goes through (JSON body in, JSON or error body out).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ElviniaApi
{
    public static class ElviniaApiServer
    {
        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNamingPolicy = null, DictionaryKeyPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>The state of the server started last (tests reach it here or through StateOf).</summary>
        public static State State { get; private set; }

        public static int Main(string[] args)
        {
            var port = 5080;
            string dataFile = null;
            var testRoutes = false;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i], CultureInfo.InvariantCulture);
                }
                else if (args[i] == "--data" && i + 1 < args.Length)
                {
                    dataFile = args[++i];
                }
                else if (args[i] == "--test-routes")
                {
                    testRoutes = true;
                }
                else if (int.TryParse(args[i], NumberStyles.None, CultureInfo.InvariantCulture, out var p))
                {
                    port = p;
                }
            }
            var app = Build(port, dataFile, testRoutes);
            app.Start();
            Console.WriteLine("Elvinia API stand-in listening on " + AddressOf(app));
            app.WaitForShutdown();
            return 0;
        }

        /// <summary>
        /// Starts the server in-process; dispose or StopAsync the returned application to stop it.
        /// Port 0 picks a free port (read it back with AddressOf); testRoutes serves the routes only tests call.
        /// </summary>
        public static WebApplication Start(int port, string dataFile = null, bool testRoutes = false)
        {
            var app = Build(port, dataFile, testRoutes);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        public static State StateOf(WebApplication app) => app.Services.GetRequiredService<State>();

        /// <summary>The base address with its trailing slash, e.g. http://127.0.0.1:5080/.</summary>
        public static string AddressOf(WebApplication app) => app.Urls.First().TrimEnd('/') + "/";

        private static WebApplication Build(int port, string dataFile, bool testRoutes)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls("http://127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture));
            var state = new State(dataFile ?? Path.Combine(Path.GetDirectoryName(typeof(State).Assembly.Location) ?? AppContext.BaseDirectory, "seed.json"));
            builder.Services.AddSingleton(state);
            State = state;

            var app = builder.Build();
            AccountEndpoints.Map(app);
            CatalogueEndpoints.Map(app);
            OrderEndpoints.Map(app, testRoutes);
            MediaEndpoints.Map(app);
            return app;
        }

        internal static void On(this WebApplication app, string verb, string pattern, Func<Call, object> handler)
        {
            var state = app.Services.GetRequiredService<State>();
            app.MapMethods(pattern, new[] { verb }, async (HttpContext http) =>
            {
                JsonNode body = null;
                var text = await new StreamReader(http.Request.Body).ReadToEndAsync();
                try
                {
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        body = JsonNode.Parse(text);
                    }
                    object result;
                    lock (state)
                    {
                        result = handler(new Call(http, state, body));
                    }
                    return result as IResult ?? Results.Json(result, Json);
                }
                catch (JsonException)
                {
                    return Error(400, "Validation Failed: the body is not valid JSON.");
                }
                catch (ApiError e)
                {
                    return Error(e.Code, e.Message);
                }
            });
        }

        internal static IResult Error(int code, string message) => Results.Json(new { code, message }, Json, statusCode: code);
    }
}

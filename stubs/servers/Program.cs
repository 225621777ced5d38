// Plain stand-in: starts one of the server stand-ins on 127.0.0.1 at the given port.
using System.Net;

namespace Typhoon.Servers
{
    /// <summary>
    /// Usage: licence &lt;port&gt; | telemetry &lt;port&gt; [logFile] | update &lt;port&gt; &lt;folder&gt;.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[1], out var port))
            {
                Console.Error.WriteLine("usage: licence <port> | telemetry <port> [logFile] | update <port> <folder>");
                return 2;
            }

            Func<HttpListenerContext, Task> handler;
            switch (args[0])
            {
                case "licence":
                    handler = LicenceServer.HandleAsync;
                    break;
                case "telemetry":
                    handler = new TelemetryServer(args.Length > 2 ? args[2] : null).HandleAsync;
                    break;
                case "update" when args.Length > 2:
                    handler = new UpdateServer(args[2]).HandleAsync;
                    break;
                default:
                    Console.Error.WriteLine($"unknown server or missing argument: {string.Join(" ", args)}");
                    return 2;
            }

            Run(port, handler).GetAwaiter().GetResult();
            return 0;
        }

        /// <summary>
        /// Serves requests one after another until the process is stopped.
        /// </summary>
        public static async Task Run(int port, Func<HttpListenerContext, Task> handler, CancellationToken cancellation = default)
        {
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"listening on http://127.0.0.1:{port}/");
            using var stop = cancellation.Register(listener.Stop);

            while (!cancellation.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (cancellation.IsCancellationRequested)
                {
                    break;
                }

                try
                {
                    await handler(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"{context.Request.HttpMethod} {context.Request.Url?.AbsolutePath}: {ex.Message}");
                    context.Response.StatusCode = 500;
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        internal static async Task<string> ReadBodyAsync(HttpListenerRequest request)
        {
            using var reader = new StreamReader(request.InputStream, request.ContentEncoding);
            return await reader.ReadToEndAsync();
        }

        internal static async Task WriteAsync(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            await response.OutputStream.WriteAsync(body);
        }
    }
}

// Plain stand-in: the telemetry server. It accepts the metric posts and logs each one; nothing is stored or analysed.
using System.Net;
using System.Text;
using System.Text.Json;

namespace Typhoon.Servers
{
    /// <summary>
    /// POST /api/metrics with {"event_type", "app_version", "session_id", "user_hash", "metadata"}
    /// gets 200 {}; each event is written as one line to stdout and, when given, appended to the
    /// log file. Any other route gets 404.
    /// </summary>
    public class TelemetryServer
    {
        private readonly string logFile;

        public TelemetryServer(string logFile)
        {
            this.logFile = logFile;
        }

        public async Task HandleAsync(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.HttpMethod != "POST" || request.Url?.AbsolutePath != "/api/metrics")
            {
                context.Response.StatusCode = 404;
                return;
            }

            var body = await Program.ReadBodyAsync(request);
            string eventType = null;
            string sessionId = null;
            try
            {
                using var json = JsonDocument.Parse(body);
                eventType = json.RootElement.TryGetProperty("event_type", out var type) ? type.ToString() : null;
                sessionId = json.RootElement.TryGetProperty("session_id", out var session) ? session.ToString() : null;
            }
            catch (JsonException)
            {
                await Program.WriteAsync(context.Response, 400, "text/plain", Encoding.UTF8.GetBytes("body is not JSON"));
                return;
            }

            var line = $"{DateTime.UtcNow:O} {eventType} session={sessionId} {body.ReplaceLineEndings(" ")}";
            Console.WriteLine(line);
            if (this.logFile != null)
            {
                lock (this)
                {
                    File.AppendAllText(this.logFile, line + Environment.NewLine);
                }
            }

            await Program.WriteAsync(context.Response, 200, "application/json", Encoding.UTF8.GetBytes("{}"));
        }
    }
}

// Plain stand-in: the licence server. It answers every machine validation with a refusal; nothing authorizes.
using System.Net;
using System.Text;
using System.Text.Json;

namespace Typhoon.Servers
{
    /// <summary>
    /// POST /api/validate with {"MachineHash": ..., "AppVersion": ...} gets 200 and
    /// {"authorized": false, "reason": ..., "info": ""}; any other route gets 404.
    /// </summary>
    public static class LicenceServer
    {
        public static async Task HandleAsync(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.HttpMethod != "POST" || request.Url?.AbsolutePath != "/api/validate")
            {
                context.Response.StatusCode = 404;
                return;
            }

            var body = await Program.ReadBodyAsync(request);
            string machineHash = null;
            string appVersion = null;
            try
            {
                using var json = JsonDocument.Parse(body);
                machineHash = json.RootElement.TryGetProperty("MachineHash", out var hash) ? hash.ToString() : null;
                appVersion = json.RootElement.TryGetProperty("AppVersion", out var version) ? version.ToString() : null;
            }
            catch (JsonException)
            {
            }

            Console.WriteLine($"{DateTime.UtcNow:O} validate machine={machineHash} version={appVersion} -> refused");

            var answer = JsonSerializer.Serialize(new
            {
                authorized = false,
                reason = $"Machine {machineHash} has no licence on this server.",
                info = string.Empty,
            });
            await Program.WriteAsync(context.Response, 200, "application/json", Encoding.UTF8.GetBytes(answer));
        }
    }
}

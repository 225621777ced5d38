/*
 * Sends usage telemetry as JSON POSTs. TelemetryAPI reads the enable switch and the base URL from
 * ConfigurationService, probes the machine once through WMI, and merges those hardware fields with
 * each event's metadata before posting to /api/metrics. Callers get a TelemetrySession from
 * CreateSession; the session holds a fresh GUID, queues app_start in the background, and forwards
 * feature, error and stop events under that id. SendMetricAsync catches and logs every exception
 * to the console. While telemetry is disabled or the URL is unusable, each Track method returns
 * without building a request.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Management;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Typhoon.Windows.Services.Telemetry;
using Typhoon.Telemetry;

namespace Typhoon.Windows.Services
{
    /// <summary>
    /// Client for Typhoon Telemetry API
    /// </summary>
    public class TelemetryAPI
    {
        /// <summary>
        /// Created per instance and released only through Dispose; BaseAddress is set only when the
        /// configured URL parses as absolute.
        /// </summary>
        private readonly HttpClient httpClient;
        private readonly string appVersion;
        private readonly string userHash;
        /// <summary>
        /// Captured once in the constructor, so every event from this object reports the same
        /// hardware snapshot.
        /// </summary>
        private readonly SystemInfo systemInfo;
        /// <summary>
        /// Combines the configuration switch with URL validity; once false, every Track method
        /// exits before any payload is built.
        /// </summary>
        private readonly bool isEnabled;
        private readonly string dataSource;

        public TelemetryAPI (string appVersion, string hash, string dataSource) :
            this(new ConfigurationService(), appVersion, hash, dataSource)
        {
        }

        /// <summary>
        /// GetSystemInfo runs its WMI queries synchronously here, so construction waits for them
        /// before the URL is even checked.
        /// </summary>
        public TelemetryAPI(ConfigurationService configurationService, string appVersion, string hash, string dataSource)
        {
            httpClient = new HttpClient();
            this.appVersion = appVersion;
            this.dataSource = dataSource;
            this.userHash = hash;
            systemInfo = GetSystemInfo();
            isEnabled = configurationService.IsTelemetryEnabled();

            var baseUrl = configurationService.GetTelemetryBaseUrl();

            // Trailing slashes are trimmed before parsing; an empty value or one that is not an
            // absolute URI, such as a relative path, turns telemetry off even when the setting
            // enables it.
            if (!string.IsNullOrEmpty(baseUrl) && Uri.TryCreate(baseUrl.TrimEnd('/'), UriKind.Absolute, out var telemetryUri))
            {
                httpClient.BaseAddress = telemetryUri;
            }
            else
            {
                this.isEnabled = false;
            }
        }

        public bool IsEnabled => isEnabled;

        /// <summary>
        /// Creates a new telemetry session and automatically tracks app_start
        /// </summary>
        public ITelemetrySession CreateSession()
        {
            // Each call creates a new session id and queues another app_start; a session is
            // returned even when telemetry is disabled, and its calls then send nothing.
            return new TelemetrySession(this);
        }

        public void Dispose()
        {
            // Sessions hold a reference to this instance, so dispose it only after their last
            // event, including app_stop.
            httpClient?.Dispose();
        }

        internal async Task TrackAppStartAsync(string sessionId)
        {
            if (!isEnabled) return;
            await SendMetricAsync("app_start", sessionId);
        }

        internal async Task TrackAppStopAsync(string sessionId)
        {
            if (!isEnabled) return;
            await SendMetricAsync("app_stop", sessionId);
        }

        internal async Task TrackFeatureAsync(string sessionId, string featureName, object? additionalData = null)
        {
            if (!isEnabled) return;
            // Anonymous property names become the JSON keys as written ("feature",
            // "additionalData"); a null additionalData is still sent as a null entry.
            var metadata = new { feature = featureName, additionalData };
            await SendMetricAsync("feature_used", sessionId, metadata);
        }

        internal async Task TrackErrorAsync(string sessionId, string errorCode, string errorMessage, Exception? exception = null)
        {
            if (!isEnabled) return;
            // stack_trace and exception_type are null when no exception is passed; StackTrace is
            // also null for an exception that was never thrown.
            var metadata = new
            {
                error_code = errorCode,
                error_message = errorMessage,
                stack_trace = exception?.StackTrace,
                exception_type = exception?.GetType().Name
            };
            await SendMetricAsync("error_occurred", sessionId, metadata);
        }

        internal async Task TrackAuthenticationAsync(string sessionId, string authAction, bool success, object? additionalData = null)
        {
            if (!isEnabled) return;
            var metadata = new { auth_action = authAction, success, additionalData };
            await SendMetricAsync("authenticate", sessionId, metadata);
        }

        /// <summary>
        /// Only the first instance of each WMI class is read. A class that yields no instance
        /// leaves its field at the empty-string default, while an exception anywhere replaces the
        /// whole result with Unknown values and discards fields already read.
        /// </summary>
        private static SystemInfo GetSystemInfo()
        {
            try
            {
                var info = new SystemInfo();

                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject os in searcher.Get())
                    {
                        info.OperatingSystem = os["Caption"]?.ToString() ?? "Unknown";
                        info.OSVersion = os["Version"]?.ToString() ?? "Unknown";
                        break;
                    }
                }

                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
                {
                    foreach (ManagementObject processor in searcher.Get())
                    {
                        info.Processor = processor["Name"]?.ToString() ?? "Unknown";
                        break;
                    }
                }

                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementObject computer in searcher.Get())
                    {
                        if (computer["TotalPhysicalMemory"] != null)
                        {
                            var memoryBytes = Convert.ToUInt64(computer["TotalPhysicalMemory"]);
                            // Bytes over 1024³, rounded to two places: 17,179,869,184 bytes gives
                            // 16, and 17,000,000,000 bytes gives 15.832…, stored as 15.83.
                            info.TotalMemoryGB = Math.Round(memoryBytes / (1024.0 * 1024.0 * 1024.0), 2);
                        }
                        break;
                    }
                }

                return info;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error gathering system info: {ex.Message}");

                return new SystemInfo
                {
                    OperatingSystem = "Unknown",
                    OSVersion = "Unknown",
                    Processor = "Unknown",
                    TotalMemoryGB = 0
                };
            }
        }

        private async Task SendMetricAsync(string eventType, string sessionId, object? metadata = null)
        {
            try
            {
                // The ?? fallbacks replace only null, so an empty string left by GetSystemInfo is
                // sent as it is.
                var enrichedMetadata = new Dictionary<string, object>
                {
                    ["os_version"] = systemInfo?.OperatingSystem ?? "Unknown",
                    ["os_version_number"] = systemInfo?.OSVersion ?? "Unknown",
                    ["processor"] = systemInfo?.Processor ?? "Unknown",
                    ["total_memory_gb"] = systemInfo?.TotalMemoryGB ?? 0,
                    ["data_source"] = this.dataSource
                };

                // Round-tripping the anonymous metadata through JSON turns its properties into a
                // key/value map whose values are JsonElement or null. They are copied over the
                // base entries, so a custom key such as data_source would replace the built-in
                // one.
                if (metadata != null)
                {
                    var serialized = JsonSerializer.Serialize(metadata);
                    var customProps = JsonSerializer.Deserialize<Dictionary<string, object>>(serialized);
                    foreach (var prop in customProps)
                    {
                        enrichedMetadata[prop.Key] = prop.Value;
                    }
                }

                // Top-level keys are snake_case by explicit naming, and the merged dictionary is
                // nested under "metadata".
                var request = new
                {
                    event_type = eventType,
                    app_version = appVersion,
                    session_id = sessionId,
                    user_hash = userHash,
                    metadata = enrichedMetadata
                };

                var json = JsonSerializer.Serialize(request);
                // The leading slash in "/api/metrics" resolves against the root of BaseAddress, so
                // any path in the configured URL is not kept; a non-2xx status throws and lands in
                // the catch below.
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                (await httpClient.PostAsync("/api/metrics", content)).EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                // Serialization, network and HTTP-status failures all end here, so this method
                // never passes a telemetry error to its caller.
                Console.WriteLine($"Telemetry error: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Binds one GUID to every event of a single run; the id is fixed for the life of the session.
    /// </summary>
    public class TelemetrySession : ITelemetrySession, IDisposable
    {
        private readonly TelemetryAPI telemetryAPI;
        private readonly string sessionId;
        private bool disposed;

        public TelemetrySession (TelemetryAPI telemetryAPI)
        {
            this.telemetryAPI = telemetryAPI;
            this.sessionId = Guid.NewGuid().ToString();

            // Not awaited, so the constructor returns before app_start is sent, and later events
            // from this session can reach the server before it.
            _ = Task.Run(async () =>
            {
                try
                {
                    await this.telemetryAPI.TrackAppStartAsync(this.sessionId);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error tracking app start: {ex.Message}");
                }
            });
        }

        public string SessionId => this.sessionId;

        public async Task TrackFeatureAsync(string featureName, object? additionalData = null)
        {
            // A disposed session throws on every tracking call; Dispose itself only sets this flag
            // and sends nothing.
            if (disposed) throw new ObjectDisposedException(nameof(TelemetrySession));
            await telemetryAPI.TrackFeatureAsync(sessionId, featureName, additionalData);
        }

        public async Task TrackErrorAsync(string errorCode, string errorMessage, Exception? exception = null)
        {
            if (disposed) throw new ObjectDisposedException(nameof(TelemetrySession));
            await telemetryAPI.TrackErrorAsync(sessionId, errorCode, errorMessage, exception);
        }

        /// <summary>
        /// Sends app_stop without marking the session disposed, so tracking can continue
        /// afterwards; call it before Dispose, since it throws after Dispose.
        /// </summary>
        public async Task TrackStopAsync()
        {
            if (disposed) throw new ObjectDisposedException(nameof(TelemetrySession));

            try
            {
                await telemetryAPI.TrackAppStopAsync(sessionId);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error tracking app stop: {ex.Message}");
            }
        }

        /// <summary>
        /// Repeated calls leave the flag set. The TelemetryAPI and its HttpClient are not disposed
        /// here.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
            }
        }
    }
}

/*
 * Plain settings classes holding the authorization base URL, the telemetry base URL and a
 * telemetry switch that starts out true.
 */
namespace Typhoon.Windows.Configuration;

public class AppSettings
{
    public AuthorizationSettings Authorization { get; set; } = new();
    public TelemetrySettings Telemetry { get; set; } = new();
}

public class AuthorizationSettings
{
    public string BaseUrl { get; set; } = string.Empty;
}

public class TelemetrySettings
{
    public string BaseUrl { get; set; } = string.Empty;
    public bool Enabled { get; set; } = true;
}

/*
 * Loads settings from appsettings.json next to the executable, overlaid by an optional
 * appsettings.user.json. It binds them once into an AppSettings object that the getters read.
 */
using Microsoft.Extensions.Configuration;
using Typhoon.Windows.Configuration;

namespace Typhoon.Windows.Services
{
    public class ConfigurationService
    {
        private readonly IConfiguration configuration;
        private readonly AppSettings appSettings;

        public ConfigurationService()
        {
            // appsettings.json is required and its absence throws. The user file is added later,
            // so its keys override the base file.
            var builder = new ConfigurationBuilder()
                .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                .AddJsonFile("appsettings.user.json", optional: true, reloadOnChange: true);

            this.configuration = builder.Build();
            this.appSettings = new AppSettings();
            // Bind copies the values at construction; reloads triggered by reloadOnChange reach
            // configuration but not this object.
            this.configuration.Bind(this.appSettings);
        }

        public AppSettings AppSettings => this.appSettings;

        public string GetAuthorizationBaseUrl()
        {
            return this.appSettings.Authorization.BaseUrl;
        }

        public string GetTelemetryBaseUrl()
        {
            return this.appSettings.Telemetry.BaseUrl;
        }

        public bool IsTelemetryEnabled()
        {
            return this.appSettings.Telemetry.Enabled;
        }
    }
}

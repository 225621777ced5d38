/*
 * Client for the machine-authorization endpoint. It builds an HttpClient whose base address comes
 * from the configured authorization URL, then posts the machine hash and app version.
 * HttpServiceBase.Post turns the reply, or any failure, into an ApiResponse.
 */
using Typhoon.Windows.Configuration;
using Typhoon.Windows.Services.Responses;

namespace Typhoon.Windows.Services
{
    public class AuthorizationAPI : HttpServiceBase
    {
        private readonly ConfigurationService configurationService;

        /// <summary>
        /// Loads configuration from disk, so a missing appsettings.json throws here.
        /// </summary>
        public AuthorizationAPI() : this(new ConfigurationService())
        {
        }

        public AuthorizationAPI(ConfigurationService configurationService)
        {
            this.configurationService = configurationService;
            this.client = new HttpClient();

            // Configure HttpClient with settings from configuration
            var baseUrl = configurationService.GetAuthorizationBaseUrl();
            // A trailing slash is trimmed. An empty or non-absolute URL leaves BaseAddress unset,
            // so the relative request fails and Post reports the exception message.
            if (!string.IsNullOrEmpty(baseUrl) && Uri.TryCreate(baseUrl.TrimEnd('/'), UriKind.Absolute, out var uri))
            {
                this.client.BaseAddress = uri;
            }
        }

        public async Task<ApiResponse<AppValidateResponse>> ValidateMachine()
        {
            var machineHash = Typhoon.MyApplication.GetMachineHash();
            var appVersion = typeof(Typhoon.MyApplication).Assembly.GetName().Version!.ToString();
            var data = new
            {
                MachineHash = machineHash,
                AppVersion = appVersion
            };

            return await this.Post<AppValidateResponse>(
                $"/api/validate",
                data);
        }
    }
}

using System.Net.Http;
using System.Threading.Tasks;

namespace Evergine.Editor.Launcher.Utils
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// Asks for the headers only (HEAD); true when the server answers with a success status.
        /// A failed request counts as not existing.
        /// </summary>
        public static async Task<bool> CheckThatRemoteExistsAsync(this HttpClient httpClient, string url)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Head, url);
                using var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                return response.IsSuccessStatusCode;
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }
    }
}

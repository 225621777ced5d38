/*
 * Wraps HTTP GET and JSON POST calls into ApiResponse results without letting exceptions escape.
 * Status, parsed body, message and success flag are filled from the reply, and any exception
 * becomes a failed result carrying its message. Derived classes must assign client before calling
 * either method.
 */
using System.Text;
using System.Text.Json;
using Typhoon.Windows.Services.Responses;

namespace Typhoon.Windows.Services
{
    /// <summary>
    /// Base class for services that consume the REST API of Typhoon.suite server.
    /// </summary>
    public class HttpServiceBase
    {
        /// <summary>
        /// Case-insensitive matching applies when reading replies; request bodies are serialized
        /// with the .NET property names as written.
        /// </summary>
        private JsonSerializerOptions options = new JsonSerializerOptions() { PropertyNameCaseInsensitive = true };
        protected HttpClient client;

        /// <summary>
        /// Any non-success status throws from EnsureSuccessStatusCode and lands in the catch. Only
        /// 200 fills Data and sets Message to the raw body, so another 2xx such as 204 returns with
        /// only StatusCode set.
        /// </summary>
        protected async Task<ApiResponse<TOutput>> Get<TOutput>(string endpoint)
        {
            ApiResponse<TOutput> res = new ApiResponse<TOutput>();

            try
            {
                HttpResponseMessage response = await this.client.GetAsync(endpoint);
        
                response.EnsureSuccessStatusCode();

                res.StatusCode = response.StatusCode;

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var str = await response.Content.ReadAsStringAsync();
                    res.Data = System.Text.Json.JsonSerializer.Deserialize<TOutput>(str, this.options);
                    res.Message = str;
                    res.Success = true;
                }
            }
            catch (Exception e)
            {
                res.Message = e.Message;
                res.Success = false;
            }
            return res;
        }

        /// <summary>
        /// Serializes data as UTF-8 JSON with an application/json content type. A 200 or 204 reply
        /// is deserialized into Data with Message "OK"; other 2xx codes return with only
        /// StatusCode. A 422 reply is parsed into ValidationError, and any other failure code puts
        /// the response body in Message.
        /// </summary>
        protected async Task<ApiResponse<TOutput>> Post<TOutput>(string endpoint, object data, Dictionary<string, string>? urlParameters = null)
        {
            var res = new ApiResponse<TOutput>();
            try
            {
                var jsonString = JsonSerializer.Serialize(data, this.options);
                var content = new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(jsonString));
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                // Parameters are appended unescaped as key=value pairs, each followed by ';'. For
                // example, {a:1, b:2} turns "/api/x" into "/api/x?a=1;b=2;".
                if (urlParameters != null && urlParameters.Count > 0)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.Append('?');
                    foreach (var parameter in urlParameters)
                    {
                        stringBuilder.Append(parameter.Key);
                        stringBuilder.Append('=');
                        stringBuilder.Append(parameter.Value);
                        stringBuilder.Append(';');
                    }
                    endpoint = $"{endpoint}{stringBuilder}";
                }

                var response = await this.client.PostAsync(endpoint, content);
                res.StatusCode = response.StatusCode;

                if (response.IsSuccessStatusCode)
                {
                    var str = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.NoContent)
                    {
                        res.Data = System.Text.Json.JsonSerializer.Deserialize<TOutput>(str, this.options);
                        res.Message = System.Net.HttpStatusCode.OK.ToString();
                        res.Success = true;
                    }
                    return res;
                }
                else
                {
                    var str = await response.Content.ReadAsStringAsync();
                    res.Success = false;
                    if (response.StatusCode == (System.Net.HttpStatusCode)422)
                    {
                        res.ValidationError = System.Text.Json.JsonSerializer.Deserialize<AppValidateError>(str, this.options);
                        return res;
                    }
                    else
                    {
                        res.Message = str;
                    }
                }
            }
            catch (Exception e)
            {
                res.Message = e.Message;
                res.Success = false;
            }
            return res;
        }
    }
}

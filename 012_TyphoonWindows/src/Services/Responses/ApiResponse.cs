/*
 * Response shapes for API calls: ApiResponse carries a success flag, a message, the HTTP status
 * and a validation error, and ApiResponse<T> adds a typed payload. The other classes map JSON keys
 * through their JsonPropertyName attributes: an authorization verdict with reason and info, and an
 * error detail with location, message and type.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json.Serialization;

namespace Typhoon.Windows.Services.Responses
{
    public class ApiResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public AppValidateError ValidationError { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }

    public class ApiResponse<T> : ApiResponse
    {
        public T Data { get; set; }
    }

    public class AppValidateResponse
    {
        [JsonPropertyName("authorized")]
        public bool Authorized { get; set; }

        [JsonPropertyName("reason")]
        public string Reason { get; set; }

        [JsonPropertyName("info")]
        public string Information { get; set; }
    }

    public class AppValidateError
    {
        [JsonPropertyName("detail")]
        public AppValidateErrorDetail Detail { get; set; }
    }

    public class AppValidateErrorDetail
    {
        /// <summary>
        /// Loc maps each key to an integer, so the JSON "loc" value must be an object of numbers,
        /// not an array.
        /// </summary>
        [JsonPropertyName("loc")]
        public Dictionary<string, int> Loc { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }
    }
}

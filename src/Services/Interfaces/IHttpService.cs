/*
 * Contract for HTTP helpers. It covers URL-to-Uri conversion, cookie-aware file download, typed
 * GET and JSON POST in sync and async forms, a header fetch, and parsing of content type, length
 * and disposition from header sets.
 */
namespace Gartetro.Native.Services.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using Gartetro.Native.Utilities.HttpUtilities;

    public interface IHttpService
    {
        Uri ConvertToUri(string url);

        Task<HttpUtilityResponse> DownloadFileAsync(string url, Dictionary<string, string> cookies = null);

        T Get<T>(Uri uri, HttpUtilityRequest request);

        /// <summary>
        /// This variant also reports the HTTP status code through an out parameter.
        /// </summary>
        T Get<T>(Uri uri, HttpUtilityRequest request, out int statusCode);

        Task<T> GetAsync<T>(Uri uri, HttpUtilityRequest request);

        /// <summary>
        /// Content-Disposition can be read from four header shapes: multi-valued or single-valued
        /// dictionaries, or the content or response header collections.
        /// </summary>
        HttpUtilityContentDisposition GetContentDisposition(Dictionary<string, IEnumerable<string>> headers);

        HttpUtilityContentDisposition GetContentDisposition(Dictionary<string, string> headers);

        HttpUtilityContentDisposition GetContentDisposition(HttpContentHeaders headers);

        HttpUtilityContentDisposition GetContentDisposition(HttpResponseHeaders headers);

        long? GetContentLength(Dictionary<string, string> headers);

        string GetContentType(Dictionary<string, string> headers);

        Task<Dictionary<string, string>> GetHeadersAsync(Uri uri, HttpUtilityRequest request);

        T PostAsJson<T>(Uri uri, HttpUtilityRequest request, object content = null);

        Task<T> PostAsJsonAsync<T>(Uri uri, HttpUtilityRequest request, object content = null);
    }
}

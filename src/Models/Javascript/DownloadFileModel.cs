/*
 * Download request from the page: URL, content type, optional length and cookies.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gartetro.Native.Models.Javascript;

public class DownloadFileModel : JsonModel
{
    [JsonPropertyName("url")]
    public string Url { get; set; }

    [JsonPropertyName("contentType")]
    public string ContentType { get; set; }

    [JsonPropertyName("contentLength")]
    public long? ContentLength { get; set; }

    /// <summary>
    /// No initializer, so this stays null when the JSON has no "cookies" key.
    /// </summary>
    [JsonPropertyName("cookies")]
    public Dictionary<string, string> Cookies { get; set; }
}

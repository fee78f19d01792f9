/*
 * Share request from the page holding the URL and the quote text.
 */
using System.Text.Json.Serialization;

namespace Gartetro.Native.Models.Javascript;

public class FacebookShareRequestModel : JsonModel
{
    [JsonPropertyName("url")]
    public string Url { get; set; } = null!;

    [JsonPropertyName("quote")]
    public string Quote { get; set; } = null!;
}

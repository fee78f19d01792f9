/*
 * Result of a share action, sent back with a single status string.
 */
using System.Text.Json.Serialization;

namespace Gartetro.Native.Models.Javascript;
public class FacebookShareResultModel : JsonModel
{
    [JsonPropertyName("status")]
    public string Status { get; set; } = null!;

    /// <summary>
    /// Leaves Status null.
    /// </summary>
    public FacebookShareResultModel()
    {
    }

    public FacebookShareResultModel(string status)
    {
        Status = status;
    }
}

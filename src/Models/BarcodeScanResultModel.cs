/*
 * Result of a barcode scan for the web page, serialized through JsonModel with PascalCase names
 * fixed by the attributes.
 */
using System.Text.Json.Serialization;
using Gartetro.Native.Models.Javascript;

namespace Gartetro.Native.Models;

public class BarcodeScanResultModel : JsonModel
{
    [JsonPropertyName("Success")]
    public bool Success { get; set; }
    
    [JsonPropertyName("Status")]
    public string? Status { get; set; }
    
    [JsonPropertyName("Result")]
    public string? Result { get; set; }

    public BarcodeScanResultModel()
    {
    }

    /// <summary>
    /// Only Success is set here, so Status and Result stay null until the caller fills them.
    /// </summary>
    public BarcodeScanResultModel(bool success)
    {
        Success = success;
    }
}

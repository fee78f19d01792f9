/*
 * Biometric availability result for the page. Types lists the biometric kinds and starts as an
 * empty list, so it serializes as [] rather than null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Gartetro.Native.Enums;
using Gartetro.Native.Models.Javascript;

namespace Gartetro.Native.Models.Biometric;

public class BiometricStatusResultModel : JsonModel
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public BiometricStatus Status { get; set; }
    public string? ErrorMessage { get; set; }
    public string? ErrorCode { get; set; }
    public List<string> Types { get; set; } = new List<string>();

    /// <summary>
    /// Same Unknown handling as the other biometric results. A null message or code gets the
    /// default, and ones already set are kept.
    /// </summary>
    public override string ToJson()
    {
        if (Status == BiometricStatus.Unknown)
        {
            ErrorMessage ??= "Unknown error.";
            ErrorCode ??= BiometricErrorCodes.BiometricUnknownError;
        }

        return base.ToJson();
    }
}

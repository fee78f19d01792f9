/*
 * Plain biometric result for the page. Unknown statuses get default error fields when it is
 * serialized.
 */
using System.Text.Json.Serialization;
using Gartetro.Native.Enums;
using Gartetro.Native.Models.Javascript;

namespace Gartetro.Native.Models.Biometric;

public class BiometricResultModel : JsonModel
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public BiometricStatus Status { get; set; }
    public string? ErrorMessage { get; set; }
    public string? ErrorCode { get; set; }

    /// <summary>
    /// For Unknown, ??= keeps any message or code already set and fills only the empty ones. The
    /// filled values stay on the instance after the call.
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

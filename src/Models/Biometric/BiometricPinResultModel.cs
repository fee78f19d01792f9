/*
 * Biometric result that carries a PIN code for the page as JSON.
 */
using System.Text.Json.Serialization;
using Gartetro.Native.Enums;
using Gartetro.Native.Models.Javascript;

namespace Gartetro.Native.Models.Biometric;

public class BiometricPinResultModel : JsonModel
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public BiometricStatus Status { get; set; }
    public string? PinCode { get; set; }
    public string? ErrorMessage { get; set; }
    public string? ErrorCode { get; set; }

    /// <summary>
    /// When Status is Unknown, this fills a default message and the unknown-error code, but only
    /// where they are still null. It changes the object itself before base.ToJson serializes it.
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

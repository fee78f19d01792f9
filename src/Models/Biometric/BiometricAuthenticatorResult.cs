/*
 * Result of a biometric authentication. Status is written as its enum name, and an error code and
 * message can sit beside it.
 */
using System.Text.Json.Serialization;
using Gartetro.Native.Enums;

namespace Gartetro.Native.Models.Biometric;

public class BiometricAuthenticatorResult
{
    /// <summary>
    /// JsonStringEnumConverter writes the enum member name, for example "Unknown", instead of its
    /// number.
    /// </summary>
    [JsonPropertyName("Status")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public BiometricStatus Status { get; set; }

    [JsonPropertyName("ErrorCode")]
    public string? ErrorCode { get; set; }

    [JsonPropertyName("ErrorMessage")]
    public string? ErrorMessage { get; set; }

    public BiometricAuthenticatorResult()
    {
    }

    /// <summary>
    /// Leaves ErrorCode and ErrorMessage null.
    /// </summary>
    public BiometricAuthenticatorResult(BiometricStatus status)
    {
        Status = status;
    }
}

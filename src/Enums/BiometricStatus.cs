/*
 * Biometric states numbered implicitly from zero, with Unknown as the default; with string enum
 * conversion, System.Text.Json writes the upper-case names given here.
 */
using System.Text.Json.Serialization;

namespace Gartetro.Native.Enums;

public enum BiometricStatus
{
    [JsonStringEnumMemberName("UNKNOWN")]
    Unknown,

    [JsonStringEnumMemberName("ERROR")]
    Error,

    [JsonStringEnumMemberName("AVAILABLE")]
    Available,

    [JsonStringEnumMemberName("STORED")]
    Stored,

    [JsonStringEnumMemberName("SUCCESS")]
    Success,

    [JsonStringEnumMemberName("CANCELLED")]
    Cancelled
}

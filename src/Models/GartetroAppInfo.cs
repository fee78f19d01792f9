/*
 * Device and app details sent to the page as JSON, with names fixed by JsonPropertyName. These
 * cover app version and identifier, OS name and version, device identity fields, the native
 * library version, notification features and push token type.
 */
using System;
using System.Text.Json.Serialization;
using Gartetro.Native.Enums;
using Gartetro.Native.Models.Javascript;

namespace Gartetro.Native.Models;

public class GartetroAppInfo : JsonModel
{
    [JsonPropertyName("AppVersion")]
    public string? AppVersion { get; set; }

    /// <summary>
    /// JsonIgnore wins over JsonPropertyName, so AppBuild is never written to or read from JSON.
    /// </summary>
    [JsonIgnore]
    [JsonPropertyName("AppBuild")]
    public string? AppBuild { get; set; }

    [JsonPropertyName("AppIdentifier")]
    public string? AppIdentifier { get; set; }

    [JsonPropertyName("OsName")]
    public string OsName { get; set; }
    /// <summary>
    /// System.Text.Json writes a Version as a string such as "14.2.1".
    /// </summary>
    [JsonPropertyName("OsVersion")]
    public Version OsVersion { get; set; }

    [JsonPropertyName("DeviceId")]
    public string? DeviceId { get; set; }
    
    [JsonPropertyName("DeviceName")]
    public string? DeviceName { get; set; }
    
    [JsonPropertyName("DeviceModel")]
    public string? DeviceModel { get; set; }

    [JsonPropertyName("DeviceManufacturer")]
    public string? DeviceManufacturer { get; set; }
    
    [JsonPropertyName("GartetroNativeVersion")]
    public Version GartetroNativeVersion { get; set; }
    
    [JsonPropertyName("NotificationFeatures")]
    public NotificationFeatures NotificationFeatures { get; set; }

    /// <summary>
    /// The push token type is written as its enum name, not its number.
    /// </summary>
    [JsonPropertyName("PushTokenType")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public PushTokenType PushTokenType { get; set; }
}

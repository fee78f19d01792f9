/*
 * Push registration data sent to the page: token, provider details, app and device ids,
 * notification features and token type. The OS is written as an enum name.
 */
using System.Text.Json.Serialization;
using Gartetro.Native.Enums;

namespace Gartetro.Native.Models.Javascript;

public class PushTokenModel : JsonModel
{
    [JsonPropertyName("pushToken")]
    public string PushToken { get; set; } = null!;

    [JsonPropertyName("providerIdentifier")]
    public string ProviderIdentifier { get; set; } = null!;

    [JsonPropertyName("provider")]
    public string Provider { get; set; } = null!;

    [JsonPropertyName("appIdentifier")]
    public string AppIdentifier { get; set; } = null!;

    [JsonPropertyName("deviceId")]
    public string? DeviceId { get; set; }
    
    [JsonPropertyName("notificationFeatures")]
    public NotificationFeatures NotificationFeatures { get; set; }

    /// <summary>
    /// Written as the enum member name.
    /// </summary>
    [JsonPropertyName("pushTokenType")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public PushTokenType PushTokenType { get; set; }
    
    /// <summary>
    /// Also written as a name, for example the member name of NativeAppOS.
    /// </summary>
    [JsonPropertyName("operatingSystem")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public NativeAppOS OperatingSystem { get; set; }

    /// <summary>
    /// The packageName argument is stored as AppIdentifier, which serializes as "appIdentifier".
    /// Every field is set from the arguments, and only deviceId may be null.
    /// </summary>
    public PushTokenModel(
        string pushToken,
        string providerIdentifier,
        string provider,
        string packageName,
        string? deviceId,
        NotificationFeatures notificationFeatures,
        PushTokenType pushTokenType,
        NativeAppOS operatingSystem)
    {
        PushToken = pushToken;
        ProviderIdentifier = providerIdentifier;
        Provider = provider;
        AppIdentifier = packageName;
        DeviceId = deviceId;
        NotificationFeatures = notificationFeatures;
        PushTokenType = pushTokenType;
        OperatingSystem = operatingSystem;
    }

    /// <summary>
    /// With this constructor the non-nullable strings stay null until they are set.
    /// </summary>
    public PushTokenModel()
    {
    }
}

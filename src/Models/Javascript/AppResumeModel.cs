/*
 * Payload for the app-resume message: the device id and a timestamp with an offset.
 */
using System;
using System.Text.Json.Serialization;

namespace Gartetro.Native.Models.Javascript;

public class AppResumeModel : JsonModel
{
    [JsonPropertyName("deviceId")]
    public string DeviceId { get; set; } = null!;

    [JsonPropertyName("date")]
    public DateTimeOffset Date { get; set; }
}

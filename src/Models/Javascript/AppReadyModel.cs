/*
 * Payload for the app-ready message: the status bar colours.
 */
using System.Text.Json.Serialization;

namespace Gartetro.Native.Models.Javascript;

public class AppReadyModel : JsonModel
{
    [JsonPropertyName("statusBar")]
    public StatusBarColorsModel StatusBar { get; set; } = null!;
}

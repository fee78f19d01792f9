/*
 * Event data that ToggleWebview raises through OnWebviewToggle.
 */
namespace Gartetro.Native.Services.Implementations;

public class ApplicationWebviewToggle
{
    public bool Enable { get; set; }
    public string? Message { get; set; }
    public bool ShowLoader { get; set; }
}

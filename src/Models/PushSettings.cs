/*
 * Push provider reference and provider type, both optional strings.
 */
namespace Gartetro.Native.Models;

public class PushSettings
{
    public string? ProviderReference { get; set; }
    public string? PushProviderType { get; set; }
}

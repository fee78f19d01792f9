/*
 * Reports whether GPS is enabled.
 */
namespace Gartetro.Native.Models;

public class LocationChangedModel
{
    public bool IsGpsEnabled { get; set; }
}

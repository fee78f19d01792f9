using Gartetro.Native.Enums;
using Gartetro.Native.Services.Interfaces;

namespace Gartetro.Native.Services.Implementations;

public class DeviceOrientationService : IDeviceOrientationService
{
    public AppScreenOrientation Orientation { get; private set; } = AppScreenOrientation.Undefined;

    /// <summary>
    /// A view wider than it is high is in landscape, any other in portrait.
    /// </summary>
    public void ViewSizeChange(double width, double height)
    {
        Orientation = width > height ? AppScreenOrientation.Landscape : AppScreenOrientation.Portrait;
    }
}

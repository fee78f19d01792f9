/*
 * Single-method contract for reporting a view's new width and height.
 */
namespace Gartetro.Native.Services.Interfaces
{
    public interface IDeviceOrientationService
    {
        void ViewSizeChange(double width, double height);
    }
}
